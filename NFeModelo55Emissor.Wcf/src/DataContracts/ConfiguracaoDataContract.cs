/*
 * Carries the settings that every ISefaz operation except ListaCertificado takes as its first
 * argument, serialized member by member through the DataMember properties.
 */
using Flunt.Notifications;
using Flunt.Validations;
using System.Runtime.Serialization;

namespace NFeModelo55Emissor.Wcf.DataContracts
{
    [DataContract]
    public class ConfiguracaoDataContract
    {
        [DataMember]
        public string DiretorioSaida { get; set; }
        [DataMember]
        public string DiretorioTecno { get; set; }
        [DataMember]
        public bool CompactarArquivos { get; set; }
        [DataMember]
        public bool Producao { get; set; }
        [DataMember]
        public string Uf { get; set; }
        [DataMember]
        public string Cnpj { get; set; }
        [DataMember]
        public string NomeCertificado { get; set; }
        [DataMember]
        public string CaminhoCertificado { get; set; }
        [DataMember]
        public string SenhaCertificado { get; set; }
        [DataMember]
        public string Logotipo { get; set; }
        /// <summary>
        /// All CC addresses travel in this one string; nothing here splits or checks them.
        /// </summary>
        [DataMember]
        public string EmailsCC { get; set; }
    }
}
