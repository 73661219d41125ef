/*
 * Emails a correction letter for an NF-e key to one recipient through the NFe component and
 * reports success as a bool. Only the recipient is validated; the key goes through unchecked.
 */
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using Flunt.Notifications;
using Flunt.Validations;
using NFeX;
using System;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class EnviarEmailCCe : Integracao<bool>
    {
        private string _chave;
        private string _destinatario;

        public EnviarEmailCCe(Configuracao configuracao, string chave, string destinatario)
            : base(configuracao)
        {
            _chave = chave;
            _destinatario = destinatario;

            AddNotifications(new Contract()
                .Requires()
                .IsNotNullOrEmpty(_destinatario, "Destinatario", "Destinatario não informado"));
        }

        internal override bool Executar()
        {
            if (Valid)
            {
                try
                {
                    var config = SpdNFe.Instance().NFe;

                    // These settings are left on the component after the call, so later sends
                    // through it see them too.
                    config.AnexarDanfePDF = true;
                    config.EmailDestinatario = _destinatario;
                    // The send takes only the key, so the recipient must be set on the component
                    // first.
                    config.EnviarCCeDestinatario(_chave);

                    return true;
                }
                catch (Exception)
                {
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
