/*
 * Address type used by both Emitente and Destinatario. The CEP and Telefone setters store
 * Utils.OnlyNumbers of the value. GerarXml writes S/N for an empty Numero, and writes cPais and
 * xPais only when CPais is above zero.
 */
namespace NFeModelo55Emissor.ZalroRen
{
    public class Endereco
    {
        private string _telefone;
        private string _cep;

        public string Bairro { get; set; }
        public string CEP { get { return _cep; } set { _cep = Utils.OnlyNumbers(value); } }
        public int CMunicipio { get; set; }
        public string Logradouro { get; set; }
        public string Municipio { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string UF { get; set; }
        public string Telefone { get { return _telefone; } set { _telefone = Utils.OnlyNumbers(value); } }
        public int CPais { get; set; }
        public string Pais { get; set; }
    }
}
