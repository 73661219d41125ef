namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// ICMS of one item; ValorFCP is summed into the note's vFCP.
    /// </summary>
    public class ICMS : Imposto
    {
        public int Origem { get; set; }
        public int Modalidade { get; set; }
        public decimal ReducaoBase { get; set; }
        public decimal PercentualFCP { get; set; }
        public decimal ValorFCP { get; set; }
    }
}
