/*
 * InfoNFe is the input graph that GerarXml walks. Itens starts as an empty list. Identificacao,
 * Emitente, Destinatario, Totais, Transporte and Cobranca are dereferenced unconditionally, so
 * they must be set.
 */
using System.Collections.Generic;

namespace NFeModelo55Emissor.ZalroRen
{
    public class InfoNFe
    {
        public Identificacao Identificacao { get; set; }
        public Emitente Emitente { get; set; }
        public Destinatario Destinatario { get; set; }
        public List<Item> Itens { get; set; } = new List<Item>();
        public Total Totais { get; set; }
        public Transporte Transporte { get; set; }
        public Cobranca Cobranca { get; set; }
        /// <summary>
        /// May stay null, in which case GerarXml omits the infAdic element.
        /// </summary>
        public InformacoesAdicionais InformacoesAdicionais { get; set; }

        public string Chave { get; set; }
        public string Status { get; set; }
        public string Motivo { get; set; }
        public string Xml { get; set; }
    }

    public class InformacoesAdicionais
    {
        public string InformacoesContribuinte { get; set; }
    }
}
