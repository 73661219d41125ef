// Stand-in for the NFeX tax-service component (spdNFeX, commercial, Windows only) and for the
// tax authority's web services it talks to: batch validation, sending, receipt and note queries,
// number voiding, taxpayer query and document distribution. The authority's side answers from
// what it was sent, kept in DiretorioLog (batches, replies, voided ranges) and
// DiretorioXmlDestinatario (authorised notes as nfeProc, events).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace NFeX
{
    public partial class spdNFeX
    {
        /// <summary>
        /// These paths, plus an emitter CNPJ or CPF, are all that stands for the schema here: only
        /// whether each element is present is checked. The authority validates the whole XSD,
        /// including value types, sizes and patterns.
        /// </summary>
        private static readonly string[] _obrigatorios =
        {
            "ide/cUF", "ide/cNF", "ide/natOp", "ide/mod", "ide/serie", "ide/nNF", "ide/dhEmi", "ide/tpNF", "ide/tpEmis",
            "ide/cDV", "ide/tpAmb", "ide/finNFe", "emit/xNome", "emit/IE", "emit/enderEmit", "det", "total/ICMSTot/vNF",
            "transp/modFrete", "pag/detPag"
        };

        /// <summary>
        /// The NFe elements of the text given: one note, several notes one after another with no
        /// root element, or an enviNFe batch.
        /// </summary>
        private static List<XmlElement> notas(string xml)
        {
            var doc = carregar($"<lote>{Regex.Replace(xml ?? "", @"<\?xml[^>]*\?>", "")}</lote>");
            return doc.GetElementsByTagName("NFe", NS).OfType<XmlElement>().ToList();
        }

        private static string chaveDe(XmlElement nfe)
        {
            var id = elemento(nfe, "infNFe")?.GetAttribute("Id") ?? "";
            return id.StartsWith("NFe") ? id.Substring(3) : id;
        }

        private static string montarLote(string idLote, IEnumerable<XmlElement> lista) =>
            $"<enviNFe xmlns=\"{NS}\" versao=\"4.00\">{tag("idLote", idLote)}{tag("indSinc", 0)}{string.Concat(lista.Select(n => n.OuterXml))}</enviNFe>";

        /// <summary>
        /// Required groups (the schema, all that is checked when esquema is set), then the access
        /// key against the fields it is made of, and the signature.
        /// Gives "" when the note passes, else the rejection code with its reason.
        /// </summary>
        private static string validarNota(XmlElement nfe, out string motivo, out string digest, bool esquema = false)
        {
            digest = motivo = "";
            var infNFe = elemento(nfe, "infNFe");
            var faltando = infNFe == null ? "infNFe" : _obrigatorios.FirstOrDefault(c => c.Split('/').Aggregate((XmlNode)infNFe, elemento) == null);
            if (faltando == null && string.IsNullOrEmpty(texto(elemento(infNFe, "emit"), "CNPJ") + texto(elemento(infNFe, "emit"), "CPF")))
                faltando = "emit/CNPJ";
            if (faltando != null)
            {
                motivo = $"Rejeição: Falha no Schema XML da NFe: {faltando} ausente";
                return "225";
            }
            if (esquema)
                return "";
            var chave = chaveDe(nfe);
            var ide = elemento(infNFe, "ide");
            DateTime.TryParse(texto(ide, "dhEmi"), out var emissao);
            int.TryParse(texto(ide, "serie"), out var serie);
            long.TryParse(texto(ide, "nNF"), out var numero);
            var campos = texto(ide, "cUF") + emissao.ToString("yyMM") + texto(elemento(infNFe, "emit"), "CNPJ").PadLeft(14, '0') + texto(ide, "mod")
                + serie.ToString("D3") + numero.ToString("D9") + texto(ide, "tpEmis") + texto(ide, "cNF").PadLeft(8, '0') + texto(ide, "cDV");
            if (!chaveValida(chave) || campos != chave)
            {
                motivo = "Rejeição: Erro na Chave de Acesso - Campo Id não corresponde à concatenação dos campos correspondentes";
                return "502";
            }
            return verificarAssinatura(nfe, out digest, out motivo);
        }

        public string ValidarLoteParaEnvio(string idLote, string xml)
        {
            var lista = notas(xml);
            if (lista.Count == 0)
                return "Rejeição: Lote sem NF-e";
            foreach (var nfe in lista)
            {
                if (validarNota(nfe, out var motivo, out _, true) != "")
                    return $"NF-e {chaveDe(nfe)}: {motivo}";
            }
            return montarLote(idLote, lista);
        }

        /// <summary>
        /// Records the batch under a new receipt number; the notes are judged when the receipt is
        /// queried.
        /// </summary>
        public string EnviarNF(string idLote, string xml, bool sincrono)
        {
            // sincrono is ignored: every batch is recorded with indSinc 0 and answered with a
            // receipt to query later. The authority can answer a synchronous batch with the note
            // protocols in the same reply.
            var lista = notas(xml);
            var chave = lista.Select(chaveDe).FirstOrDefault(chaveValida);
            var uf = chave != null ? chave.Substring(0, 2) : cUF(UF);
            string cStat = "103", xMotivo = "Lote recebido com sucesso", infRec = "";
            if (lista.Count == 0 || lista.Count > 50)
            {
                cStat = "225";
                xMotivo = "Rejeição: Falha no Schema XML do lote de NFe";
            }
            else
            {
                var recibo = $"{(uf == "" ? "91" : uf)}1{proximoNumero():D12}";
                var arquivo = $"{recibo}-env-lot.xml";
                File.WriteAllText(arquivoLog(arquivo), montarLote(idLote, lista));
                // Which batch carried each key, as the Wpf's duplicity handling reads it back.
                foreach (var c in lista.Select(chaveDe).Where(chaveValida))
                    File.WriteAllText(arquivoXml(c), $"ArquivoEnvio={arquivo}");
                infRec = $"<infRec>{tag("nRec", recibo)}{tag("tMed", 1)}</infRec>";
            }
            return $"<retEnviNFe xmlns=\"{NS}\" versao=\"4.00\">{tag("tpAmb", tpAmb)}{tag("verAplic", VerAplic)}{tag("cStat", cStat)}{tag("xMotivo", xMotivo)}"
                + $"{tag("cUF", uf)}{tag("dhRecbto", agora)}{infRec}</retEnviNFe>";
        }

        private XmlDocument autorizada(string chave)
        {
            if (!chaveValida(chave)) return null;
            var doc = carregarArquivo(arquivoXml($"{chave}-nfe.xml"));
            return doc?.DocumentElement.LocalName == "nfeProc" && texto(elemento(doc, "protNFe"), "cStat") == "100" ? doc : null;
        }

        private IEnumerable<XmlDocument> autorizadas() =>
            Directory.GetFiles(pasta(DiretorioXmlDestinatario, "DiretorioXmlDestinatario"), "*-nfe.xml")
                .Select(f => autorizada(Path.GetFileName(f).Replace("-nfe.xml", ""))).Where(d => d != null);

        private string reciboDe(string chave)
        {
            var metadados = arquivoXml(chave);
            return File.Exists(metadados) ? Regex.Match(File.ReadAllText(metadados), @"=(\d+)-").Groups[1].Value : "";
        }

        private static string participante(XmlNode grupo, string tipo) => grupo == null ? "" : texto(grupo, tipo);

        private bool inutilizado(string cnpj, string modelo, int serie, long inicio, long fim) =>
            Directory.GetFiles(pasta(DiretorioLog, "DiretorioLog"), "*-inu.xml").Select(carregarArquivo)
                .Select(d => elemento(d, "infInut"))
                .Any(i => texto(i, "cStat") == "102" && texto(i, "CNPJ") == cnpj && texto(i, "mod") == modelo && int.Parse(texto(i, "serie")) == serie
                    && long.Parse(texto(i, "nNFIni")) <= fim && inicio <= long.Parse(texto(i, "nNFFin")));

        /// <summary>
        /// Judges one note of a batch: 100 with a new protocol, kept as nfeProc, or a rejection.
        /// </summary>
        private string protocolar(XmlElement nfe, string recibo)
        {
            // A note is judged only on required groups, its key, its signature, its environment,
            // duplicate keys or numbers, and voided numbers. None of the authority's business
            // rules on dates, totals, taxes or registration is applied.
            var chave = chaveDe(nfe);
            var cStat = validarNota(nfe, out var xMotivo, out var digest);
            var ide = elemento(nfe, "ide");
            var emitente = texto(elemento(nfe, "emit"), "CNPJ");
            if (cStat == "" && texto(ide, "tpAmb") != tpAmb)
            {
                cStat = "252";
                xMotivo = "Rejeição: Ambiente informado diverge do Ambiente de recebimento";
            }
            if (cStat == "" && autorizada(chave) != null)
            {
                cStat = "204";
                xMotivo = $"Rejeição: Duplicidade de NF-e [nRec:{reciboDe(chave)}]";
            }
            if (cStat == "" && inutilizado(emitente, texto(ide, "mod"), int.Parse(texto(ide, "serie")), long.Parse(texto(ide, "nNF")), long.Parse(texto(ide, "nNF"))))
            {
                cStat = "206";
                xMotivo = "Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ";
            }
            if (cStat == "")
            {
                var outra = autorizadas().Select(d => elemento(d, "NFe")).FirstOrDefault(n =>
                    texto(elemento(n, "emit"), "CNPJ") == emitente && texto(elemento(n, "ide"), "mod") == texto(ide, "mod")
                    && int.Parse(texto(elemento(n, "ide"), "serie")) == int.Parse(texto(ide, "serie"))
                    && long.Parse(texto(elemento(n, "ide"), "nNF")) == long.Parse(texto(ide, "nNF")));
                if (outra != null)
                {
                    cStat = "539";
                    xMotivo = $"Rejeição: Duplicidade de NF-e com diferença na Chave de Acesso [chNFe:{chaveDe(outra)}][nRec:{reciboDe(chaveDe(outra))}]";
                }
            }
            var protocolo = "";
            if (cStat == "")
            {
                cStat = "100";
                xMotivo = "Autorizado o uso da NF-e";
                protocolo = novoProtocolo(chave.Substring(0, 2));
            }
            var prot = $"<protNFe versao=\"4.00\"><infProt Id=\"ID{protocolo}\">{tag("tpAmb", tpAmb)}{tag("verAplic", VerAplic)}{tag("chNFe", chave)}"
                + $"{tag("dhRecbto", agora)}{(protocolo == "" ? "" : tag("nProt", protocolo))}{tag("digVal", digest)}{tag("cStat", cStat)}{tag("xMotivo", xMotivo)}</infProt></protNFe>";
            if (cStat == "100")
                File.WriteAllText(arquivoXml($"{chave}-nfe.xml"), $"<nfeProc xmlns=\"{NS}\" versao=\"4.00\">{nfe.OuterXml}{prot}</nfeProc>");
            return prot;
        }

        /// <summary>
        /// The first query of a receipt judges its batch; the reply is kept and given again to
        /// later queries of the same receipt.
        /// </summary>
        public string ConsultarRecibo(string recibo)
        {
            lock (_trava)
            {
                recibo = (recibo ?? "").Trim();
                var processado = arquivoLog($"{recibo}-pro-rec.xml");
                var lote = arquivoLog($"{recibo}-env-lot.xml");
                if (Regex.IsMatch(recibo, @"^\d{15}$") && File.Exists(processado))
                    return File.ReadAllText(processado);
                string cStat = "106", xMotivo = "Rejeição: Lote não localizado", prots = "";
                if (Regex.IsMatch(recibo, @"^\d{15}$") && File.Exists(lote))
                {
                    cStat = "104";
                    xMotivo = "Lote processado";
                    prots = string.Concat(notas(File.ReadAllText(lote)).Select(n => protocolar(n, recibo)));
                }
                var retorno = $"<retConsReciNFe xmlns=\"{NS}\" versao=\"4.00\">{tag("tpAmb", tpAmb)}{tag("verAplic", VerAplic)}{tag("nRec", recibo)}"
                    + $"{tag("cStat", cStat)}{tag("xMotivo", xMotivo)}{tag("cUF", recibo.Length > 1 ? recibo.Substring(0, 2) : "")}{tag("dhRecbto", agora)}{prots}</retConsReciNFe>";
                if (cStat == "104")
                    File.WriteAllText(processado, retorno);
                return retorno;
            }
        }

        private string eventoGuardado(string chave, string tipo)
        {
            var arquivo = arquivoXml($"{chave}-{tipo}.xml");
            return File.Exists(arquivo) ? carregar(File.ReadAllText(arquivo)).DocumentElement.OuterXml : "";
        }

        public string ConsultarNF(string chave)
        {
            var doc = autorizada(chave);
            string cStat = "217", xMotivo = "Rejeição: NF-e não consta na base de dados da SEFAZ", resto = "";
            if (!chaveValida(chave))
            {
                cStat = "236";
                xMotivo = "Rejeição: Chave de Acesso inválida";
            }
            else if (doc != null)
            {
                var cancelamento = eventoGuardado(chave, "can");
                cStat = cancelamento == "" ? "100" : "101";
                xMotivo = cancelamento == "" ? "Autorizado o uso da NF-e" : "Cancelamento de NF-e homologado";
                resto = elemento(doc, "protNFe").OuterXml + cancelamento + eventoGuardado(chave, "cce");
            }
            return $"<retConsSitNFe xmlns=\"{NS}\" versao=\"4.00\">{tag("tpAmb", tpAmb)}{tag("verAplic", VerAplic)}{tag("cStat", cStat)}{tag("xMotivo", xMotivo)}"
                + $"{tag("cUF", (chave ?? "").Length > 1 ? chave.Substring(0, 2) : "")}{tag("dhRecbto", agora)}{tag("chNFe", chave)}{resto}</retConsSitNFe>";
        }

        // ---- distribution of documents to the parties named in them ----

        private static long nsuDe(XmlDocument nfeProc) => long.Parse(texto(elemento(nfeProc, "protNFe"), "nProt").Substring(5));

        private static string docZip(XmlDocument nfeProc)
        {
            var bytes = Encoding.UTF8.GetBytes(nfeProc.DocumentElement.OuterXml);
            using (var saida = new MemoryStream())
            {
                using (var gzip = new GZipStream(saida, CompressionMode.Compress))
                    gzip.Write(bytes, 0, bytes.Length);
                return $"<docZip NSU=\"{nsuDe(nfeProc):D15}\" schema=\"procNFe_v4.00.xsd\">{Convert.ToBase64String(saida.ToArray())}</docZip>";
            }
        }

        private static bool destinatario(XmlDocument nfeProc, string documento)
        {
            var dest = elemento(nfeProc, "dest");
            return !string.IsNullOrEmpty(documento) && (participante(dest, "CNPJ") == documento || participante(dest, "CPF") == documento);
        }

        private string distribuicao(string cStat, string xMotivo, long ultNSU, long maxNSU, IEnumerable<XmlDocument> docs) =>
            $"<retDistDFeInt xmlns=\"{NS}\" versao=\"1.01\">{tag("tpAmb", tpAmb)}{tag("verAplic", VerAplic)}{tag("cStat", cStat)}{tag("xMotivo", xMotivo)}"
            + $"{tag("dhResp", agora)}{tag("ultNSU", ultNSU.ToString("D15"))}{tag("maxNSU", maxNSU.ToString("D15"))}"
            + (docs.Any() ? $"<loteDistDFeInt>{string.Concat(docs.Select(docZip))}</loteDistDFeInt>" : "") + "</retDistDFeInt>";

        /// <summary>
        /// The authorised notes that name the CNPJ as recipient: those after the NSU given
        /// (nkUltimo, at most 50) or the one with that NSU (nkEspecifico).
        /// </summary>
        public string ConsultarDistribuicaoDFe(string uf, string cnpj, string nsu, TipoNSU tipo)
        {
            long.TryParse(nsu, out var n);
            // Only whole authorised notes (procNFe) that name the CNPJ as recipient are
            // distributed. Summaries and events, which the national distribution also delivers,
            // never appear here. The uf argument is not used.
            var docs = autorizadas().Where(d => destinatario(d, cnpj)).OrderBy(nsuDe).ToList();
            var max = docs.Count > 0 ? nsuDe(docs.Last()) : 0;
            var lote = tipo == TipoNSU.nkEspecifico ? docs.Where(d => nsuDe(d) == n).ToList() : docs.Where(d => nsuDe(d) > n).Take(50).ToList();
            if (lote.Count == 0)
                return distribuicao("137", "Nenhum documento localizado", tipo == TipoNSU.nkEspecifico ? n : max, max, lote);
            return distribuicao("138", "Documento localizado", nsuDe(lote.Last()), max, lote);
        }

        public string ConsultarDistribuicaoDFeChave(string uf, string cnpj, string chave)
        {
            var doc = autorizada(chave);
            if (!chaveValida(chave))
                return distribuicao("236", "Rejeição: Chave de Acesso inválida", 0, 0, new XmlDocument[0]);
            if (doc == null)
                return distribuicao("137", "Nenhum documento localizado", 0, 0, new XmlDocument[0]);
            if (texto(elemento(doc, "emit"), "CNPJ") == cnpj)
                return distribuicao("641", "Rejeição: NF-e indisponível para o emitente", 0, 0, new XmlDocument[0]);
            if (!destinatario(doc, cnpj))
                return distribuicao("640", "Rejeição: CNPJ/CPF do interessado não possui permissão para consultar esta NF-e", 0, 0, new XmlDocument[0]);
            return distribuicao("138", "Documento localizado", nsuDe(doc), nsuDe(doc), new[] { doc });
        }

        /// <summary>
        /// Taxpayers known to this authority: the issuers and recipients of the notes it authorised.
        /// </summary>
        string IspdNFeX.ConsultarCadastro(string documento, string tipo, string uf)
        {
            documento = Regex.Replace(documento ?? "", @"\D", "");
            var grupo = autorizadas()
                .SelectMany(d => new[] { elemento(d, "emit"), elemento(d, "dest") })
                .FirstOrDefault(g => g != null && participante(g, tipo) == documento
                    && texto(g.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName.StartsWith("ender")), "UF") == uf);
            string cStat = tipo == "CPF" ? "264" : tipo == "IE" ? "260" : "259";
            string xMotivo = $"Rejeição: {tipo} da consulta não cadastrado como contribuinte na UF", infCad = "";
            if (grupo != null)
            {
                cStat = "111";
                xMotivo = "Consulta cadastro com uma ocorrência";
                var ender = grupo.ChildNodes.OfType<XmlElement>().First(e => e.LocalName.StartsWith("ender"));
                var campos = new[] { "xLgr", "nro", "xBairro", "cMun", "xMun", "CEP" }.Where(c => elemento(ender, c) != null);
                // cSit is always 1 here, whatever the taxpayer's standing, where the authority
                // reports each taxpayer's actual registration situation.
                infCad = $"<infCad>{tag("IE", texto(grupo, "IE"))}{(texto(grupo, "CNPJ") != "" ? tag("CNPJ", texto(grupo, "CNPJ")) : tag("CPF", texto(grupo, "CPF")))}"
                    + $"{tag("UF", uf)}{tag("cSit", 1)}{tag("xNome", texto(grupo, "xNome"))}<ender>{string.Concat(campos.Select(c => tag(c, texto(ender, c))))}</ender></infCad>";
            }
            return $"<retConsCad xmlns=\"{NS}\" versao=\"2.00\"><infCons>{tag("verAplic", VerAplic)}{tag("cStat", cStat)}{tag("xMotivo", xMotivo)}{tag("UF", uf)}"
                + $"{tag(tipo, documento)}{tag("dhCons", agora)}{tag("cUF", cUF(uf))}{infCad}</infCons></retConsCad>";
        }

        /// <summary>
        /// Voids a range of numbers not yet used; the accepted range is kept in the log folder.
        /// </summary>
        public string InutilizarNF(string id, string ano, string cnpj, string modelo, string serie, string inicio, string fim, string justificativa)
        {
            lock (_trava)
            {
                var uf = cUF(UF);
                int nSerie = int.Parse(serie);
                long ini = long.Parse(inicio), fin = long.Parse(fim);
                if (string.IsNullOrEmpty(id))
                    id = $"ID{uf}{ano}{cnpj}{modelo}{nSerie:D3}{ini:D9}{fin:D9}";
                string cStat = "102", xMotivo = "Inutilização de número homologado", protocolo = "";
                if ((justificativa ?? "").Trim().Length < 15)
                {
                    cStat = "225";
                    xMotivo = "Rejeição: Falha no Schema XML: justificativa com menos de 15 caracteres";
                }
                else if (ini > fin || ini < 1)
                {
                    cStat = "225";
                    xMotivo = "Rejeição: Falha no Schema XML: faixa de numeração inválida";
                }
                else if (autorizadas().Select(d => elemento(d, "NFe")).Any(n => texto(elemento(n, "emit"), "CNPJ") == cnpj
                    && texto(n, "mod") == modelo && int.Parse(texto(n, "serie")) == nSerie && long.Parse(texto(n, "nNF")) >= ini && long.Parse(texto(n, "nNF")) <= fin))
                {
                    cStat = "241";
                    xMotivo = "Rejeição: Um número da faixa já foi utilizado";
                }
                else if (inutilizado(cnpj, modelo, nSerie, ini, fin))
                {
                    cStat = "563";
                    xMotivo = "Rejeição: Já existe pedido de inutilização com a mesma faixa de inutilização";
                }
                else
                {
                    protocolo = novoProtocolo(uf);
                }
                var retorno = $"<retInutNFe xmlns=\"{NS}\" versao=\"4.00\"><infInut>{tag("tpAmb", tpAmb)}{tag("verAplic", VerAplic)}{tag("cStat", cStat)}{tag("xMotivo", xMotivo)}"
                    + $"{tag("cUF", uf)}{tag("ano", ano)}{tag("CNPJ", cnpj)}{tag("mod", modelo)}{tag("serie", nSerie)}{tag("nNFIni", ini)}{tag("nNFFin", fin)}"
                    + $"{tag("dhRecbto", agora)}{(protocolo == "" ? "" : tag("nProt", protocolo))}</infInut></retInutNFe>";
                if (cStat == "102")
                    File.WriteAllText(arquivoLog($"{id}-inu.xml"), retorno);
                return retorno;
            }
        }
    }
}
