// Stand-in for the NFeX tax-service component (spdNFeX, commercial, Windows only): e-mail to the
// note's recipient, sent through SMTP with the Email* settings, copied to EmailCC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace NFeX
{
    public partial class spdNFeX
    {
        private static IEnumerable<string> enderecos(string lista) =>
            (lista ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).Where(e => e != "");

        private void enviarEmail(string para, string assunto, IEnumerable<string> anexos)
        {
            if (string.IsNullOrEmpty(EmailServidor))
                throw new InvalidOperationException("Servidor SMTP não configurado");
            using (var mensagem = new MailMessage { From = new MailAddress(EmailRemetente), Subject = assunto, Body = EmailMensagem ?? "" })
            {
                foreach (var e in enderecos(para))
                    mensagem.To.Add(e);
                if (mensagem.To.Count == 0)
                    throw new InvalidOperationException("Destinatário do e-mail não informado");
                foreach (var e in enderecos(EmailCC))
                    mensagem.CC.Add(e);
                foreach (var anexo in anexos)
                {
                    if (!File.Exists(anexo))
                        throw new FileNotFoundException($"Anexo '{anexo}' não encontrado", anexo);
                    mensagem.Attachments.Add(new Attachment(anexo));
                }
                using (var smtp = new SmtpClient(EmailServidor, EmailPorta))
                {
                    // The submission ports ask for TLS; any other port is spoken in the clear.
                    smtp.EnableSsl = EmailPorta == 587 || EmailPorta == 465;
                    if (TimeOut > 0) smtp.Timeout = TimeOut;
                    if (!string.IsNullOrEmpty(EmailUsuario)) smtp.Credentials = new NetworkCredential(EmailUsuario, EmailSenha);
                    smtp.Send(mensagem);
                }
            }
        }

        /// <summary>
        /// Sends the files named, adding a PDF made by imprimir when AnexarDanfePDF is set; the PDF
        /// is removed afterwards.
        /// </summary>
        private void enviarComPdf(string para, string chave, string xml, string pdf, Action<string, string> imprimir)
        {
            if (!File.Exists(xml))
                throw new FileNotFoundException($"Documento da NF-e {chave} não encontrado", xml);
            var temporario = "";
            if (string.IsNullOrEmpty(pdf) && AnexarDanfePDF)
            {
                pdf = temporario = Path.Combine(Path.GetTempPath(), $"{chave}-{Guid.NewGuid():N}.pdf");
                imprimir(File.ReadAllText(xml), pdf);
            }
            try
            {
                enviarEmail(para, EmailAssunto, new[] { xml, pdf }.Where(a => !string.IsNullOrEmpty(a)));
            }
            finally
            {
                if (temporario != "") File.Delete(temporario);
            }
        }

        public void EnviarNotaDestinatario(string chave, string arquivoPdf, string arquivoNFe) =>
            enviarComPdf(EmailDestinatario, chave, string.IsNullOrEmpty(arquivoNFe) ? arquivoXml($"{chave}-nfe.xml") : arquivoNFe, arquivoPdf,
                (xml, pdf) => ExportarDanfe("", xml, "", 1, pdf));

        public void EnviarCCeDestinatario(string chave) =>
            enviarComPdf(EmailDestinatario, chave, arquivoXml($"{chave}-cce.xml"), "", ExportarCCe);

        public void EnviarNotaCanceladaDestinatario(string chave, string logPedido, string logRetorno, string destinatario) =>
            enviarEmail(destinatario, EmailAssunto, new[] { logPedido, logRetorno });

        public void EnviarNotaDestinatarioAnexos(string pdf, string xml, string anexo) =>
            enviarEmail(EmailDestinatario, EmailAssunto, new[] { pdf, xml, anexo });

        public string TestarEmailConfig()
        {
            try
            {
                enviarEmail(EmailDestinatario, $"Teste de configuração de e-mail - {EmailServidor}:{EmailPorta}", new string[0]);
                return "";
            }
            catch (Exception e)
            {
                return e.InnerException == null ? e.Message : $"{e.Message} {e.InnerException.Message}";
            }
        }
    }
}
