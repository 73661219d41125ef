/*
 * One installment. GerarXml overwrites Numero with the installment's position in the list.
 */
using System;

namespace NFeModelo55Emissor.ZalroRen
{
    public class Duplicata
    {


        public string Numero { get; set; }
        public decimal Valor { get; set; }
        public DateTime Vencimento { get; set; }
    }
}
