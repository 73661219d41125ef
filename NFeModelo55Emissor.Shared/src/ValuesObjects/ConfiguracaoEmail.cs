/*
 * Groups the values needed to send a mail through an SMTP server. Each property is set by the
 * constructor and has a private setter, so outside code can only read it.
 */
namespace NFeModelo55Emissor.Shared.ValuesObjects
{
    public class ConfiguracaoEmail
    {
        public ConfiguracaoEmail(string assunto, string emailRemetente, string mensagem, int porta, string senha, string servidorSmtp, string usuario)
        {
            Assunto = assunto;
            EmailRemetente = emailRemetente;
            Mensagem = mensagem;
            // The port is stored exactly as given, with no range check here.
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
    }
}
