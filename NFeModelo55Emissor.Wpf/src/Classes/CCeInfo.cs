/*
 * Data holder for one CCe: the constructor sets Pedido, Chave, Justificativa, CondicoesUso and
 * Sequencia, while Status, Motivo, MarcarEnvio, XmlRecebido, EmailEnviado and Email start at their
 * defaults for callers to fill in later.
 */
using NFeModelo55Emissor.WebApiClient.ValueObjects;

namespace NFeModelo55Emissor.Wpf.Classes
{
    public class CCeInfo
    {
        public CCeInfo(Pedido pedido, string chave, string justificativa, string condicoesUso, int sequencia) {
            Pedido = pedido;
            Chave = chave;
            Justificativa = justificativa;
            CondicoesUso = condicoesUso;
            Sequencia = sequencia;
        }

        public Pedido Pedido { get; set; }

        public string Chave { get; set; }

        public string Justificativa { get; set; }

        public string CondicoesUso { get; set; }

        public int Sequencia { get; set; }

        public string Status  { get; set; }

        public string Motivo { get; set; }

        public bool MarcarEnvio { get; set; }

        public string XmlRecebido { get; set; }

        public bool EmailEnviado { get; set; }

        public string Email { get; set; }
    }
}
