/*
 * Invoice summary returned by the invoice query: order id, date, numeric status and key.
 */
using System;

namespace NFeModelo55Emissor.WebApiClient.ValueObjects
{
    public class Pedido
    {
        public Guid PedidoId { get; set; }
        public DateTime Date { get; set; }
        public int Status { get; set; }
        public string Chave { get; set; }
    }
}
