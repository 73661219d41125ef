/*
 * Looks up the result of a submitted batch by its receipt number, returning the component's reply,
 * or null when the configuration is invalid.
 */
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ConsultarReciboNFe : Integracao<string>
    {
        public string Recibo { get; private set; }

        public ConsultarReciboNFe(Configuracao configuracao, string recibo)
            : base(configuracao)
        {
            Recibo = recibo;
        }

        internal override string Executar()
        {
            // The receipt is never validated, so a null or empty one reaches ConsultarRecibo.
            if (Configuracao.Valid)
            {
                return SpdNFe.Instance().NFe.ConsultarRecibo(Recibo);
            }
            return null;
        }
    }
}
