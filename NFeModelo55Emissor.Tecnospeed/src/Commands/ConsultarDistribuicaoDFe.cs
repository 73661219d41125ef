/*
 * Asks the NFe component for distributed documents for the configured issuer's state and CNPJ,
 * either from one given NSU or from the last one. An invalid command returns null rather than an
 * empty string, so callers must handle null.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeX;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Shared.Commands;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ConsultarDistribuicaoDFe : Integracao<string>
    {
        public ConsultarDistribuicaoDFe(Configuracao configuracao)
            : this(configuracao, 0)
        {
        }

        public ConsultarDistribuicaoDFe(Configuracao configuracao, int nsu)
            : base(configuracao)
        {
            NSU = nsu;
        }

        public int NSU { get; private set; }

        internal override string Executar()
        {
            if (Valid)
            {
                // Any nonzero NSU, negative included, takes the specific branch: NSU 1234 is sent
                // as "1234" with nkEspecifico.
                if (NSU != 0) return SpdNFe.Instance().NFe.ConsultarDistribuicaoDFe(Configuracao.Emitente.UF, Configuracao.Emitente.CNPJ, NSU.ToString(), TipoNSU.nkEspecifico);
                // NSU 0, the default of the one-argument constructor, sends "0" with nkUltimo.
                return SpdNFe.Instance().NFe.ConsultarDistribuicaoDFe(Configuracao.Emitente.UF, Configuracao.Emitente.CNPJ, "0", TipoNSU.nkUltimo);
            }
            return null;
        }
    }
}
