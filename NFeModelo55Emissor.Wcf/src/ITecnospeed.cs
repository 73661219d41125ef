/*
 * WCF contract for reading, saving and testing the stored e-mail settings, carried as
 * EmailDataContract; Tecnospeed implements it.
 */
using NFeModelo55Emissor.Wcf.DataContracts;
using System.ServiceModel;

namespace NFeModelo55Emissor.Wcf
{
    [ServiceContract]
    public interface ITecnospeed
    {
        [OperationContract]
        EmailDataContract GetEmailConfig();
        [OperationContract]
        void SetEmailConfig(EmailDataContract config);
        [OperationContract]
        string TestarEmailConfig(string destinatario);
    }
}
