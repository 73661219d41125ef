using System;

namespace NFeModelo55Emissor.ZalvivoData.Entities
{
    /// <summary>
    /// A record of ARQ_CLI.DBF: the head of one note and its recipient.
    /// </summary>
    public class ARQ_CLI
    {
        /// <summary>
        /// Numeric fields reach these int properties through Convert.ChangeType, which rounds
        /// fractions; a blank field leaves 0.
        /// </summary>
        public int NF { get; set; }
        /// <summary>
        /// A blank date field leaves DateTime.MinValue.
        /// </summary>
        public DateTime DataNF { get; set; }
        public string NATOP { get; set; }
        public int TPNF { get; set; }
        public int FINNFE { get; set; }
        public int TPEMIS { get; set; }
        public int PROCEMI { get; set; }
        public string CHAVEREF { get; set; }
        public string NOME { get; set; }
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string EMAIL { get; set; }
        public string ENDERECO { get; set; }
        public string NUMEND { get; set; }
        public string BAIRRO { get; set; }
        public string CEP { get; set; }
        public string CODCID { get; set; }
        public string CIDADE { get; set; }
        public string UF { get; set; }
        public string TELEFONE { get; set; }
    }
}
