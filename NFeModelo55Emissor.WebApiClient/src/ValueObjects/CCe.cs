/*
 * Correction letter as returned by the CCe listing, carrying its key and sequence.
 */
namespace NFeModelo55Emissor.WebApiClient.ValueObjects
{
    public class CCe
    {
        public string Chave { get; set; }
        public string Justificativa { get; set; }
        public string CondUso { get; set; }
        public int Sequencia { get; set; }
    }
}
