/*
 * Reports a batch returned by EnvioNFe and ConsultaRecibo: its status, reason, receipt, raw XML
 * and the result for each note in it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NFeModelo55Emissor.Wcf.DataContracts
{
    /// <summary>
    /// EnumMember puts these values on the wire by name, so renaming one changes the contract.
    /// </summary>
    [DataContract]
    public enum StatusLote
    {
        [EnumMember]
        Enviado,
        [EnumMember]
        Processando,
        [EnumMember]
        Processado,
        [EnumMember]
        Rejeitado
    }


    [DataContract]
    public class LoteDataContract
    {
        /// <summary>
        /// The identifier is a DateTime, not a number or string.
        /// </summary>
        [DataMember]
        public DateTime Id { get; set; }
        [DataMember]
        public StatusLote StatusLote { get; set; }
        [DataMember]
        public string Motivo { get; set; }
        [DataMember]
        public string Recibo { get; set; }
        [DataMember]
        public string Xml { get; set; }
        /// <summary>
        /// The initializer gives new instances an empty list, but the data contract serializer does
        /// not run initializers, so a message without Notas deserializes to null.
        /// </summary>
        [DataMember]
        public List<NotaDataContract> Notas { get; set; } = new List<NotaDataContract>();
    }
}
