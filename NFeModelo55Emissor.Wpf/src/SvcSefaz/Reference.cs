namespace NFeModelo55Emissor.Wpf.SvcSefaz {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="StatusLote", Namespace="http://schemas.datacontract.org/2004/07/NFeModelo55Emissor.Wcf.DataContracts")]
    public enum StatusLote : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Enviado = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Processado = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Rejeitado = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Processando = 3,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SvcSefaz.ISefaz")]
    public interface ISefaz {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/CancelaNFe", ReplyAction="http://tempuri.org/ISefaz/CancelaNFeResponse")]
        RetornoDataContractOfstring CancelaNFe(ConfiguracaoDataContract config, string chave, string protocolo, string justificativa, int sequencia);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/CancelaNFe", ReplyAction="http://tempuri.org/ISefaz/CancelaNFeResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfstring> CancelaNFeAsync(ConfiguracaoDataContract config, string chave, string protocolo, string justificativa, int sequencia);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/CartaCorrecao", ReplyAction="http://tempuri.org/ISefaz/CartaCorrecaoResponse")]
        RetornoDataContractOfstring CartaCorrecao(ConfiguracaoDataContract config, string chave, string texto, int sequencia);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/CartaCorrecao", ReplyAction="http://tempuri.org/ISefaz/CartaCorrecaoResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfstring> CartaCorrecaoAsync(ConfiguracaoDataContract config, string chave, string texto, int sequencia);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/ConsultaRecibo", ReplyAction="http://tempuri.org/ISefaz/ConsultaReciboResponse")]
        RetornoDataContractOfLoteDataContractbCotQJJ9 ConsultaRecibo(ConfiguracaoDataContract config, string xml, string recibo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/ConsultaRecibo", ReplyAction="http://tempuri.org/ISefaz/ConsultaReciboResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfLoteDataContractbCotQJJ9> ConsultaReciboAsync(ConfiguracaoDataContract config, string xml, string recibo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/EnvioEmailCCe", ReplyAction="http://tempuri.org/ISefaz/EnvioEmailCCeResponse")]
        RetornoDataContractOfboolean EnvioEmailCCe(ConfiguracaoDataContract config, string chave, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/EnvioEmailCCe", ReplyAction="http://tempuri.org/ISefaz/EnvioEmailCCeResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfboolean> EnvioEmailCCeAsync(ConfiguracaoDataContract config, string chave, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/EnvioEmailNFe", ReplyAction="http://tempuri.org/ISefaz/EnvioEmailNFeResponse")]
        RetornoDataContractOfboolean EnvioEmailNFe(ConfiguracaoDataContract config, string chave, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/EnvioEmailNFe", ReplyAction="http://tempuri.org/ISefaz/EnvioEmailNFeResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfboolean> EnvioEmailNFeAsync(ConfiguracaoDataContract config, string chave, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/EnvioEmailCancelamento", ReplyAction="http://tempuri.org/ISefaz/EnvioEmailCancelamentoResponse")]
        RetornoDataContractOfboolean EnvioEmailCancelamento(ConfiguracaoDataContract config, string chave, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/EnvioEmailCancelamento", ReplyAction="http://tempuri.org/ISefaz/EnvioEmailCancelamentoResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfboolean> EnvioEmailCancelamentoAsync(ConfiguracaoDataContract config, string chave, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/EnvioNFe", ReplyAction="http://tempuri.org/ISefaz/EnvioNFeResponse")]
        RetornoDataContractOfLoteDataContractbCotQJJ9 EnvioNFe(ConfiguracaoDataContract config, string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/EnvioNFe", ReplyAction="http://tempuri.org/ISefaz/EnvioNFeResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfLoteDataContractbCotQJJ9> EnvioNFeAsync(ConfiguracaoDataContract config, string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/GeraPdfCCe", ReplyAction="http://tempuri.org/ISefaz/GeraPdfCCeResponse")]
        RetornoDataContractOfstring GeraPdfCCe(ConfiguracaoDataContract config, string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/GeraPdfCCe", ReplyAction="http://tempuri.org/ISefaz/GeraPdfCCeResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfstring> GeraPdfCCeAsync(ConfiguracaoDataContract config, string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/GeraPdfNFe", ReplyAction="http://tempuri.org/ISefaz/GeraPdfNFeResponse")]
        RetornoDataContractOfstring GeraPdfNFe(ConfiguracaoDataContract config, string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/GeraPdfNFe", ReplyAction="http://tempuri.org/ISefaz/GeraPdfNFeResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfstring> GeraPdfNFeAsync(ConfiguracaoDataContract config, string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/Inutilizacao", ReplyAction="http://tempuri.org/ISefaz/InutilizacaoResponse")]
        RetornoDataContractOfstring Inutilizacao(ConfiguracaoDataContract config, string serie, int inicio, int fim, string justificativa);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/Inutilizacao", ReplyAction="http://tempuri.org/ISefaz/InutilizacaoResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfstring> InutilizacaoAsync(ConfiguracaoDataContract config, string serie, int inicio, int fim, string justificativa);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/ListaCertificado", ReplyAction="http://tempuri.org/ISefaz/ListaCertificadoResponse")]
        string[] ListaCertificado();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/ListaCertificado", ReplyAction="http://tempuri.org/ISefaz/ListaCertificadoResponse")]
        System.Threading.Tasks.Task<string[]> ListaCertificadoAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/ValidarLote", ReplyAction="http://tempuri.org/ISefaz/ValidarLoteResponse")]
        RetornoDataContractOfstring ValidarLote(ConfiguracaoDataContract config, string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISefaz/ValidarLote", ReplyAction="http://tempuri.org/ISefaz/ValidarLoteResponse")]
        System.Threading.Tasks.Task<RetornoDataContractOfstring> ValidarLoteAsync(ConfiguracaoDataContract config, string xml);
    }
}
