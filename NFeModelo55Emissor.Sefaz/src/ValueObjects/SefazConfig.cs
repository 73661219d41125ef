/*
 * Holds the settings shared by SEFAZ commands: output and Tecnospeed folders, compression, UF,
 * CNPJ, certificate data, logo, CC e-mails and environment. All values are fixed at construction,
 * and the object flags itself invalid when no output folder is given.
 */
using Flunt.Notifications;
using Flunt.Validations;

namespace NFeModelo55Emissor.Sefaz.ValueObjects
{
    public class SefazConfig : Notifiable
    {
        public SefazConfig(string diretorioSaida,
                           string diretorioTecno,
                           bool compactarArquivos,
                           string uf,
                           string cnpj,
                           string nomeCertificado,
                           string caminhoCertificado,
                           string senhaCertificado,
                           string logotipo,
                           string emailsCC,
                           bool producao = false)
        {
            DiretorioSaida = diretorioSaida;
            // A null or empty Tecnospeed folder falls back to the output folder, e.g. ("C:\out",
            // "") gives C:\out for both.
            DiretorioTecno = string.IsNullOrEmpty(diretorioTecno) ? diretorioSaida : diretorioTecno;
            CompactarArquivos = compactarArquivos;
            Producao = producao;
            Uf = uf;
            Cnpj = cnpj;
            NomeCertificado = nomeCertificado;
            CaminhoCertificado = caminhoCertificado;
            SenhaCertificado = senhaCertificado;
            Logotipo = logotipo;
            EmailsCC = emailsCC;

            // Only DiretorioSaida is checked; every other value is stored as given, empty ones
            // included.
            AddNotifications(new Contract().Requires()
                                           .IsNotNullOrEmpty(DiretorioSaida, "Diretorio", "O diretório de saída não foi fornecido!"));
        }

        public string DiretorioSaida { get; private set; }
        public string DiretorioTecno { get; private set; }
        public bool CompactarArquivos { get; private set; }
        public bool Producao { get; private set; }
        public string Uf { get; private set; }
        public string Cnpj { get; private set; }
        public string NomeCertificado { get; private set; }
        public string CaminhoCertificado { get; private set; }
        public string SenhaCertificado { get; private set; }
        public string EmailsCC { get; private set; }
        public string Logotipo { get; private set; }
    }
}
