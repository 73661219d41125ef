namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// One det line of the note: product, taxes and the item's infAdProd text.
    /// </summary>
    public class Item
    {
        public Produto Produto { get; set; }
        public Impostos Impostos { get; set; }
        public string InformacoesAdicionais { get; set; }
    }
}
