/*
 * Asks the component's DFe distribution service for one access key, passing the key's first two
 * digits as cuf and the configured emitter CNPJ; it returns the raw response string, or an empty
 * string when validation failed.
 */
using NFeModelo55Emissor.Shared.Extensions;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class BaixarNFe : Integracao<string>
    {
        private ArquivoNFe _arquivo;
        public BaixarNFe(Configuracao configuracao, string chave) : base(configuracao)
        {
            // The key is only checked for format; a bad key stops Executar.
            _arquivo = new ArquivoNFe(chave);
            AddNotifications(_arquivo);
        }

        internal override string Executar()
        {
            if (Valid)
            {
                // Valid implies the key has 44 digits, so the two-character prefix always exists.
                var cuf = _arquivo.Chave.Substring(0, 2);
                return SpdNFe.Instance().NFe.ConsultarDistribuicaoDFeChave(cuf, Configuracao.Emitente.CNPJ, _arquivo.Chave);
            }
            return "";
        }
    }
}
