/*
 * Validates the emitter, certificate, output directory and logo, then pushes them into the shared
 * component. fill applies the settings only when the object is valid and the certificate differs
 * from the one the component holds: it resets the component, reloads it from its ini file and
 * overwrites UF, CNPJ, environment, directories, email copy, logo and certificate, creating the
 * Log and XmlDestinatario folders. In every case the resulting component settings are logged with
 * the password masked, and exceptions become an "Exceção" notification.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeX;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace NFeModelo55Emissor.Tecnospeed.ValueObjects
{
    public class Configuracao : Notifiable
    {
        /// <summary>
        /// Extensions are matched case-sensitively at the end, so "logo.png" passes, "logo.PNG"
        /// fails, and a null or empty logo is accepted.
        /// </summary>
        private Func<string, bool> checkLogo = logo => 
            string.IsNullOrEmpty(logo) || logo.EndsWith(".png") || logo.EndsWith(".jpg") || logo.EndsWith(".bmp");
        private Action<string> checkDir = caminho => { if (!Directory.Exists(caminho)) Directory.CreateDirectory(caminho); };
        public string DiretorioTecno { get; private set; }
        public Emitente Emitente { get; private set; }
        public Certificado Certificado { get; private set; }
        /// <summary>
        /// These numbers are cast directly to NFeX.Ambiente in fill, so they must match that enum's
        /// values.
        /// </summary>
        public enum eAmbiente { Producao = 1, Homologacao = 2 }
        public eAmbiente Ambiente { get; private set; }
        public string Logotipo { get; private set; }
        public string EmailsCC { get; private set; }
        public Configuracao(Certificado certificado, Emitente emitente, eAmbiente ambiente, string diretorioSaida, string emailsCC, string logotipo)
        {
            Certificado = certificado;
            Emitente = emitente;
            Ambiente = ambiente;
            DiretorioTecno = diretorioSaida;
            EmailsCC = emailsCC; 
            Logotipo = logotipo;
            AddNotifications(Emitente, Certificado);
            AddNotifications(new Contract().Requires()
                    .IsNotNull(Certificado, "Certificado", "Configuração do certificado não fornecida")
                    .IsNotNull(Emitente, "Emitente", "Configurações do emitente não fornecida")
                    .IsNotNull(DiretorioTecno, "DiretorioTecno", "Configuração do diretório de saída não fornecida")
                    .IsTrue(checkLogo(Logotipo), "Logotipo", "Tipo de imagem inválida!")
                );
            // fill runs from the constructor, so building a Configuracao changes the shared
            // component as a side effect.
            fill();
        }

        private void fill() 
        {
            try
            {
                // When the certificate is unchanged, no field is applied: the component keeps its
                // current UF, CNPJ, environment, directories, email copy and logo even if this
                // object holds other values.
                if (this.Valid && mudouCertificado(Certificado))  
                {
                    // Reset before Instance makes the component reload nfeConfig.ini, so settings
                    // not saved earlier are discarded before these values are written.
                    SpdNFe.Reset();
                    var nfe = SpdNFe.Instance().NFe;
                    nfe.UF = Emitente.UF;
                    nfe.CNPJ = Emitente.CNPJ;
                    nfe.Ambiente = (NFeX.Ambiente)Ambiente;
                    nfe.DiretorioLog = Path.Combine(DiretorioTecno, "Log");
                    nfe.DiretorioXmlDestinatario = Path.Combine(DiretorioTecno, "XmlDestinatario");
                    nfe.EmailCC = EmailsCC;
                    // An empty logo leaves the component's current logo in place instead of
                    // clearing it.
                    if (!string.IsNullOrEmpty(Logotipo)) nfe.LogotipoEmitente = Logotipo; 
                    checkDir(nfe.DiretorioLog);
                    checkDir(nfe.DiretorioXmlDestinatario);
                    if (Certificado.Tipo == Certificado.eTipo.Repositorio)
                    {
                        nfe.NomeCertificado = ((CertificadoPorNome)Certificado).Nome;
                    }
                    else
                    {
                        var arq = (CertificadoPorArquivo)Certificado;
                        nfe.CaminhoCertificado = arq.Arquivo;
                        nfe.SenhaCertificado = arq.Senha;
                    }
                }
                logConfig();
            }
            catch (Exception e)
            {
                Log(e.Message);
                Log(e.StackTrace);
                // A component left partly configured makes this configuration invalid.
                AddNotification("Exceção", e.Message);
            }
        }

        /// <summary>
        /// Compares with the component's current certificate, by name for store certificates and by
        /// path and password for file certificates; a null certificate counts as changed. Calling
        /// Instance() here can create the component that fill then resets.
        /// </summary>
        private static bool mudouCertificado(Certificado certificado)
        {
            if (certificado == null) return true;
            var nfe = SpdNFe.Instance().NFe;
            if(certificado.Tipo == Certificado.eTipo.Repositorio)
            {
                return nfe.NomeCertificado != ((CertificadoPorNome)certificado).Nome;
            }
            var arq = (CertificadoPorArquivo)certificado;
            return nfe.CaminhoCertificado != arq.Arquivo || nfe.SenhaCertificado != arq.Senha;
        }

        private static void logConfig()
        {
            var nfe = SpdNFe.Instance().NFe;
            var sb = new StringBuilder();
            sb.AppendLine("");
            sb.AppendLine("--- Configuração Tecnospeed ---");
            sb.AppendLine($"UF = {nfe.UF}");
            sb.AppendLine($"CNPJ = {nfe.CNPJ}");
            sb.AppendLine($"Ambiente = {nfe.Ambiente}");
            sb.AppendLine($"DiretorioLog = {nfe.DiretorioLog}");
            sb.AppendLine($"DiretorioXmlDestinatario = {nfe.DiretorioXmlDestinatario}");
            sb.AppendLine($"EmailCC = {nfe.EmailCC}");
            sb.AppendLine($"Logo = {nfe.LogotipoEmitente}");
            sb.AppendLine($"NomeCertificado = {nfe.NomeCertificado}");
            sb.AppendLine($"CaminhoCertificado = {nfe.CaminhoCertificado}");
            // The password line is written masked and only when a password is set, so the log
            // never carries the password itself.
            if (!string.IsNullOrEmpty(nfe.SenhaCertificado)) sb.AppendLine("SenhaCertificado = ********");

            sb.AppendLine("-------------------------------");
            Log(sb.ToString());
        }

        /// <summary>
        /// Same day-folder log file as NFeHandler, LogErro/&lt;yyyy-MM-dd&gt;/wcf.log beside the
        /// entry assembly.
        /// </summary>
        private static void Log(string msg)
        {
            var dir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LogErro", DateTime.Today.ToString("yyyy-MM-dd"));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.AppendAllText(Path.Combine(dir, "wcf.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - {msg}{Environment.NewLine}");
        }
    }
}
