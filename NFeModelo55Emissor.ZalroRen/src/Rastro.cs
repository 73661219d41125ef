using System;

namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// Batch tracking (rastro) of a product.
    /// </summary>
    public class Rastro
    {
        public string Lote { get; set; }
        public decimal Quantidade { get; set; }
        public DateTime Fabricacao { get; set; }
        public DateTime Validade { get; set; }
        public string CodigoAgregacao { get; set; }
    }
}
