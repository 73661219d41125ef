using System.Collections.Generic;

namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// The transp block: freight mode, carrier and volumes.
    /// </summary>
    public class Transporte
    {
        public int Modalidade { get; set; }
        public Transportador Transportador { get; set; }
        public List<Volume> Volumes { get; set; }
    }

    public class Transportador
    {
        public string Nome { get; set; }
    }

    public class Volume
    {
        public int Quantidade { get; set; }
    }
}
