/*
 * Builds a listing query for one CNPJ, with optional filters on keys, status, series and numbers,
 * and runs it against the URL in the "UrlGerenciadorNotas" setting. It then downloads each
 * returned order's XML through DownloadNFe and wraps it as NotaFiscalInfo. Pedidos logs any
 * exception and returns an empty array instead, so Executar yields an empty list rather than
 * throwing.
 */
using NFeModelo55Emissor.WebApiClient.Commands;
using NFeModelo55Emissor.WebApiClient.Handlers;
using NFeModelo55Emissor.WebApiClient.ValueObjects;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace NFeModelo55Emissor.Wpf.Classes
{
    public class BuscaNFe
    {
        public BuscaNFe(string cnpj, string[] chaves = null, int[] status = null, int[] series = null, int[] numeros = null) {
            // The CNPJ goes through Utils.SomenteNumeros and is sent as a one-element array; the
            // other filters pass through unchanged, null included.
            Query = new ListagemNotas(_url, new[] { Utils.SomenteNumeros(cnpj) }, chaves, status, series, numeros);
        }

        public ListagemNotas Query { get; private set; }

        static string _url = ConfigurationManager.AppSettings["UrlGerenciadorNotas"];

        /// <summary>
        /// Static, so every instance shares one handler and the URL read once from configuration.
        /// </summary>
        static WebApiHandler handler = new WebApiHandler();

        internal Pedido[] Pedidos() {
            try {
                // Result blocks until the request finishes; a faulted task throws here and ends in
                // the catch below.
                var pedidos = handler.Handle(Query).Result;

                Utils.Debug(Query.LastQuery);

                return pedidos;
            }
            catch (Exception ex) {
                Utils.Log(ex);
            }

            return new Pedido[0];
        }

        internal List<NotaFiscalInfo> Executar() {
            var list = new List<NotaFiscalInfo>();

            var pedidos = Pedidos();

            if (pedidos != null && pedidos.Length > 0) {
                foreach (var pedido in pedidos) {
                    var download = new DownloadNFe(pedido);

                    var xml = download.GetString();

                    // Orders whose download comes back null or empty are left out of the list.
                    if (!string.IsNullOrEmpty(xml)) {
                        var info = new NotaFiscalInfo(pedido.PedidoId, pedido.Date, xml);

                        // Key and status are copied only when the order has a key; otherwise they
                        // keep whatever NotaFiscalInfo's constructor set.
                        if (!string.IsNullOrEmpty(pedido.Chave)) {
                            info.Chave = pedido.Chave;
                            info.Status = pedido.Status.ToString();
                        }

                        list.Add(info);
                    }
                }
            }

            return list;
        }
    }
}
