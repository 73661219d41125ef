/*
 * Fetches stored files of one order from the URL in the "UrlMidiaNFe" setting. GetString requests
 * the XML under a name that Utils.NomeArquivo builds from the order's status and key. GetDanfe
 * requests "Danfe{Chave}.pdf" and decodes the Base64 reply into bytes. Both block on one static
 * handler.
 */
using NFeModelo55Emissor.WebApiClient.Commands;
using NFeModelo55Emissor.WebApiClient.Handlers;
using NFeModelo55Emissor.WebApiClient.ValueObjects;
using System;
using System.Configuration;

namespace NFeModelo55Emissor.Wpf.Classes
{
    public class DownloadNFe
    {
        static string _urlMidiaNFe = ConfigurationManager.AppSettings["UrlMidiaNFe"];

        static WebApiHandler handler = new WebApiHandler();

        public DownloadNFe(Pedido pedido) {
            Pedido = pedido;
        }
        public Pedido Pedido { get; private set; }

        public string GetString() {
            // The order's numeric status is cast to eStatusNota so that the file name matches the
            // one used when the XML was uploaded.
            var status = (eStatusNota)Pedido.Status;

            var query = new NFeMidia(_urlMidiaNFe, Pedido.PedidoId, Pedido.Date, Utils.NomeArquivo(status, Pedido.Chave));

            var xml = handler.Handle(query).Result;

            Utils.Debug(query.LastQuery);

            return xml;
        }

        public byte[] GetDanfe() {
            var query = new NFeMidia(_urlMidiaNFe, Pedido.PedidoId, Pedido.Date, $"Danfe{Pedido.Chave}.pdf");

            // Nothing is caught here, so a failed request or text that is not Base64 throws to the
            // caller.
            var danfe = Convert.FromBase64String(handler.Handle(query).Result);

            Utils.Debug(query.LastQuery);

            return danfe;
        }
    }
}
