/*
 * Emails an NF-e to one recipient with three files attached: the DANFE PDF, the XML and an extra
 * attachment. The constructor requires each path to be given and to exist on disk, and Executar
 * only sets the recipient and sends when every rule passed.
 */
using System.IO;
using System.Security.Policy;
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class EnviarEmailNFeAnexo : Integracao<bool>
    {
        public string PDF { get; private set; }
        public string Xml { get; private set; }
        public string Anexo { get; private set; }
        public string Destinatario { get; private set; }

        public EnviarEmailNFeAnexo(Configuracao configuracao, string arquivopdf, string arquivoxml, string arquivoanexo, string destinatario)
            : base(configuracao)
        {
            PDF = arquivopdf;
            Xml = arquivoxml;
            Anexo = arquivoanexo;
            Destinatario = destinatario;

            AddNotifications(new Contract()
                .Requires()
                .IsNotNullOrEmpty(PDF, nameof(PDF), "Não foi informado o nome do arquivo PDF")
                .IsTrue(File.Exists(PDF), nameof(PDF), "Arquivo PDF da DANFE não encontrado")
                .IsNotNullOrEmpty(Xml, nameof(Xml), "Não foi informado o nome do arquivo da NF-e")
                .IsTrue(File.Exists(Xml), nameof(Xml), "Arquivo Xml da NF-e não encontrado")
                .IsNotNullOrEmpty(Anexo, nameof(Anexo), "Não foi informado o nome do arquivo anexo")
                .IsTrue(File.Exists(Anexo), nameof(Anexo), "Arquivo anexo não encontrado")
                .IsNotNullOrEmpty(Destinatario, nameof(Destinatario), "Destinatario não informado"));
        }

        internal override bool Executar()
        {
            if (Valid)
            {

                var config = SpdNFe.Instance().NFe;

                config.EmailDestinatario = Destinatario;
                // The files are checked only at construction; one removed later is not caught
                // here, and exceptions from this call reach the caller.
                config.EnviarNotaDestinatarioAnexos(PDF, Xml, Anexo);
                return true;
            }
            return false;
        }
    }
}
