namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// The taxes of one item; all four must be set, since GerarXml writes every group.
    /// </summary>
    public class Impostos
    {
        public ICMS Icms { get; set; }
        public Imposto IPI { get; set; }
        public Imposto PIS { get; set; }
        public Imposto Cofins { get; set; }
    }
}
