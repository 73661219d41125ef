/*
 * Exports a correction letter from its XML to a destination using the component, setting the
 * configured issuer logo first.
 */
using NFeX;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;

using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ImprimirCCe : Integracao<bool>
    {
        private string _xml;
        private string _destino;

        public ImprimirCCe(Configuracao configuracao, string xml, string destino)
            : base(configuracao)
        {
            _xml = xml;
            _destino = destino;
        }

        internal override bool Executar()
        {
            if (Valid)
            {
                var config = SpdNFe.Instance().NFe;

                // The logo must be set before the export, and it stays on the component
                // afterwards.
                config.LogotipoEmitente = Configuracao.Logotipo;
                // Exceptions from the export are not caught, so only an invalid command returns
                // false.
                config.ExportarCCe(_xml, _destino);

                return true;
            }
            return false;
        }
    }
}
