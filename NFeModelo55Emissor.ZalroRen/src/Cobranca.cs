/*
 * Holds billing data; GerarXml reads only Duplicatas, whose list starts empty, so a new instance
 * needs no setup.
 */
using System.Collections.Generic;

namespace NFeModelo55Emissor.ZalroRen
{
    public class Cobranca
    {
        public List<Duplicata> Duplicatas { get; set; } = new List<Duplicata>();
        public string Numero { get; set; }
        public decimal Desconto { get; set; }
        public decimal Bruto { get; set; }
        public decimal Liquido { get; set; }
    }
}
