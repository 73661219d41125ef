/*
 * Extracts the status, the reason and the first compressed document from a distribution reply
 * (retDistDFeInt), decoding the docZip Base64 text into bytes and taking the NSU attribute of the
 * same element.
 */
using System;
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public class Distribuicao : Parse
    {
        public string Status { get; private set; }
        public string Motivo { get; private set; }
        public byte[] DocZip { get; private set; }
        public string NSU { get; private set; }

        public Distribuicao(string xml) : base(xml) { }

        protected override void parse()
        {
            Status = getInnerText(Document.DocumentElement, "./nfe:cStat");
            Motivo = getInnerText(Document.DocumentElement, "./nfe:xMotivo");
            var lote = Document.SelectSingleNode("/nfe:retDistDFeInt/nfe:loteDistDFeInt", NamespaceManager);
            if (lote != null)
            {
                var zip = getInnerText(lote, "./nfe:docZip");
                if (!string.IsNullOrEmpty(zip))
                {
                    // DocZip stays null when docZip is missing or empty; malformed Base64 makes
                    // Convert.FromBase64String throw a FormatException out of the constructor.
                    DocZip = Convert.FromBase64String(zip);
                }
                NSU = getAttributeValue(lote, "./nfe:docZip", "NSU");
            }
        }
    }
}
