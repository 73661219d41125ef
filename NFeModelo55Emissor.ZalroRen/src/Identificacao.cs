/*
 * Holds the values written into the ide group. GerarXml copies most of these fields into ide, and
 * Numero also becomes the invoice number nFat in cobr.
 */
using System;

namespace NFeModelo55Emissor.ZalroRen
{
    public class Identificacao
    {
        public string Versao { get; set; }
        public int Ambiente { get; set; }
        public int Numero { get; set; }
        public int Serie { get; set; }
        public int Municipio { get; set; }
        public DateTime Emissao { get; set; }
        public int Finalidade { get; set; }
        public int FormaEmissao { get; set; }
        public string NaturezaOperacao { get; set; }
        public int Processo { get; set; }
        public int Tipo { get; set; }
        public string UF { get; set; }
        /// <summary>
        /// Left at its default, Saida falls before GerarXml's cutoff, so no dhSaiEnt is written.
        /// </summary>
        public DateTime Saida { get; set; }
        public int Consumidor { get; set; }
        public int PresencaConsumidor { get; set; }

        public string ChaveReferencia { get; set; }
    }
}
