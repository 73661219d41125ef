namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// The ICMSTot values of the note.
    /// </summary>
    public class ICMSTotal
    {
        /// <summary>
        /// Plain holder: nothing here checks that TotalNFe agrees with the other values, and each
        /// starts at 0 until set.
        /// </summary>
        public decimal BaseCalculo { get; set; }
        public decimal ICMS { get; set; }
        public decimal ValorFCP { get; set; }
        public decimal TotalProdutosServicos { get; set; }
        public decimal Frete { get; set; }
        public decimal Seguro { get; set; }
        public decimal Desconto { get; set; }
        public decimal II { get; set; }
        public decimal IPI { get; set; }
        public decimal PIS { get; set; }
        public decimal Cofins { get; set; }
        public decimal Outro { get; set; }
        public decimal TotalNFe { get; set; }
        public decimal TotalTributos { get; set; }
    }
}
