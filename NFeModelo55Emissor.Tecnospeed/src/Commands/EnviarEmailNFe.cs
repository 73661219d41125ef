/*
 * Emails an NFe, identified by its key, to a recipient through the shared SpdNFe component with
 * the DANFE PDF attached. The constructor validates the key through ArquivoNFe and requires a
 * non-empty recipient, gathering failures as notifications; Executar sends only when none were
 * raised and reports the outcome as a bool.
 */
using NFeX;
using System;
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class EnviarEmailNFe : Integracao<bool>
    {
        private ArquivoNFe _arquivoNFe;
        private string _destinatario;

        public EnviarEmailNFe(Configuracao configuracao, string chave, string destinatario)
            : base(configuracao)
        {
            _arquivoNFe = new ArquivoNFe(chave);
            // Validation runs before its notifications are copied into this command.
            _arquivoNFe.Validate();
            _destinatario = destinatario;

            AddNotifications(_arquivoNFe);
            AddNotifications(new Contract()
                .Requires()
                .IsNotNullOrEmpty(_destinatario, "Destinatario", "Destinatario não informado"));
        }

        /// <summary>
        /// Returns false without sending when any notification exists; an exception from the
        /// component is recorded as an "Exceção" notification with its message and also yields
        /// false, so callers read the notifications to learn why.
        /// </summary>
        internal override bool Executar()
        {
            if (Valid)
            {
                try
                {
                    var config = SpdNFe.Instance().NFe;

                    // The attachment flag and recipient persist on the shared instance after this
                    // call.
                    config.AnexarDanfePDF = true;
                    config.EmailDestinatario = _destinatario;
                    // Empty strings are passed for the two file arguments.
                    config.EnviarNotaDestinatario(_arquivoNFe.Chave, "", "");

                    // True only means the send call returned without throwing.
                    return true;
                }
                catch (Exception ex)
                {
                    AddNotification("Exceção", ex.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
