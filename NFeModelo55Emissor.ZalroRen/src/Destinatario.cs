/*
 * Holds the recipient. The CNPJ and CPF setters store Utils.OnlyNumbers of the value, and GerarXml
 * emits CPF when it is set, otherwise CNPJ.
 */
namespace NFeModelo55Emissor.ZalroRen
{
    public class Destinatario
    {
        private string _cnpj;
        private string _cpf;

        public string RazaoSocial { get; set; }
        public string CNPJ { get { return _cnpj; } set { _cnpj = Utils.OnlyNumbers(value); } }
        public string CPF { get { return _cpf; } set { _cpf = Utils.OnlyNumbers(value); } }
        public string IE { get; set; }
        public string Email { get; set; }
        public Endereco Endereco { get; set; }
    }
}
