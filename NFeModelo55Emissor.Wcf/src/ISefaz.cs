/*
 * WCF contract with twelve operations for the notes: sending and validating batches, querying
 * receipts, cancelling, correction letters, number voiding, PDF generation and e-mailing. All but
 * ListaCertificado take a ConfiguracaoDataContract first and answer in a RetornoDataContract whose
 * Dados type varies by operation: a string, a LoteDataContract or a bool.
 */
using NFeModelo55Emissor.Wcf.DataContracts;
using System.ServiceModel;

namespace NFeModelo55Emissor.Wcf
{
    [ServiceContract]
    public interface ISefaz
    {
        [OperationContract]
        RetornoDataContract<string> CancelaNFe(ConfiguracaoDataContract config, string chave, string protocolo, string justificativa, int sequencia);
        [OperationContract]
        RetornoDataContract<string> CartaCorrecao(ConfiguracaoDataContract config, string chave, string texto, int sequencia);
        /// <summary>
        /// Takes both the XML and the receipt, and returns the batch state in the same shape as
        /// EnvioNFe.
        /// </summary>
        [OperationContract]
        RetornoDataContract<LoteDataContract> ConsultaRecibo(ConfiguracaoDataContract config, string xml, string recibo);
        /// <summary>
        /// These three e-mail operations take the same arguments and differ only in what is sent;
        /// Dados is a bool.
        /// </summary>
        [OperationContract]
        RetornoDataContract<bool> EnvioEmailCCe(ConfiguracaoDataContract config, string chave, string email);
        [OperationContract]
        RetornoDataContract<bool> EnvioEmailNFe(ConfiguracaoDataContract config, string chave, string email);
        [OperationContract]
        RetornoDataContract<bool> EnvioEmailCancelamento(ConfiguracaoDataContract config, string chave, string email);
        [OperationContract]
        RetornoDataContract<LoteDataContract> EnvioNFe(ConfiguracaoDataContract config, string xml);
        [OperationContract]
        RetornoDataContract<string> GeraPdfCCe(ConfiguracaoDataContract config, string xml);
        [OperationContract]
        RetornoDataContract<string> GeraPdfNFe(ConfiguracaoDataContract config, string xml);
        /// <summary>
        /// The range runs from inicio to fim within the given serie; no order between them is set
        /// here.
        /// </summary>
        [OperationContract]
        RetornoDataContract<string> Inutilizacao(ConfiguracaoDataContract config, string serie, int inicio, int fim, string justificativa);
        /// <summary>
        /// The only operation with no configuration argument and no envelope: it returns a bare
        /// string array.
        /// </summary>
        [OperationContract]
        string[] ListaCertificado();
        [OperationContract]
        RetornoDataContract<string> ValidarLote(ConfiguracaoDataContract config, string xml);
    }
}
