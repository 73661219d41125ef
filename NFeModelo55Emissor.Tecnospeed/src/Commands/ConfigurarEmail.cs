/*
 * Copies SMTP settings (subject, sender, message, port, password, server, user) into the shared
 * component and saves the component's whole configuration to its ini file. The constructor adds no
 * validations, so Executar applies the settings unless something else has added notifications.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class ConfigurarEmail : Notifiable, ICommand
    {
        public ConfigurarEmail(string assunto, string emailRemetente, string mensagem, int porta, string senha, string servidorSmtp, string usuario)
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
            if (Valid)
            {
                var nfe = SpdNFe.Instance().NFe;
                nfe.EmailAssunto = Assunto;
                nfe.EmailRemetente = EmailRemetente;
                nfe.EmailMensagem = Mensagem;
                nfe.EmailPorta = Porta;
                nfe.EmailSenha = Senha;
                nfe.EmailServidor = ServidorSmtp;
                nfe.EmailUsuario = Usuario;
                // Save writes every component setting, not only the email fields, to
                // Config/nfeConfig.ini; the Instance() call above has already created the
                // component that Save needs.
                SpdNFe.Save();
            }
        }
    }
}
