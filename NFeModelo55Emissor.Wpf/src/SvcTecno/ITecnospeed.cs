namespace NFeModelo55Emissor.Wpf.SvcTecno {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SvcTecno.ITecnospeed")]
    public interface ITecnospeed {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecnospeed/GetEmailConfig", ReplyAction="http://tempuri.org/ITecnospeed/GetEmailConfigResponse")]
        EmailDataContract GetEmailConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecnospeed/GetEmailConfig", ReplyAction="http://tempuri.org/ITecnospeed/GetEmailConfigResponse")]
        System.Threading.Tasks.Task<EmailDataContract> GetEmailConfigAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecnospeed/SetEmailConfig", ReplyAction="http://tempuri.org/ITecnospeed/SetEmailConfigResponse")]
        void SetEmailConfig(EmailDataContract config);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecnospeed/SetEmailConfig", ReplyAction="http://tempuri.org/ITecnospeed/SetEmailConfigResponse")]
        System.Threading.Tasks.Task SetEmailConfigAsync(EmailDataContract config);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecnospeed/TestarEmailConfig", ReplyAction="http://tempuri.org/ITecnospeed/TestarEmailConfigResponse")]
        string TestarEmailConfig(string destinatario);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecnospeed/TestarEmailConfig", ReplyAction="http://tempuri.org/ITecnospeed/TestarEmailConfigResponse")]
        System.Threading.Tasks.Task<string> TestarEmailConfigAsync(string destinatario);
    }
}
