/*
 * Reads the status code and reason text from a receipt-query reply (retConsReciNFe) into Status
 * and Motivo, leaving each empty when its element is absent.
 */
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public class Consulta : Parse
    {
        public string Status { get; set; }
        public string Motivo { get; set; }

        public Consulta(string xml) : base(xml) { }

        protected override void parse()
        {
            Status = getInnerText(Document, "./nfe:retConsReciNFe/nfe:cStat");
            Motivo = getInnerText(Document, "./nfe:retConsReciNFe/nfe:xMotivo");
        }
    }
}
