/*
 * Downloads a stored file for an order and returns its body as text. The resource path is built
 * from the date, the order id and the file name. If the request fails, it returns null and adds a
 * notification.
 */
using NFeModelo55Emissor.Shared.Commands;
using RestSharp;
using System;

namespace NFeModelo55Emissor.WebApiClient.Commands
{
    public class NFeMidia : WebApiClient<string>
    {
        public NFeMidia(string url, Guid pedidoId, DateTime data, string arquivo) : base(url)
        {
            PedidoId = pedidoId;
            Data = data;
            Arquivo = arquivo;
        }

        public Guid PedidoId { get; private set; }
        public DateTime Data { get; private set; }
        public string Arquivo { get; private set; }

        internal override string Executar()
        {
            if (base.Valid)
            {
                var request = new RestRequest("resource/{data}/{pedidoId}/{arquivo}");
                // Only year, month and day form this path segment, and any time of day is dropped.
                request.AddUrlSegment("data", Data.ToString("yyyy-MM-dd"));
                request.AddUrlSegment("pedidoId", PedidoId.ToString());
                request.AddUrlSegment("arquivo", Arquivo);
                var response = Client.Execute(request);
                SetQuery(response);
                if (response.IsSuccessful)
                {
                    return response.Content;
                }
                else
                {
                    base.AddNotification("NotasFiscais", "Nota Fiscal não encontrada!");
                }
            }
            return null;
        }
    }
}
