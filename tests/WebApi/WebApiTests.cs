/*
 * Exercises WebApiHandler's commands against a ServidorNotas built from files in its data folder:
 * listing orders with filters, reading correction-letter requests, downloading order files, and
 * uploading an authorised note with its DANFE. Each command is handled synchronously through
 * .Result. Failures are checked as a null result plus the query's Notifications. Servidor seeds
 * three notes so the CNPJ and number filters each have something to exclude. The upload test
 * lists, uploads and lists again, expecting the same order back with its key.
 */
using NFeModelo55Emissor.WebApiClient.Commands;
using NFeModelo55Emissor.WebApiClient.Handlers;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using Xunit;

namespace NFeModelo55.Tests
{
    public class WebApiTests
    {
        const string Cnpj = "12345678000195";
        /// <summary>
        /// Access key whose digits include Cnpj; it also forms the file names of the uploaded XML
        /// and DANFE.
        /// </summary>
        const string Chave = "35200312345678000195550010000001231000001234";
        readonly WebApiHandler _handler = new WebApiHandler();

        /// <summary>
        /// Notes 123 and 124 for Cnpj, plus a 123 for another CNPJ, so filtering by number alone or
        /// by CNPJ alone still leaves more than one match.
        /// </summary>
        static ServidorNotas Servidor() => new ServidorNotas(p =>
        {
            File.WriteAllText(Path.Combine(p, "a.xml"), ServidorNotas.Nota(Cnpj, 123));
            File.WriteAllText(Path.Combine(p, "b.xml"), ServidorNotas.Nota(Cnpj, 124));
            File.WriteAllText(Path.Combine(p, "c.xml"), ServidorNotas.Nota("98765432000110", 123));
        });

        [Fact]
        public void ListagemNotas_returns_the_filtered_orders()
        {
            using (var s = Servidor())
            {
                // The CNPJ is passed masked, and only note 123 of Cnpj is expected back, so the
                // mask must not block the match and the other CNPJ's 123 must be dropped.
                var pedidos = _handler.Handle(new ListagemNotas(s.Url, new[] { "12.345.678/0001-95" }, null, new[] { 0 }, new[] { 1 }, new[] { 123 })).Result;
                Assert.Single(pedidos);
                Assert.Equal(new DateTime(2020, 3, 7), pedidos[0].Date);
                // Chave stays null until an authorised note is uploaded, as the upload test shows.
                Assert.Null(pedidos[0].Chave);
            }
        }

        [Fact]
        public void ListagemNotas_server_error_gives_Integracao()
        {
            // The only note is an unclosed element, which the handler is expected to report rather
            // than throw on.
            using (var s = new ServidorNotas(p => File.WriteAllText(Path.Combine(p, "x.xml"), "<NFe>")))
            {
                var query = new ListagemNotas(s.Url);
                Assert.Null(_handler.Handle(query).Result);
                // Exactly one notification is expected, filed under the Integração property.
                Assert.Equal("Integração", query.Notifications.Single().Property);
            }
        }

        [Fact]
        public void ListagemCCe_returns_the_requests_of_the_cnpj()
        {
            using (var s = new ServidorNotas(p => File.WriteAllText(Path.Combine(p, "cartasCorrecao.json"),
                $"[{{\"Chave\":\"{Chave}\",\"Justificativa\":\"Corrige o peso\",\"Sequencia\":2}}," +
                "{\"Chave\":\"35200398765432000110550010000001231000001234\",\"Sequencia\":1}]")))
            {
                var cces = _handler.Handle(new ListagemCCe(s.Url, "12.345.678/0001-95")).Result;
                Assert.Equal(Chave, cces.Single().Chave);
                Assert.Equal(2, cces[0].Sequencia);
            }
        }

        [Fact]
        public void NFeMidia_downloads_the_order_file_or_reports_it_missing()
        {
            using (var s = Servidor())
            {
                // Only Cnpj has a note 124, so Single holds without a CNPJ filter.
                var pedido = _handler.Handle(new ListagemNotas(s.Url, numeros: new[] { 124 })).Result.Single();
                // NFe.xml is expected to return the note text exactly as it was seeded.
                Assert.Equal(ServidorNotas.Nota(Cnpj, 124), _handler.Handle(new NFeMidia(s.Url, pedido.PedidoId, pedido.Date, "NFe.xml")).Result);

                // No DANFE has been uploaded for this order, so this file does not exist.
                var falta = new NFeMidia(s.Url, pedido.PedidoId, pedido.Date, $"Danfe{Chave}.pdf");
                Assert.Null(_handler.Handle(falta).Result);
                Assert.Equal("Nota Fiscal não encontrada!", falta.Notifications.Single().Message);
            }
        }

        [Fact]
        public void UploadNota_stores_the_authorised_note_and_its_danfe()
        {
            using (var s = Servidor())
            {
                var pedido = _handler.Handle(new ListagemNotas(s.Url, numeros: new[] { 123 }, cnpjs: new[] { Cnpj })).Result.Single();
                // The ã, é and &amp; make the encoding visible: WebUtility.HtmlEncode turns ã into
                // &#227; and &amp; into &amp;amp;, and the later download must undo exactly one
                // level.
                var xml = $"<nfeProc><NFe Id=\"NFe{Chave}\">Pão &amp; café</NFe></nfeProc>";
                var pdf = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4 danfe"));
                Assert.True(_handler.Handle(new UploadNota(s.Url, pedido.PedidoId, WebUtility.HtmlEncode(xml), $"NFe{Chave}.xml", eTipo.HTMLENCODED, eAcao.RespostaNFe)).Result);
                // The DANFE is uploaded as the Base64 of its ASCII bytes.
                Assert.True(_handler.Handle(new UploadNota(s.Url, pedido.PedidoId, pdf, $"Danfe{Chave}.pdf", eTipo.BASE64, eAcao.DANFE)).Result);

                // Listing by key and Aceita status finds the order only if the uploads set both.
                var atual = _handler.Handle(new ListagemNotas(s.Url, chaves: new[] { Chave }, status: new[] { (int)eStatusNota.Aceita })).Result.Single();
                Assert.Equal(pedido.PedidoId, atual.PedidoId);
                Assert.Equal(Chave, atual.Chave);
                Assert.Equal(xml, _handler.Handle(new NFeMidia(s.Url, atual.PedidoId, atual.Date, $"NFe{Chave}.xml")).Result);
                // The PDF is expected back as the same Base64 text that was uploaded.
                Assert.Equal(pdf, _handler.Handle(new NFeMidia(s.Url, atual.PedidoId, atual.Date, $"Danfe{Chave}.pdf")).Result);
            }
        }
    }
}
