// Stand-in for the NFeX tax-service component (spdNFeX, commercial, Windows only): printing.
// The DANFE and CC-e renderers are not rebuilt; each export writes a small valid one-page PDF
// with the document's key fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace NFeX
{
    public partial class spdNFeX
    {
        private static string pdfTexto(string valor) =>
            (valor ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", " ").Replace("\n", " ");

        private static void gravarPdf(string destino, string titulo, IEnumerable<string> linhas)
        {
            var latin1 = Encoding.GetEncoding(28591);
            var conteudo = new StringBuilder($"BT /F1 14 Tf 40 800 Td ({pdfTexto(titulo)}) Tj /F1 9 Tf 0 -22 Td");
            // Lines run down from y=800 in steps of 13 on one page with no page break. From
            // roughly the sixtieth line on, items fall below the page, where a real DANFE would
            // continue on further pages.
            foreach (var linha in linhas)
                conteudo.Append($" ({pdfTexto(linha)}) Tj 0 -13 Td");
            conteudo.Append(" ET");
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {latin1.GetByteCount(conteudo.ToString())} >>\nstream\n{conteudo}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (int i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
            }
            var xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
            foreach (var p in posicoes)
                pdf.Append($"{p:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destino)));
            File.WriteAllBytes(destino, latin1.GetBytes(pdf.ToString()));
        }

        public void ExportarDanfe(string lote, string xml, string modelo, int copias, string destino)
        {
            var doc = carregar(xml);
            var infNFe = elemento(doc, "infNFe") ?? throw new InvalidOperationException("XML sem o grupo infNFe");
            XmlNode ide = elemento(infNFe, "ide"), emit = elemento(infNFe, "emit"), dest = elemento(infNFe, "dest"), prot = elemento(doc, "infProt");
            var linhas = new List<string>
            {
                $"Chave de acesso: {infNFe.GetAttribute("Id").Replace("NFe", "")}",
                $"Numero: {texto(ide, "nNF")}  Serie: {texto(ide, "serie")}  Emissao: {texto(ide, "dhEmi")}",
                $"Natureza da operacao: {texto(ide, "natOp")}",
                $"Emitente: {texto(emit, "xNome")}  CNPJ: {texto(emit, "CNPJ")}  IE: {texto(emit, "IE")}",
                $"Destinatario: {texto(dest, "xNome")}  CNPJ/CPF: {texto(dest, "CNPJ")}{texto(dest, "CPF")}",
                prot == null ? "Sem protocolo de autorizacao" : $"Protocolo de autorizacao: {texto(prot, "nProt")} {texto(prot, "dhRecbto")}"
            };
            linhas.AddRange(infNFe.GetElementsByTagName("prod", NS).OfType<XmlElement>()
                .Select(p => $"{texto(p, "cProd")} {texto(p, "xProd")}  Qtd: {texto(p, "qCom")}  Valor: {texto(p, "vProd")}"));
            linhas.Add($"Valor total da nota: {texto(elemento(infNFe, "ICMSTot"), "vNF")}");
            if (texto(ide, "tpAmb") == "2")
                linhas.Add("Emitida em ambiente de homologacao - sem valor fiscal");
            gravarPdf(destino, "DANFE - Documento Auxiliar da Nota Fiscal Eletronica", linhas);
        }

        public void ExportarCCe(string xml, string destino)
        {
            var doc = carregar(xml);
            var infEvento = elemento(elemento(doc, "evento"), "infEvento") ?? throw new InvalidOperationException("XML sem o evento da carta de correção");
            var retorno = elemento(elemento(doc, "retEvento"), "infEvento");
            gravarPdf(destino, "Carta de Correcao Eletronica", new[]
            {
                $"Chave de acesso: {texto(infEvento, "chNFe")}",
                $"Emitente CNPJ: {texto(infEvento, "CNPJ")}  Sequencia: {texto(infEvento, "nSeqEvento")}  Data: {texto(infEvento, "dhEvento")}",
                $"Correcao: {texto(infEvento, "xCorrecao")}",
                retorno == null ? "Sem registro do evento" : $"Protocolo: {texto(retorno, "nProt")} {texto(retorno, "dhRegEvento")} - {texto(retorno, "xMotivo")}"
            });
        }
    }
}
