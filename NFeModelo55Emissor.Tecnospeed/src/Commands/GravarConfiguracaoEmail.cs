/*
 * Writes SMTP settings into the shared component and persists them with SpdNFe.Save. Unlike
 * ConfigurarEmail, it is not Notifiable and runs with no validity check; ConfigHandler reports
 * true once Executar returns, and any exception from the component or the file write reaches the
 * caller.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class GravarConfiguracaoEmail : ICommand
    {
        public GravarConfiguracaoEmail(string assunto, string emailRemetente, string mensagem, int porta, string senha, string servidorSmtp, string usuario)
        {
            Assunto = assunto;
            EmailRemetente = emailRemetente;
            Mensagem = mensagem;
            Porta = porta;
            Senha = senha;
            ServidorSmtp = servidorSmtp;
            Usuario = usuario;
        }

        public string Assunto { get; private set; }
        public string EmailRemetente { get; private set; }
        public string Mensagem { get; private set; }
        public int Porta { get; private set; }
        public string Senha { get; private set; }
        public string ServidorSmtp { get; private set; }
        public string Usuario { get; private set; }

        internal void Executar()
        {
            var nfe = SpdNFe.Instance().NFe;
            nfe.EmailAssunto = Assunto;
            nfe.EmailRemetente = EmailRemetente;
            nfe.EmailMensagem = Mensagem;
            nfe.EmailPorta = Porta;
            nfe.EmailSenha = Senha;
            nfe.EmailServidor = ServidorSmtp;
            nfe.EmailUsuario = Usuario;
            // Save persists the complete component configuration to Config/nfeConfig.ini, so other
            // in-memory settings are written as well.
            SpdNFe.Save();
        }
    }
}
