/*
 * Pairs one string key with its string value.
 */
namespace NFeModelo55Emissor.ClientData.Entities
{
    public class ChaveValor
    {
        public string Chave { get; set; }
        public string Valor { get; set; }
    }
}
