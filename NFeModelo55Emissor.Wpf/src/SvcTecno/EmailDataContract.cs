namespace NFeModelo55Emissor.Wpf.SvcTecno {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmailDataContract", Namespace="http://schemas.datacontract.org/2004/07/NFeModelo55Emissor.Wcf.DataContracts")]
    [System.SerializableAttribute()]
    public partial class EmailDataContract : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Assunto { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmailRemetente { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensagem { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Porta { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Senha { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ServidorSmtp { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Usuario { get; set; }
    }
}
