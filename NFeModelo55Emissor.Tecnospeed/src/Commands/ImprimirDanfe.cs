/*
 * Exports the DANFE for an NF-e XML to a destination through the component, returning true after
 * the call and false when the command is invalid.
 */
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ImprimirDanfe : Integracao<bool>
    {
        private string _xml;
        private string _destino;

        public ImprimirDanfe(Configuracao configuracao, string xml, string destino)
            : base(configuracao)
        {
            _xml = xml;
            _destino = destino;
        }

        internal override bool Executar()
        {
            if (Valid)
            {
                // Exceptions from the export are not caught and reach the caller.
                SpdNFe.Instance().NFe.ExportarDanfe("", _xml, "", 1, _destino);
                
                return true;
            }
            return false;
        }
    }


}
