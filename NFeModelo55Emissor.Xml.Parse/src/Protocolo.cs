/*
 * Reads one protNFe protocol from its infProt block: the key, the receipt time, the protocol
 * number, the digest, the status and the reason. All of them stay unset when infProt is absent.
 */
using System;
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public class Protocolo : Parse
    {
        public Protocolo(string xml) : base(xml) { }

        protected override void parse()
        {
            var infProt = Document.SelectSingleNode("/nfe:protNFe/nfe:infProt", NamespaceManager);
            if(infProt != null)
            {
                // The NFe prefix makes Chave comparable with InfNFe.Chave; a missing chNFe still
                // yields the bare string NFe.
                Chave = string.Format("NFe{0}", getInnerText(infProt, "./nfe:chNFe"));
                Data = getInnerValue(infProt, "./nfe:dhRecbto", DateTime.MinValue);
                Numero = getInnerText(infProt, "./nfe:nProt");
                Digest = getInnerText(infProt, "./nfe:digVal");
                Status = getInnerText(infProt, "./nfe:cStat");
                Motivo = getInnerText(infProt, "./nfe:xMotivo");
            }
        }

        public string Chave { get; private set; }
        public DateTime Data { get; private set; }
        public string Numero { get; private set; }
        public string Digest { get; private set; }
        public string Status { get; private set; }
        public string Motivo { get; private set; }
    }
}
