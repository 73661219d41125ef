namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// The prod block of an item; vProd is computed from Quantidade and ValorUnitario.
    /// </summary>
    public class Produto
    {
        public string Codigo { get; set; }
        public string EAN { get; set; }
        public string Descricao { get; set; }
        public string NCM { get; set; }
        public string EXTipi { get; set; }
        public string CFOP { get; set; }
        public string Unidade { get; set; }
        /// <summary>
        /// Quantidade and ValorUnitario give the product value, e.g. 3 at 2.50 is 7.50.
        /// </summary>
        public decimal Quantidade { get; set; }
        public decimal ValorUnitario { get; set; }
        public string EANTributario { get; set; }
        public string UnidadeTributaria { get; set; }
        /// <summary>
        /// The tax quantity and unit value are separate properties; nothing here keeps them in step
        /// with Quantidade and ValorUnitario.
        /// </summary>
        public decimal QuantidadeTributaria { get; set; }
        public decimal ValorUnitarioTributario { get; set; }
        public decimal Frete { get; set; }
        public decimal Seguro { get; set; }
        public decimal Desconto { get; set; }
        public bool CompoeTotal { get; set; }
        public string Pedido { get; set; }
        public string PedidoItem { get; set; }
        public decimal TotalTributario { get; set; }
        /// <summary>
        /// Stays null unless set.
        /// </summary>
        public Rastro Rastro { get; set; }
    }
}
