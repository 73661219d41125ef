/*
 * Submits an NF-e XML to the NFe component in a batch identified by the Lote's id, returning the
 * component's reply, or an empty string when the configuration is invalid.
 */
using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class EnviarNFe : Integracao<string>
    {
        private string _xml;

        public Lote Lote { get; private set; }

        public EnviarNFe(Configuracao configuracao, string xml, Lote lote)
            : base(configuracao)
        {
            Lote = lote;
            _xml = xml;
        }

        internal override string Executar()
        {
            if (Configuracao.Valid)
            {
                string idLote = Lote.Id.ToString();

                // Ids longer than 15 digits keep only the last 15: "12345678901234567" becomes
                // "345678901234567".
                if (idLote.Length > 15)
                {
                    idLote = idLote.Substring(idLote.Length - 15, 15);

                }

                // Schema validation is switched off explicitly before each send, so this call does
                // not depend on how ValidarLote left the component.
                SpdNFe.Instance().NFe.ValidarEsquemaAntesEnvio = false;
                return SpdNFe.Instance().NFe.EnviarNF(idLote, _xml, false);
            }
            return "";
        }
    }
}
