/*
 * Sends a cancellation event for an NF-e, given its 44-digit key, authorization protocol,
 * justification and sequence number; it returns the component's response string, or an empty
 * string when the key or justification failed validation.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using System;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class CancelarNFe : Integracao<string>
    {
        private ArquivoNFe _arquivo;
        public CancelarNFe(Configuracao configuracao, string chave, string protocolo, string justificativa, int sequencia) : base(configuracao)
        {
            _arquivo = new ArquivoNFe(chave);
            Protocolo = protocolo;
            Justificativa = justificativa;
            Sequencia = sequencia;
            AddNotifications(_arquivo);
            AddNotifications(new Contract().Requires()
                .HasMinLen(Justificativa, 15, "Justificativa", "A justificativa deve conter 15 ou mais caracteres"));
        }

        public string Chave { get { return _arquivo.Chave; } }
        public string Protocolo { get; private set; }
        public string Justificativa { get; private set; }
        public int Sequencia { get; private set; }

        internal override string Executar()
        {
            if (Valid)
            {
                // The event time goes out as local time with no offset, "yyyy-MM-ddTHH:mm:ss", and
                // the offset follows as its own argument from the "zzz" format, such as "-03:00".
                return SpdNFe.Instance().NFe.CancelarNFeEvento(Chave, Protocolo, Justificativa,DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),Sequencia,DateTime.Now.ToString("zzz"));
            }
            return "";
        }
    }
}
