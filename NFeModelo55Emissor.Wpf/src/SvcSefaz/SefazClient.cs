namespace NFeModelo55Emissor.Wpf.SvcSefaz {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SefazClient : System.ServiceModel.ClientBase<ISefaz>, ISefaz {
        
		public SefazClient() {
        }
        
        public SefazClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SefazClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SefazClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SefazClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring CancelaNFe(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string protocolo, string justificativa, int sequencia) {
            return base.Channel.CancelaNFe(config, chave, protocolo, justificativa, sequencia);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring> CancelaNFeAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string protocolo, string justificativa, int sequencia) {
            return base.Channel.CancelaNFeAsync(config, chave, protocolo, justificativa, sequencia);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring CartaCorrecao(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string texto, int sequencia) {
            return base.Channel.CartaCorrecao(config, chave, texto, sequencia);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring> CartaCorrecaoAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string texto, int sequencia) {
            return base.Channel.CartaCorrecaoAsync(config, chave, texto, sequencia);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfLoteDataContractbCotQJJ9 ConsultaRecibo(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml, string recibo) {
            return base.Channel.ConsultaRecibo(config, xml, recibo);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfLoteDataContractbCotQJJ9> ConsultaReciboAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml, string recibo) {
            return base.Channel.ConsultaReciboAsync(config, xml, recibo);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfboolean EnvioEmailCCe(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string email) {
            return base.Channel.EnvioEmailCCe(config, chave, email);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfboolean> EnvioEmailCCeAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string email) {
            return base.Channel.EnvioEmailCCeAsync(config, chave, email);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfboolean EnvioEmailNFe(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string email) {
            return base.Channel.EnvioEmailNFe(config, chave, email);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfboolean> EnvioEmailNFeAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string email) {
            return base.Channel.EnvioEmailNFeAsync(config, chave, email);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfboolean EnvioEmailCancelamento(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string email) {
            return base.Channel.EnvioEmailCancelamento(config, chave, email);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfboolean> EnvioEmailCancelamentoAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string chave, string email) {
            return base.Channel.EnvioEmailCancelamentoAsync(config, chave, email);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfLoteDataContractbCotQJJ9 EnvioNFe(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml) {
            return base.Channel.EnvioNFe(config, xml);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfLoteDataContractbCotQJJ9> EnvioNFeAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml) {
            return base.Channel.EnvioNFeAsync(config, xml);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring GeraPdfCCe(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml) {
            return base.Channel.GeraPdfCCe(config, xml);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring> GeraPdfCCeAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml) {
            return base.Channel.GeraPdfCCeAsync(config, xml);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring GeraPdfNFe(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml) {
            return base.Channel.GeraPdfNFe(config, xml);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring> GeraPdfNFeAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml) {
            return base.Channel.GeraPdfNFeAsync(config, xml);
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring Inutilizacao(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string serie, int inicio, int fim, string justificativa) {
            return base.Channel.Inutilizacao(config, serie, inicio, fim, justificativa);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring> InutilizacaoAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string serie, int inicio, int fim, string justificativa) {
            return base.Channel.InutilizacaoAsync(config, serie, inicio, fim, justificativa);
        }
        
        public string[] ListaCertificado() {
            return base.Channel.ListaCertificado();
        }
        
        public System.Threading.Tasks.Task<string[]> ListaCertificadoAsync() {
            return base.Channel.ListaCertificadoAsync();
        }
        
        public NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring ValidarLote(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml) {
            return base.Channel.ValidarLote(config, xml);
        }
        
        public System.Threading.Tasks.Task<NFeModelo55Emissor.Wpf.SvcSefaz.RetornoDataContractOfstring> ValidarLoteAsync(NFeModelo55Emissor.Wpf.SvcSefaz.ConfiguracaoDataContract config, string xml) {
            return base.Channel.ValidarLoteAsync(config, xml);
        }
    }
}
