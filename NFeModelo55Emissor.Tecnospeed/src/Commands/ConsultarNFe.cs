/*
 * Queries an NF-e by access key; the key is wrapped in ArquivoNFe, whose notifications join the
 * command's, and an invalid command returns an empty string.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ConsultarNFe : Integracao<string>
    {
        private ArquivoNFe _arquivo;

        public ConsultarNFe(Configuracao configuracao, string chave)
            : base(configuracao)
        {
            _arquivo = new ArquivoNFe(chave);

            AddNotifications(_arquivo);
        }

        internal override string Executar()
        {
            if (Valid)
            {
                // The key is passed as ArquivoNFe exposes it, not as the raw constructor argument.
                return SpdNFe.Instance().NFe.ConsultarNF(_arquivo.Chave);
            }
            return "";
        }
    }
}
