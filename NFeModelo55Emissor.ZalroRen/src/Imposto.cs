namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// A tax with CST, base, rate and value (IPI, PIS and COFINS).
    /// </summary>
    public class Imposto
    {
        public int CST { get; set; }
        public decimal Base { get; set; }
        public decimal Aliquota { get; set; }
        public decimal Valor { get; set; }
    }
}
