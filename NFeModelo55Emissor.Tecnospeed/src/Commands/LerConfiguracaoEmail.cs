/*
 * Copies the NFe component's email settings into read-only properties; they stay null or zero
 * until Executar runs, and the command checks nothing.
 */
using NFeModelo55Emissor.Tecnospeed.Config;
using Flunt.Notifications;
using Flunt.Validations;
namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class LerConfiguracaoEmail : NFeModelo55Emissor.Shared.Commands.ICommand
    {
        public string Assunto { get; private set; }
        public string EmailRemetente { get; private set; }
        public string Mensagem { get; private set; }
        public int Porta { get; private set; }
        public string Senha { get; private set; }
        public string ServidorSmtp { get; private set; }
        public string Usuario { get; private set; }

        internal void Executar()
        {
            // Each call reads the current settings again, replacing any earlier values.
            var config = SpdNFe.Instance().NFe;

            Assunto = config.EmailAssunto;
            EmailRemetente = config.EmailRemetente;
            Mensagem = config.EmailMensagem;
            Porta = config.EmailPorta;
            Senha = config.EmailSenha;
            ServidorSmtp = config.EmailServidor;
            Usuario = config.EmailUsuario;
        }
    }
}
