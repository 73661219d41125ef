/*
 * Reads the infInut block of a number-voiding reply (retInutNFe): the issuer CNPJ, the protocol,
 * the status, the reason, the series, the first and last voided numbers and the receipt time.
 */
using System;
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public class Inutilizacao : Parse
    {
        public string Cnpj { get; set; }
        public string Protocolo { get; set; }
        public string Status { get; set; }
        public string Motivo { get; set; }
        public string Serie { get; set; }
        public int Inicio { get; set; }
        public int Fim { get; set; }
        public DateTime Data { get; set; }

        public Inutilizacao(string xml) : base(xml) { }

        protected override void parse()
        {
            var infInut = Document.SelectSingleNode("/nfe:retInutNFe/nfe:infInut", NamespaceManager);
            // Without infInut every property keeps its default: null strings, 0 for the range and
            // DateTime.MinValue for Data.
            if (infInut != null)
            {
                Cnpj = getInnerText(infInut, "./nfe:CNPJ");
                Protocolo = getInnerText(infInut, "./nfe:nProt");
                Status = getInnerText(infInut, "./nfe:cStat");
                Motivo = getInnerText(infInut, "./nfe:xMotivo");
                Serie = getInnerText(infInut, "./nfe:serie");
                // Empty or non-numeric nNFIni or nNFFin text yields 0 through getInnerValue.
                Inicio = getInnerValue(infInut, "./nfe:nNFIni", 0);
                Fim = getInnerValue(infInut, "./nfe:nNFFin", 0);
                Data = getInnerValue(infInut, "./nfe:dhRecbto", DateTime.MinValue);
            }
        }
    }
}
