/*
 * Exercises ParseDocumentoFiscal and NFe against small hand-built XML strings in the NF-e
 * namespace. Nota and Prot build a note and an authorization protocol as strings. The tests splice
 * them into each root element the parser recognizes, then check the document type it picks and the
 * fields it reads. Several cases strip the namespace declaration from a note, so the note takes on
 * the default namespace of the element around it. The last test edits a note through NFe's Alterar
 * methods and parses its Xml again, to prove the edits reached the document and not only InfNFe.
 */
using System;
using NFeModelo55Emissor.Xml.Parse;
using Xunit;

namespace NFeModelo55.Tests
{
    public class XmlParseTests
    {
        /// <summary>
        /// Default namespace declaration spliced into root elements; removing " " + Ns from a
        /// nested note lets the note use the outer root's namespace instead of declaring its own.
        /// </summary>
        private const string Ns = "xmlns=\"http://www.portalfiscal.inf.br/nfe\"";
        /// <summary>
        /// A 44-digit access key whose number digits 000000010 match the nNF 10 in Nota; replacing
        /// its leading 3524 with 3523 gives a second key for the other note or for a protocol that
        /// must not match.
        /// </summary>
        private const string Chave = "35240111111111000111550010000000101123456780";

        /// <summary>
        /// The Id is "NFe" plus the key, so parsed Chave values are expected to carry that prefix.
        /// </summary>
        private static string Nota(string chave = Chave)
        {
            return "<NFe " + Ns + "><infNFe versao=\"4.00\" Id=\"NFe" + chave + "\"><ide><cUF>35</cUF><cNF>12345678</cNF>" +
                "<mod>55</mod><serie>1</serie><nNF>10</nNF><dhEmi>2024-01-02T10:00:00-03:00</dhEmi><dhSaiEnt>2024-01-02T10:00:00-03:00</dhSaiEnt>" +
                "<tpEmis>1</tpEmis><cDV>0</cDV><tpAmb>1</tpAmb></ide><emit><CNPJ>11111111000111</CNPJ></emit>" +
                "<dest><CPF>12345678909</CPF><xNome>Fulano</xNome><email>f@x.com</email></dest></infNFe></NFe>";
        }

        /// <summary>
        /// chNFe holds the bare 44 digits without the NFe prefix, and cStat is fixed at 100.
        /// </summary>
        private static string Prot(string chave, string nProt)
        {
            return "<protNFe versao=\"4.00\"><infProt><chNFe>" + chave + "</chNFe><dhRecbto>2024-01-02T10:01:00-03:00</dhRecbto>" +
                "<nProt>" + nProt + "</nProt><cStat>100</cStat><xMotivo>Autorizado</xMotivo></infProt></protNFe>";
        }

        [Fact]
        public void ClassificaDocumentosEVinculaProtocolos()
        {
            var nota = new ParseDocumentoFiscal(Nota());
            Assert.Equal(eTipoDocumentoFiscal.Nota, nota.TipoDocFiscal);
            var inf = nota.NFes[0].InfNFe;
            Assert.Equal("NFe" + Chave, inf.Chave);
            Assert.Equal("12345678909", inf.Destinatario.Documento);
            Assert.Equal("10", inf.Numero);
            // A lone note has no protocol to attach, so Protocolo stays null.
            Assert.Null(inf.Protocolo);

            // A batch of two notes, the second without the optional dest group.
            var semDest = Nota(Chave.Replace("3524", "3523")).Replace(" " + Ns, "");
            // Cuts from <dest> through the end of </dest>; 7 is the length of "</dest>", so the
            // span also covers the closing tag.
            semDest = semDest.Remove(semDest.IndexOf("<dest>"), semDest.IndexOf("</dest>") + 7 - semDest.IndexOf("<dest>"));
            // Both notes lose their own namespace declaration so they resolve against enviNFe's,
            // and idLote becomes the document Id.
            var lote = new ParseDocumentoFiscal("<enviNFe " + Ns + "><idLote>7</idLote>" + Nota().Replace(" " + Ns, "") + semDest + "</enviNFe>");
            Assert.Equal(eTipoDocumentoFiscal.Lote, lote.TipoDocFiscal);
            Assert.Equal("7", lote.Id);
            Assert.Equal(2, lote.NFes.Count);
            // A note without dest still yields a Destinatario whose Documento is empty rather than
            // null.
            Assert.Equal("", lote.NFes[1].InfNFe.Destinatario.Documento);

            // For a receipt the Id comes from nRec inside infRec, while the status comes from the
            // top-level cStat.
            var recibo = new ParseDocumentoFiscal("<retEnviNFe " + Ns + "><cStat>103</cStat><xMotivo>Lote recebido</xMotivo><infRec><nRec>351000</nRec></infRec></retEnviNFe>");
            Assert.Equal(eTipoDocumentoFiscal.Recibo, recibo.TipoDocFiscal);
            Assert.Equal("351000", recibo.Id);
            Assert.Equal("103", recibo.Recibos[0].Status);

            var consulta = new ParseDocumentoFiscal("<retConsReciNFe " + Ns + "><nRec>351000</nRec><cStat>104</cStat><xMotivo>Processado</xMotivo>" + Prot(Chave, "135000") + Prot(Chave.Replace("3524", "3523"), "135001") + "</retConsReciNFe>");
            Assert.Equal(eTipoDocumentoFiscal.RetornoConsulta, consulta.TipoDocFiscal);
            Assert.Equal("351000", consulta.Id);
            Assert.Equal("104", consulta.Consulta.Status);
            // Protocol keys come back with the NFe prefix even though Prot writes only the digits.
            Assert.Equal("NFe" + Chave, consulta.Protocolos[0].Chave);
            Assert.Equal("100", consulta.Protocolos[0].Status);
            Assert.Equal("135001", consulta.Protocolos[1].Numero);

            // Inside nfeProc the protocol is matched to the note by key, and its nProt is copied
            // onto InfNFe.Protocolo.
            var proc = new ParseDocumentoFiscal("<nfeProc versao=\"4.00\" " + Ns + ">" + Nota().Replace(" " + Ns, "") + Prot(Chave, "135999") + "</nfeProc>");
            Assert.Equal(eTipoDocumentoFiscal.NotaAutorizada, proc.TipoDocFiscal);
            Assert.Equal("135999", proc.NFes[0].InfNFe.Protocolo);

            var outraChave = new ParseDocumentoFiscal("<nfeProc " + Ns + ">" + Nota().Replace(" " + Ns, "") + Prot(Chave.Replace("3524", "3523"), "1") + "</nfeProc>");
            // A protocol whose key differs from the note's is not attached.
            Assert.Null(outraChave.NFes[0].InfNFe.Protocolo);

            // Empty input is classed as Vazio and an unknown root as Custom, without throwing.
            Assert.Equal(eTipoDocumentoFiscal.Vazio, new ParseDocumentoFiscal("").TipoDocFiscal);
            Assert.Equal(eTipoDocumentoFiscal.Custom, new ParseDocumentoFiscal("<outro/>").TipoDocFiscal);
        }

        /// <summary>
        /// Three shapes of event reply: a plain retEnvEvento, a procEventoNFe that holds the sent
        /// evento plus the reply, and a retEnvEvento wrapped in a result element with its own
        /// namespace. A null status stands for the wrapped case, which the assertion maps to 128.
        /// </summary>
        [Theory]
        [InlineData("<retEnvEvento {0}><cStat>128</cStat><xMotivo>Lote processado</xMotivo>{1}</retEnvEvento>", "128")]
        [InlineData("<procEventoNFe {0}><evento><infEvento Id=\"ID1101113524\"><chNFe>352401</chNFe><tpEvento>110111</tpEvento><nSeqEvento>1</nSeqEvento></infEvento></evento>{1}</procEventoNFe>", "")]
        [InlineData("<nfeResultMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4\"><retEnvEvento {0}><cStat>128</cStat>{1}</retEnvEvento></nfeResultMsg>", null)]
        public void ClassificaEventos(string modelo, string status)
        {
            // The shared retEvento; each case must surface its nProt as Retorno.Protocolo and its
            // nSeqEvento as the integer Sequencia.
            var ret = "<retEvento><infEvento Id=\"ID135\"><cStat>135</cStat><xMotivo>Evento registrado</xMotivo><chNFe>352401</chNFe>" +
                "<tpEvento>110111</tpEvento><xEvento>Cancelamento</xEvento><nSeqEvento>2</nSeqEvento><dhRegEvento>2024-01-02T10:00:00-03:00</dhRegEvento><nProt>135777</nProt></infEvento></retEvento>";
            // {0} receives the namespace declaration and {1} the retEvento.
            var doc = new ParseDocumentoFiscal(string.Format(modelo, Ns, ret));
            Assert.Equal(eTipoDocumentoFiscal.Evento, doc.TipoDocFiscal);
            // procEventoNFe has no cStat of its own, so its status is expected to be empty.
            Assert.Equal(status ?? "128", doc.Evento.Status);
            Assert.Equal("135777", doc.Evento.Retorno.Protocolo);
            Assert.Equal(2, doc.Evento.Retorno.Sequencia);
            // Only the procEventoNFe case carries the sent evento, so Envio is expected to be null
            // in the other cases.
            Assert.Equal(status == "" ? "110111" : null, doc.Evento.Envio?.TipoEvento);
        }

        [Fact]
        public void ClassificaDistribuicaoEInutilizacao()
        {
            // docZip holds the Base64 of three raw bytes; the parser must decode them back to the
            // array and keep the NSU attribute as a string with its leading zeros.
            var dist = new ParseDocumentoFiscal("<retDistDFeInt " + Ns + "><cStat>138</cStat><xMotivo>Documento localizado</xMotivo><loteDistDFeInt>" +
                "<docZip NSU=\"000000000000042\" schema=\"procNFe_v4.00.xsd\">" + Convert.ToBase64String(new byte[] { 1, 2, 3 }) + "</docZip></loteDistDFeInt></retDistDFeInt>");
            Assert.Equal(eTipoDocumentoFiscal.Distribuicao, dist.TipoDocFiscal);
            Assert.Equal("138", dist.Distribuicao.Status);
            Assert.Equal(new byte[] { 1, 2, 3 }, dist.Distribuicao.DocZip);
            Assert.Equal("000000000000042", dist.Distribuicao.NSU);

            var inut = new ParseDocumentoFiscal("<retInutNFe " + Ns + "><infInut><cStat>102</cStat><xMotivo>Inutilizacao homologada</xMotivo><serie>1</serie>" +
                "<nNFIni>5</nNFIni><nNFFin>9</nNFFin><CNPJ>11111111000111</CNPJ><nProt>135888</nProt></infInut></retInutNFe>");
            Assert.Equal(eTipoDocumentoFiscal.Inutilizacao, inut.TipoDocFiscal);
            Assert.Equal("102", inut.Inutilizacao.Status);
            // nNFIni and nNFFin are read as integers, while cStat and nProt stay strings.
            Assert.Equal(5, inut.Inutilizacao.Inicio);
            Assert.Equal(9, inut.Inutilizacao.Fim);
            Assert.Equal("135888", inut.Inutilizacao.Protocolo);
        }

        [Fact]
        public void AlterarEditaODocumento()
        {
            var nfe = new NFe(Nota());
            // AlterarChave is expected to take cNF 87654321 and cDV 9 from the last nine digits of
            // this key; the series and number are set on their own to match its 002 and 000000099.
            var novaChave = "NFe35240111111111000111550020000000991876543219";
            var data = new DateTime(2024, 3, 4, 5, 6, 7);
            // false switches to tpAmb 2 and, as the reread shows, also overwrites the recipient's
            // name with the fixed test-environment text.
            nfe.AlterarAmbiente(false);
            nfe.AlterarChave(novaChave);
            nfe.AlterarNumero("99");
            nfe.AlterarSerie("2");
            // The emission time is written to dhSaiEnt as well, formatted with its UTC offset.
            nfe.AlterarEmissao(data);
            Assert.Equal("99", nfe.InfNFe.Numero);

            // Parsing nfe.Xml again checks that every edit reached the serialized document.
            var relida = new NFe(nfe.Xml);
            Assert.Equal(novaChave, relida.InfNFe.Chave);
            Assert.Equal("99", relida.InfNFe.Numero);
            Assert.Equal("2", relida.InfNFe.Serie);
            Assert.Equal(data, relida.InfNFe.Emissao);
            Assert.Equal("NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL", relida.InfNFe.Destinatario.Nome);
            // XPath queries need the manager's nfe prefix because the elements sit in the default
            // namespace.
            var ns = nfe.NamespaceManager;
            Assert.Equal("2", nfe.Document.SelectSingleNode("//nfe:tpAmb", ns).InnerText);
            Assert.Equal("87654321", nfe.Document.SelectSingleNode("//nfe:cNF", ns).InnerText);
            Assert.Equal("9", nfe.Document.SelectSingleNode("//nfe:cDV", ns).InnerText);
            Assert.Equal(data.ToString("yyyy-MM-ddTHH:mm:sszzz"), nfe.Document.SelectSingleNode("//nfe:dhSaiEnt", ns).InnerText);
        }
    }
}
