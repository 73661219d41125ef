/*
 * Loads a stored NF-e XML by access key. ArquivoNFe reduces the key to digits, builds the file
 * path "{Chave}-nfe.xml" in the component's DiretorioXmlDestinatario and checks the length;
 * CarregarNFe adds a file-existence check and, when valid, reads the whole file into Xml.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeX;
using System.IO;
using System.Text.RegularExpressions;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class CarregarNFe : Integracao<ArquivoNFe>
    {
        private ArquivoNFe _arquivo;
        public CarregarNFe(Configuracao configuracao, string chave) : base(configuracao)
        {
            _arquivo = new ArquivoNFe(chave);
            _arquivo.Validate();
            AddNotifications(_arquivo);
        }

        internal override ArquivoNFe Executar()
        {
            if (Valid)
            {
                _arquivo.Load();
                return _arquivo;
            }
            return null;
        }
    }

    public class ArquivoNFe : Notifiable
    {
        private static Regex _rxnan = new Regex(@"\D");

        public ArquivoNFe(string chave)
        {
            // Every non-digit is removed, so a key typed with spaces or dots still passes if 44
            // digits remain; a null key makes Regex.Replace throw.
            Chave = _rxnan.Replace(chave, "");
            // Building the path calls SpdNFe.Instance(), which creates and configures the shared
            // component on first use.
            Arquivo = Path.Combine(SpdNFe.Instance().NFe.DiretorioXmlDestinatario, $"{Chave}-nfe.xml");
            AddNotifications(new Contract().Requires()
                .HasLen(Chave, 44, "Chave", "Chave inválida"));
        }

        internal void Validate()
        {
            AddNotifications(new Contract().Requires()
                    .IsTrue(File.Exists(Arquivo), "Chave", $"Nota fiscal '{Chave}' não encontrada"));
        }
        internal void Load()
        {
            using (var sr = File.OpenText(Arquivo))
            {
                Xml = sr.ReadToEnd();
            }
        }
        public string Chave { get; private set; }
        public string Arquivo { get; private set; }
        public string Xml { get; private set; }
    }
}
