using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ValidarLote : Integracao<string>
    {
        private string _xml;
        public Lote Lote { get; private set; }

        public ValidarLote(Configuracao configuracao, string xml, Lote lote)
            : base(configuracao)
        {
            Lote = lote;
            _xml = xml;
        }

        /// <summary>
        /// Validates the batch against the schema without sending it.
        /// </summary>
        internal override string Executar()
        {
            string idLote = Lote.Id.ToString();

            // Keeps only the last 15 digits of the batch id; for example 1234567890123456789
            // becomes 567890123456789.
            if (idLote.Length > 15)
            {
                idLote = idLote.Substring(idLote.Length - 15, 15);
            }
            // Schema validation is switched on only around this call and switched off again, even
            // when it throws, so later sends are not affected.
            SpdNFe.Instance().NFe.ValidarEsquemaAntesEnvio = true;
            try
            {
                return SpdNFe.Instance().NFe.ValidarLoteParaEnvio(idLote, _xml);
            }
            finally
            {
                SpdNFe.Instance().NFe.ValidarEsquemaAntesEnvio = false;
            }
        }
    }
}
