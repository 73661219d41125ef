namespace NFeModelo55Emissor.Wpf.SvcTecno {
using System.Threading.Tasks;
using System.ServiceModel;
    
    
    /// <summary>
    /// Esta classe pode ser explicitamente instanciada ou herdada para criar um cliente local.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TecnospeedClient : System.ServiceModel.ClientBase<ITecnospeed>, ITecnospeed {
        
        public TecnospeedClient() {
        }
        
        public TecnospeedClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TecnospeedClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TecnospeedClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TecnospeedClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public EmailDataContract GetEmailConfig() {
            return base.Channel.GetEmailConfig();
        }
        
        public System.Threading.Tasks.Task<EmailDataContract> GetEmailConfigAsync() {
            return base.Channel.GetEmailConfigAsync();
        }
        
        public void SetEmailConfig(EmailDataContract config) {
            base.Channel.SetEmailConfig(config);
        }
        
        public System.Threading.Tasks.Task SetEmailConfigAsync(EmailDataContract config) {
            return base.Channel.SetEmailConfigAsync(config);
        }
        
        public string TestarEmailConfig(string destinatario) {
            return base.Channel.TestarEmailConfig(destinatario);
        }
        
        public System.Threading.Tasks.Task<string> TestarEmailConfigAsync(string destinatario) {
            return base.Channel.TestarEmailConfigAsync(destinatario);
        }
    }
}
