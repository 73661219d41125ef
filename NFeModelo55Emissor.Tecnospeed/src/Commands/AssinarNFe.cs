/*
 * Signs an NF-e XML string through the NFe component from SpdNFe.Instance(), returning the signed
 * result, or an empty string when the command is invalid.
 */
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class AssinarNFe : Integracao<string>
    {
        private string _xml;

        public AssinarNFe(Configuracao configuracao, string xmlNfe)
            : base(configuracao)
        {
            _xml = xmlNfe;
        }

        internal override string Executar()
        {
            // Valid reflects only the configuration's notifications merged by the base
            // constructor; nothing checks the XML itself.
            if (Valid)
            {
                return SpdNFe.Instance().NFe.AssinarNota(_xml);
            }

            return "";
        }
    }
}
