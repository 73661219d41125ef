namespace NFeModelo55Emissor.Wpf.SvcSefaz {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConfiguracaoDataContract", Namespace="http://schemas.datacontract.org/2004/07/NFeModelo55Emissor.Wcf.DataContracts")]
    [System.SerializableAttribute()]
    public partial class ConfiguracaoDataContract : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CaminhoCertificado { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Cnpj { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CompactarArquivos { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DiretorioSaida { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DiretorioTecno { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmailsCC { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Logotipo { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NomeCertificado { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Producao { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SenhaCertificado { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Uf { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RetornoDataContractOfstring", Namespace="http://schemas.datacontract.org/2004/07/NFeModelo55Emissor.Wcf.DataContracts")]
    [System.SerializableAttribute()]
    public partial class RetornoDataContractOfstring : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Dados { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<string, string> Notificacoes { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Sucesso { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RetornoDataContractOfboolean", Namespace="http://schemas.datacontract.org/2004/07/NFeModelo55Emissor.Wcf.DataContracts")]
    [System.SerializableAttribute()]
    public partial class RetornoDataContractOfboolean : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Dados { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Sucesso { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RetornoDataContractOfLoteDataContractbCotQJJ9", Namespace="http://schemas.datacontract.org/2004/07/NFeModelo55Emissor.Wcf.DataContracts")]
    [System.SerializableAttribute()]
    public partial class RetornoDataContractOfLoteDataContractbCotQJJ9 : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NFeModelo55Emissor.Wpf.SvcSefaz.LoteDataContract Dados { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<string, string> Notificacoes { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Sucesso { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LoteDataContract", Namespace="http://schemas.datacontract.org/2004/07/NFeModelo55Emissor.Wcf.DataContracts")]
    [System.SerializableAttribute()]
    public partial class LoteDataContract : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Motivo { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NFeModelo55Emissor.Wpf.SvcSefaz.NotaDataContract[] Notas { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NFeModelo55Emissor.Wpf.SvcSefaz.StatusLote StatusLote { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Xml { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="NotaDataContract", Namespace="http://schemas.datacontract.org/2004/07/NFeModelo55Emissor.Wcf.DataContracts")]
    [System.SerializableAttribute()]
    public partial class NotaDataContract : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Chave { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Motivo { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Status { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Xml { get; set; }
    }
}
