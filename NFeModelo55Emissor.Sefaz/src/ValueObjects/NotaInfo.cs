/*
 * Carries per-note data: access key, status, message, recipient e-mail and XML.
 */
namespace NFeModelo55Emissor.Sefaz.ValueObjects
{
    public class NotaInfo
    {
        public string Chave { get; set; }
        public string Status { get; set; }
        public string Motivo { get; set; }
        public string Destinatario { get; set; }
        public string Xml { get; set; }
    }
}
