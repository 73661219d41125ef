/*
 * Reads a batch-submission receipt (retEnviNFe): the status, the reason, the receipt time and the
 * receipt number nRec under infRec, with each path taken relative to the document node.
 */
using System;
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public class Recibo : Parse
    {
        public string Status { get; set; }
        public string Motivo { get; set; }
        public DateTime Data { get; set; }
        public string Numero { get; set; }

        public Recibo(string xml) : base(xml) { }

        protected override void parse()
        {
            Status = getInnerText(Document, "./nfe:retEnviNFe/nfe:cStat");
            Motivo = getInnerText(Document, "./nfe:retEnviNFe/nfe:xMotivo");
            // An absent or unparsable dhRecbto leaves Data at DateTime.MinValue.
            Data = getInnerValue(Document, "./nfe:retEnviNFe/nfe:dhRecbto", DateTime.MinValue);
            Numero = getInnerText(Document, "./nfe:retEnviNFe/nfe:infRec/nfe:nRec");
        }
    }
}
