/*
 * Holds the issuer. The CNPJ and IE setters store Utils.OnlyNumbers of the value, and GerarXml
 * writes these into emit together with Nome, Fantasia, Endereco and CRT.
 */
namespace NFeModelo55Emissor.ZalroRen
{
    public class Emitente
    {
        private string _cnpj;
        private string _ie;

        public int CRT { get; set; }

        public string CNPJ { get { return _cnpj; } set { _cnpj = Utils.OnlyNumbers(value); } }

        public string IE { get { return _ie; } set { _ie = Utils.OnlyNumbers(value); } }

        public string Nome { get; set; }
        public string Fantasia { get; set; }

        public Endereco Endereco { get; set; }
    }
}
