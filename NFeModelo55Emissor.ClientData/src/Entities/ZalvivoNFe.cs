/*
 * Describes one issued note, found by Cnpj, Numero and Serie or by Chave. It also carries the
 * details of its cancellation.
 */
using System;

namespace NFeModelo55Emissor.ClientData.Entities
{
    public class ZalvivoNFe
    {
        public string Cnpj { get; set; }
        public int Numero { get; set; }
        public int Serie { get; set; }
        public string Destinatario { get; set; }
        public DateTime Emissao { get; set; }
        public int Ambiente { get; set; }
        public string Chave { get; set; }
        public string Protocolo { get; set; }
        /// <summary>
        /// Nullable, so a record can carry no cancellation date.
        /// </summary>
        public DateTime? Cancelamento { get; set; }
        public string StatusCancelamento { get; set; }
        public string ProtocoloCancelamento { get; set; }
        public string MotivoCancelamento { get; set; }
    }
}
