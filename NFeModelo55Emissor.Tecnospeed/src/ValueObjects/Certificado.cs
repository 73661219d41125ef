/*
 * Describes how the component finds the signing certificate: by name in the certificate store, or
 * by a file path plus password. Tipo marks which subclass an instance is, and Configuracao casts
 * on that value to read the name or the path and password.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Shared.Commands;
using System.IO;

namespace NFeModelo55Emissor.Tecnospeed.ValueObjects
{
    public abstract class Certificado : Notifiable
    {
        public enum eTipo { Repositorio, Arquivo }
        public eTipo Tipo { get; protected set; }
        protected Certificado() { }
    }

    public class CertificadoPorNome : Certificado, ICommand
    {
        public CertificadoPorNome(string nome)
        {
            Tipo = eTipo.Repositorio;
            Nome = nome;
            AddNotifications(
                new Contract().Requires()
                .IsNotNullOrEmpty(Nome, "Nome", "Nome do certificado inválido!")
            );
        }
        public string Nome { get; private set; }
    }
    public class CertificadoPorArquivo : Certificado, ICommand
    {
        public CertificadoPorArquivo(string arquivo, string senha)
        {
            // FileInfo resolves a relative path against the working directory, so Arquivo holds a
            // full path; a null path throws before any notification is added.
            var af = new FileInfo(arquivo);
            Tipo = eTipo.Arquivo;
            Arquivo = af.FullName;
            // Senha is trimmed before the length check, and a null password throws here.
            Senha = senha.Trim();
            AddNotifications(new Contract().Requires()
                .IsNotNullOrEmpty(Arquivo, "Arquivo", "Arquivo de certificado inválido!")
                .IsTrue(af.Exists, "Arquivo", $"Arquivo '{Arquivo}' não encontrado")
                .IsNotNullOrEmpty(Senha, "Senha", "Senha do certificado inválida!")
                .IsBetween(Senha.Length, 3, 9, "Senha", "Tamanho da senha do certificado inválida")
                );
        }
        public string Arquivo { get; private set; }
        public string Senha { get; private set; }
    }
}
