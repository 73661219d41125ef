/*
 * Shape of the SMTP e-mail settings exchanged through ITecnospeed; Tecnospeed copies all seven
 * members to and from the handler's configuration objects.
 */
using Flunt.Notifications;
using Flunt.Validations;
using System.Runtime.Serialization;

namespace NFeModelo55Emissor.Wcf.DataContracts
{
    [DataContract]
    public class EmailDataContract
    {
        [DataMember]
        public string Assunto { get; set; }
        [DataMember]
        public string EmailRemetente { get; set; }
        [DataMember]
        public string Mensagem { get; set; }
        /// <summary>
        /// A client that leaves this member out gets the int default of 0, not a usable port.
        /// </summary>
        [DataMember]
        public int Porta { get; set; }
        [DataMember]
        public string Senha { get; set; }
        [DataMember]
        public string ServidorSmtp { get; set; }
        [DataMember]
        public string Usuario { get; set; }
    }
}
