/*
 * Generic reply envelope: Sucesso flags the outcome, Dados carries the payload and Notificacoes
 * holds messages keyed by name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NFeModelo55Emissor.Wcf.DataContracts
{
    [DataContract]
    public class RetornoDataContract<T>
    {
        [DataMember]
        public bool Sucesso { get; set; }
        [DataMember]
        public T Dados { get; set; }
        /// <summary>
        /// Dictionary keys are unique, so each key holds one message; deserialized replies without
        /// this member get null.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Notificacoes { get; set; } = new Dictionary<string, string>();
    }
}
