/*
 * Implements ITecnospeed by turning each call into a command for one shared ConfigHandler and
 * mapping results back to the contract types. Reads copy a ConfiguracaoEmail into an
 * EmailDataContract; writes pass the seven contract members, in order, to GravarConfiguracaoEmail;
 * the test call returns the handler's string result.
 */
using NFeModelo55Emissor.Shared.ValuesObjects;
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeModelo55Emissor.Tecnospeed.Handlers;
using NFeModelo55Emissor.Wcf.DataContracts;
using System.ServiceModel;

namespace NFeModelo55Emissor.Wcf
{
    public class Tecnospeed : ITecnospeed
    {
        /// <summary>
        /// One handler per service instance, used by all three operations.
        /// </summary>
        ConfigHandler _handler = new ConfigHandler();
        public EmailDataContract GetEmailConfig()
        {
            LerConfiguracaoEmail cmd = new LerConfiguracaoEmail();
            // The value is taken from Result before mapping, so the reply holds the settings as
            // the handler returned them.
            ConfiguracaoEmail config = _handler.Handle(cmd).Result;
            return new EmailDataContract
            {
                Assunto = config.Assunto,
                EmailRemetente = config.EmailRemetente,
                Mensagem = config.Mensagem,
                Porta = config.Porta,
                Senha = config.Senha,
                ServidorSmtp = config.ServidorSmtp,
                Usuario = config.Usuario
            };
        }

        public void SetEmailConfig(EmailDataContract config)
        {
            // Arguments are positional, so their order must match the GravarConfiguracaoEmail
            // constructor.
            GravarConfiguracaoEmail cmd = new GravarConfiguracaoEmail(
                config.Assunto,
                config.EmailRemetente,
                config.Mensagem,
                config.Porta,
                config.Senha,
                config.ServidorSmtp,
                config.Usuario
                );
            // What Handle returns is not read, so the caller of this one-way-looking operation
            // gets nothing back.
            _handler.Handle(cmd);
        }

        public string TestarEmailConfig(string destinatario)
        {
            TestarEmailConfig cmd = new TestarEmailConfig(destinatario);
            // The string from the handler is passed through to the client unchanged.
            return _handler.Handle(cmd).Result;
        }
    }
}
