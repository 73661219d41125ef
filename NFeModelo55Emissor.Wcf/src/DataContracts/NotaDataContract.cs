/*
 * One note's result inside LoteDataContract.Notas: key, status and reason, recipient, and that
 * note's XML.
 */
using System.Runtime.Serialization;

namespace NFeModelo55Emissor.Wcf.DataContracts
{
    [DataContract]
    public class NotaDataContract
    {
        [DataMember]
        public string Chave { get; set; }
        /// <summary>
        /// Free text, unlike the typed StatusLote of the batch.
        /// </summary>
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public string Motivo { get; set; }
        [DataMember]
        public string Destinatario { get; set; }
        [DataMember]
        public string Xml { get; set; }
    }
}
