// Stand-in for the NFeX tax-service component (spdNFeX, commercial, Windows only) and for the
// tax authority's web services it talks to: events on an authorised note (cancellation,
// correction letter, recipient's manifestation). Registered events are kept as procEventoNFe in
// DiretorioXmlDestinatario; the cancellation's request and reply are logged in DiretorioLog.
using System;
using System.IO;
using System.Xml;

namespace NFeX
{
    public partial class spdNFeX
    {
        private const string CondicaoUso = "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 "
            + "e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: "
            + "I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; "
            + "II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.";

        private class Evento
        {
            public string CStat = "", XMotivo = "", Envio, Retorno, Proc;
        }

        /// <summary>
        /// Builds and signs the event, lets the authority judge it (the common rules, then the
        /// event's own rule) and gives the request, the reply and, when registered (135), the
        /// procEventoNFe.
        /// </summary>
        private Evento registrarEvento(string tpEvento, string descEvento, string chave, string cOrgao, string cnpj, string dhEvento, int sequencia,
            string idLote, string detalhe, Func<XmlDocument, Evento, bool> regra)
        {
            var id = $"ID{tpEvento}{chave}{sequencia:D2}";
            var doc = carregar($"<evento xmlns=\"{NS}\" versao=\"1.00\"><infEvento Id=\"{id}\">{tag("cOrgao", cOrgao)}{tag("tpAmb", tpAmb)}{tag(cnpj.Length == 11 ? "CPF" : "CNPJ", cnpj)}"
                + $"{tag("chNFe", chave)}{tag("dhEvento", dhEvento)}{tag("tpEvento", tpEvento)}{tag("nSeqEvento", sequencia)}{tag("verEvento", "1.00")}"
                + $"<detEvento versao=\"1.00\">{tag("descEvento", descEvento)}{detalhe}</detEvento></infEvento></evento>");
            // The event is signed, but nothing in this stub checks that signature or the full
            // schema, unlike the authority, which refuses an event when either check fails; only
            // the fixed checks below and the event's own rule are judged here.
            assinar(elemento(doc, "infEvento"), certificado());
            var ev = new Evento { Envio = $"<envEvento xmlns=\"{NS}\" versao=\"1.00\">{tag("idLote", idLote)}{doc.DocumentElement.OuterXml}</envEvento>" };
            var nota = autorizada(chave);
            if (!chaveValida(chave))
            {
                ev.CStat = "236";
                ev.XMotivo = "Rejeição: Chave de Acesso inválida";
            }
            else if (nota == null)
            {
                ev.CStat = "217";
                ev.XMotivo = "Rejeição: NF-e não consta na base de dados da SEFAZ";
            }
            else if (eventoGuardado(chave, "can") != "")
            {
                ev.CStat = "218";
                ev.XMotivo = "Rejeição: NF-e já está cancelada na base de dados da SEFAZ";
            }
            else if (regra(nota, ev))
            {
                ev.CStat = "135";
                ev.XMotivo = "Evento registrado e vinculado a NF-e";
            }
            var protocolo = ev.CStat == "135" ? novoProtocolo(chave.Substring(0, 2)) : "";
            var email = texto(elemento(nota, "dest"), "email");
            var retEvento = $"<retEvento versao=\"1.00\"><infEvento{(protocolo == "" ? "" : $" Id=\"ID{protocolo}\"")}>{tag("tpAmb", tpAmb)}{tag("verAplic", VerAplic)}"
                + $"{tag("cOrgao", cOrgao)}{tag("cStat", ev.CStat)}{tag("xMotivo", ev.XMotivo)}{tag("chNFe", chave)}{tag("tpEvento", tpEvento)}{tag("xEvento", descEvento)}"
                + $"{tag("nSeqEvento", sequencia)}{(email == "" ? "" : tag("emailDest", email))}{tag("dhRegEvento", agora)}{(protocolo == "" ? "" : tag("nProt", protocolo))}</infEvento></retEvento>";
            // The batch always comes back as processed (128) here, unlike the authority, which can
            // refuse a whole batch, for instance on a schema failure, and then sends no retEvento;
            // this stub instead reports its schema checks as 225 inside a processed batch.
            ev.Retorno = $"<retEnvEvento xmlns=\"{NS}\" versao=\"1.00\">{tag("idLote", idLote)}{tag("tpAmb", tpAmb)}{tag("verAplic", VerAplic)}{tag("cOrgao", cOrgao)}"
                + $"{tag("cStat", 128)}{tag("xMotivo", "Lote de Evento Processado")}{retEvento}</retEnvEvento>";
            if (protocolo != "")
                ev.Proc = $"<procEventoNFe xmlns=\"{NS}\" versao=\"1.00\">{doc.DocumentElement.OuterXml}{retEvento}</procEventoNFe>";
            return ev;
        }

        private static bool rejeitar(Evento ev, string cStat, string xMotivo)
        {
            ev.CStat = cStat;
            ev.XMotivo = xMotivo;
            return false;
        }

        public string CancelarNFeEvento(string chave, string protocolo, string justificativa, string dataHora, int sequencia, string fuso)
        {
            lock (_trava)
            {
                // No time limit counted from the note's authorisation is checked here, unlike the
                // authority, which refuses a cancellation sent after the legal deadline.
                var ev = registrarEvento("110111", "Cancelamento", chave, (chave ?? "").Length > 1 ? chave.Substring(0, 2) : "", CNPJ ?? "", dataHora + fuso, sequencia,
                    proximoNumero().ToString(), tag("nProt", protocolo) + tag("xJust", justificativa),
                    (nota, e) => texto(elemento(nota, "protNFe"), "nProt") != protocolo ? rejeitar(e, "222", "Rejeição: Protocolo de Autorização de Uso difere do cadastrado")
                        : (justificativa ?? "").Trim().Length < 15 ? rejeitar(e, "225", "Rejeição: Falha no Schema XML: justificativa com menos de 15 caracteres")
                        : true);
                var nome = $"{DateTime.Now:yyyyMMddHHmmssfff}-{chave}";
                File.WriteAllText(arquivoLog($"{nome}-caneve-env.xml"), ev.Envio);
                File.WriteAllText(arquivoLog($"{nome}-caneve-ret.xml"), ev.Retorno);
                if (ev.Proc != null)
                    File.WriteAllText(arquivoXml($"{chave}-can.xml"), ev.Proc);
                return ev.Retorno;
            }
        }

        public string EnviarCCe(string chave, string correcao, string dataHora, string cUF, string idLote, int sequencia, string fuso)
        {
            lock (_trava)
            {
                var ev = registrarEvento("110110", "Carta de Correcao", chave, cUF, CNPJ ?? "", dataHora + fuso, sequencia, idLote,
                    tag("xCorrecao", correcao) + tag("xCondUso", CondicaoUso),
                    (nota, e) => (correcao ?? "").Trim().Length < 15 || correcao.Length > 1000 ? rejeitar(e, "225", "Rejeição: Falha no Schema XML: xCorrecao deve ter de 15 a 1000 caracteres")
                        : sequencia < 1 || sequencia > 20 ? rejeitar(e, "225", "Rejeição: Falha no Schema XML: nSeqEvento deve estar entre 1 e 20")
                        : eventoGuardado(chave, "cce") != "" && texto(elemento(carregar(eventoGuardado(chave, "cce")), "evento"), "nSeqEvento") == sequencia.ToString()
                            ? rejeitar(e, "573", "Rejeição: Duplicidade de evento")
                        : true);
                if (ev.Proc != null)
                    File.WriteAllText(arquivoXml($"{chave}-cce.xml"), ev.Proc);
                return ev.Retorno;
            }
        }

        /// <summary>
        /// Tipo 1 confirms the operation, 2 acknowledges it, 3 disowns it and 4 says it did not
        /// happen (with a justification). Only the note's recipient may manifest.
        /// </summary>
        public string EnviarManifestacaoDestinatario(int tipo, string chave, string cnpj, string justificativa, string dataHora, int idLote, string fuso, string orgao)
        {
            lock (_trava)
            {
                var eventos = new[] { "", "210200", "210210", "210220", "210240" };
                var descricoes = new[] { "", "Confirmacao da Operacao", "Ciencia da Operacao", "Desconhecimento da Operacao", "Operacao nao Realizada" };
                var valido = tipo >= 1 && tipo <= 4;
                var ev = registrarEvento(valido ? eventos[tipo] : tipo.ToString(), valido ? descricoes[tipo] : "", chave, orgao, cnpj ?? "", dataHora + fuso, 1,
                    idLote.ToString(), tipo == 4 ? tag("xJust", justificativa) : "",
                    (nota, e) => !valido ? rejeitar(e, "225", "Rejeição: Falha no Schema XML: tipo de manifestação inválido")
                        : !destinatario(nota, cnpj) ? rejeitar(e, "650", "Rejeição: Evento de manifestação permitido somente ao destinatário da NF-e")
                        : tipo == 4 && (justificativa ?? "").Trim().Length < 15 ? rejeitar(e, "225", "Rejeição: Falha no Schema XML: justificativa com menos de 15 caracteres")
                        : true);
                return ev.Retorno;
            }
        }
    }
}
