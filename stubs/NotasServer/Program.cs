// Stand-in for two servers that cannot be had here, both served by this one program:
// - the company's notes server that part 010 (NFeModelo55Emissor.WebApiClient) talks to: orders to
//   invoice, their files and correction-letter (CC-e) requests;
// - the update API that the updater (013) asks for a newer installer.
// Usage: mono NotasServer.exe <port> <data folder>   (listens on http://127.0.0.1:<port>/)
// Data folder:
//   *.xml                   NF-e XML files, each a pending order (its XML is served as NFe.xml)
//   cartasCorrecao.json     CC-e requests: [{Chave, Justificativa, CondUso, Sequencia}], the CNPJ is the key's
//   versoes/{id}/{tipo}/*   installer files, the version read from the name (e.g. Setup_1.2.0.3.exe)
//   pedidos.json            (written) status and key of each order after its uploads
//   resource/{data}/{pedidoId}/{arquivo}  (written) the files uploaded for each order
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace NotasServer
{
    internal class Pedido
    {
        public Guid PedidoId { get; set; }
        public DateTime Date { get; set; }
        public int Status { get; set; }
        public string Chave { get; set; }
        [JsonIgnore]
        public string Cnpj { get; set; }
        [JsonIgnore]
        public int Serie { get; set; }
        [JsonIgnore]
        public int Numero { get; set; }
        [JsonIgnore]
        public string Arquivo { get; set; }
    }

    internal class Program
    {
        static readonly Regex _nan = new Regex(@"\D");
        // File names the desktop app gives an order's XML for each status (Wpf Utils.NomeArquivo).
        static readonly Regex _rxArquivo = new Regex(@"^(NFe|Canc|Rej|Err)(\d{44})\.xml$");
        static readonly Dictionary<string, int> _statusArquivo = new Dictionary<string, int>
        {
            { "NFe", 100 }, { "Canc", 101 }, { "Rej", 999 }, { "Err", 225 }
        };
        static readonly Regex _rxVersao = new Regex(@"(?<p1>\d+)\.(?<p2>\d+)\.(?<p3>\d+)\.(?<p4>\d+)");
        static string _pasta;

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Uso: mono NotasServer.exe <porta> <pasta de dados>");
                Environment.Exit(2);
            }
            _pasta = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[0])}/");
            listener.Start();
            Console.WriteLine($"Ouvindo em http://127.0.0.1:{args[0]}/ com os dados de {_pasta}");
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    Atender(ctx);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    try
                    {
                        Responder(ctx, 500, new { Success = false, Message = ex.Message, Data = (object)null });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        static void Atender(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var s = req.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            Func<int, string, bool> eh = (i, v) => s.Length > i && string.Equals(s[i], v, StringComparison.OrdinalIgnoreCase);
            Console.WriteLine($"{req.HttpMethod} {req.Url.AbsolutePath}");

            if (req.HttpMethod == "GET" && s.Length == 3 && eh(0, "notasFiscais") && eh(1, "getCartasCorrecao"))
            {
                var cnpj = _nan.Replace(s[2], "");
                var arquivo = Path.Combine(_pasta, "cartasCorrecao.json");
                var cces = File.Exists(arquivo) ? JArray.Parse(File.ReadAllText(arquivo)) : new JArray();
                var lista = cces.Where(c => CnpjDaChave((string)c["Chave"]) == cnpj).ToList();
                Responder(ctx, 200, new { Success = true, Message = (string)null, Data = lista });
            }
            else if (req.HttpMethod == "POST" && s.Length == 2 && eh(0, "notasFiscais") && eh(1, "getNotasFiscaisQuery"))
            {
                var q = LerCorpo(req);
                var cnpjs = Lista(q, "cnpj").Select(c => _nan.Replace(c, "")).ToList();
                var series = Lista(q, "serie").Select(int.Parse).ToList();
                var numeros = Lista(q, "numero").Select(int.Parse).ToList();
                var chaves = Lista(q, "chaves").Select(c => _nan.Replace(c, "")).ToList();
                var status = Lista(q, "status").Select(int.Parse).ToList();
                var lista = CarregarPedidos().Where(p =>
                    (cnpjs.Count == 0 || cnpjs.Contains(p.Cnpj))
                    && (series.Count == 0 || series.Contains(p.Serie))
                    && (numeros.Count == 0 || numeros.Contains(p.Numero))
                    && (chaves.Count == 0 || (p.Chave != null && chaves.Contains(p.Chave)))
                    && (status.Count == 0 || status.Contains(p.Status))).ToList();
                Responder(ctx, 200, new { Success = true, Message = (string)null, Data = lista });
            }
            else if (req.HttpMethod == "POST" && s.Length == 2 && eh(0, "notasFiscais") && eh(1, "uploadNotaFiscalResponse"))
            {
                var q = LerCorpo(req);
                var pedidoId = Guid.Parse((string)q["pedidoId"]);
                var nome = Path.GetFileName((string)q["arquivo"]);
                var pedido = CarregarPedidos().FirstOrDefault(p => p.PedidoId == pedidoId);
                if (pedido == null || string.IsNullOrEmpty(nome))
                {
                    Responder(ctx, 404, new { Success = false, Message = "Pedido não encontrado!", Data = false });
                    return;
                }
                var conteudo = (string)q["conteudo"] ?? "";
                // tipo: 0 = HTMLENCODED (XML text), 1 = BASE64 (bytes, e.g. the DANFE PDF)
                var bytes = (int)q["tipo"] == 1
                    ? Convert.FromBase64String(conteudo)
                    : new UTF8Encoding(false).GetBytes(WebUtility.HtmlDecode(conteudo));
                var pasta = PastaPedido(pedido);
                Directory.CreateDirectory(pasta);
                File.WriteAllBytes(Path.Combine(pasta, nome), bytes);

                var m = _rxArquivo.Match(nome);
                if (m.Success)
                {
                    var estados = LerEstados();
                    estados[pedidoId.ToString()] = new JObject { ["Status"] = _statusArquivo[m.Groups[1].Value], ["Chave"] = m.Groups[2].Value };
                    File.WriteAllText(Path.Combine(_pasta, "pedidos.json"), estados.ToString());
                }
                Responder(ctx, 200, new { Success = true, Message = (string)null, Data = true });
            }
            else if (req.HttpMethod == "GET" && s.Length == 4 && eh(0, "resource"))
            {
                var nome = Path.GetFileName(s[3]);
                Guid pedidoId;
                var pedido = Guid.TryParse(s[2], out pedidoId)
                    ? CarregarPedidos().FirstOrDefault(p => p.PedidoId == pedidoId && p.Date.ToString("yyyy-MM-dd") == s[1])
                    : null;
                var arquivo = pedido == null ? null : Path.Combine(PastaPedido(pedido), nome);
                if (arquivo != null && !File.Exists(arquivo) && nome == "NFe.xml")
                {
                    arquivo = pedido.Arquivo;
                }
                if (arquivo == null || !File.Exists(arquivo))
                {
                    ResponderTexto(ctx, 404, "Arquivo não encontrado");
                    return;
                }
                // XML goes back as text, any other file (the DANFE PDF) as base64.
                ResponderTexto(ctx, 200, nome.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)
                    ? File.ReadAllText(arquivo)
                    : Convert.ToBase64String(File.ReadAllBytes(arquivo)));
            }
            else if (req.HttpMethod == "GET" && s.Length == 4 && eh(0, "v1") && eh(1, "versoes"))
            {
                var pasta = Path.Combine(_pasta, "versoes", Path.GetFileName(s[2]), Path.GetFileName(s[3]));
                int tipo;
                int.TryParse(s[3], out tipo);
                var dados = (Directory.Exists(pasta) ? Directory.GetFiles(pasta) : new string[0])
                    .Where(f => _rxVersao.IsMatch(Path.GetFileName(f)))
                    .Select(f => new { Arquivo = Path.GetFileName(f), Tipo = tipo, Versao = NumeroVersao(Path.GetFileName(f)), Data = File.GetLastWriteTime(f) })
                    .ToList();
                Responder(ctx, 200, new { Sucesso = true, Dados = dados });
            }
            else if (req.HttpMethod == "GET" && s.Length == 6 && eh(0, "v1") && eh(1, "versoes") && eh(2, "download"))
            {
                var arquivo = Path.Combine(_pasta, "versoes", Path.GetFileName(s[3]), Path.GetFileName(s[4]), Path.GetFileName(s[5]));
                if (!File.Exists(arquivo))
                {
                    ResponderTexto(ctx, 404, "Arquivo não encontrado");
                    return;
                }
                var bytes = File.ReadAllBytes(arquivo);
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            else
            {
                ResponderTexto(ctx, 404, "Rota não encontrada");
            }
        }

        /// <summary>
        /// Orders are read from the data folder at every request: one per NF-e XML file, with the
        /// status and key its uploads left in pedidos.json.
        /// </summary>
        static List<Pedido> CarregarPedidos()
        {
            var estados = LerEstados();
            var lista = new List<Pedido>();
            foreach (var arquivo in Directory.GetFiles(_pasta, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                var xml = XDocument.Load(arquivo);
                Func<string, string> valor = n => xml.Descendants().FirstOrDefault(e => e.Name.LocalName == n)?.Value;
                var emit = xml.Descendants().First(e => e.Name.LocalName == "emit");
                var emissao = valor("dhEmi") ?? valor("dEmi");
                var pedido = new Pedido
                {
                    PedidoId = IdPedido(Path.GetFileName(arquivo)),
                    Date = emissao != null
                        ? DateTime.ParseExact(emissao.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture)
                        : File.GetLastWriteTime(arquivo).Date,
                    Cnpj = emit.Elements().First(e => e.Name.LocalName == "CNPJ").Value,
                    Serie = int.Parse(valor("serie")),
                    Numero = int.Parse(valor("nNF")),
                    Arquivo = arquivo
                };
                var estado = estados[pedido.PedidoId.ToString()];
                if (estado != null)
                {
                    pedido.Status = (int)estado["Status"];
                    pedido.Chave = (string)estado["Chave"];
                }
                lista.Add(pedido);
            }
            return lista;
        }

        static JObject LerEstados()
        {
            var arquivo = Path.Combine(_pasta, "pedidos.json");
            return File.Exists(arquivo) ? JObject.Parse(File.ReadAllText(arquivo)) : new JObject();
        }

        /// <summary>
        /// A stable id per order file, so the same data folder gives the same ids at every start.
        /// </summary>
        static Guid IdPedido(string nomeArquivo)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(nomeArquivo)));
            }
        }

        static string PastaPedido(Pedido pedido)
        {
            return Path.Combine(_pasta, "resource", pedido.Date.ToString("yyyy-MM-dd"), pedido.PedidoId.ToString());
        }

        static string CnpjDaChave(string chave)
        {
            chave = _nan.Replace(chave ?? "", "");
            return chave.Length == 44 ? chave.Substring(6, 14) : "";
        }

        static ulong NumeroVersao(string nome)
        {
            var m = _rxVersao.Match(nome);
            return ulong.Parse(m.Groups["p1"].Value) << 48 | ulong.Parse(m.Groups["p2"].Value) << 32
                | ulong.Parse(m.Groups["p3"].Value) << 16 | ulong.Parse(m.Groups["p4"].Value);
        }

        static JObject LerCorpo(HttpListenerRequest req)
        {
            using (var leitor = new StreamReader(req.InputStream, Encoding.UTF8))
            {
                return JObject.Parse(leitor.ReadToEnd());
            }
        }

        static IEnumerable<string> Lista(JObject q, string nome)
        {
            var valor = q[nome] as JArray;
            return valor == null ? new string[0] : valor.Select(v => (string)v);
        }

        static void Responder(HttpListenerContext ctx, int status, object corpo)
        {
            Enviar(ctx, status, "application/json; charset=utf-8", JsonConvert.SerializeObject(corpo));
        }

        static void ResponderTexto(HttpListenerContext ctx, int status, string texto)
        {
            Enviar(ctx, status, "text/plain; charset=utf-8", texto);
        }

        static void Enviar(HttpListenerContext ctx, int status, string tipo, string texto)
        {
            var bytes = new UTF8Encoding(false).GetBytes(texto);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = tipo;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
