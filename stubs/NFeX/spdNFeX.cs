// Stand-in for the NFeX tax-service component (spdNFeX, commercial, Windows only) and for the
// tax authority's web services it talks to: the settings, their ini file, and the helpers the
// other parts share. What must outlive an instance is kept in DiretorioLog and
// DiretorioXmlDestinatario, never in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace NFeX
{
    public partial class spdNFeX : IspdNFeX
    {
        private const string NS = "http://www.portalfiscal.inf.br/nfe";
        private const string VerAplic = "NFeX-SV";
        private static readonly object _trava = new object();

        // The certificate source assigned last (file or store name) is the one used to sign.
        private bool _certificadoPorNome;
        private string _nomeCertificado;
        private string _caminhoCertificado;

        public string UF { get; set; }
        public string CNPJ { get; set; }
        public Ambiente Ambiente { get; set; } = Ambiente.Homologacao;
        public string DiretorioLog { get; set; }
        public string DiretorioXmlDestinatario { get; set; }
        public string LogotipoEmitente { get; set; }
        public string NomeCertificado
        {
            get { return _nomeCertificado; }
            set { _nomeCertificado = value; _certificadoPorNome = !string.IsNullOrEmpty(value); }
        }
        public string CaminhoCertificado
        {
            get { return _caminhoCertificado; }
            set { _caminhoCertificado = value; _certificadoPorNome = string.IsNullOrEmpty(value) && _certificadoPorNome; }
        }
        public string SenhaCertificado { get; set; }
        public bool ValidarEsquemaAntesEnvio { get; set; }
        public int TimeOut { get; set; }
        public bool AnexarDanfePDF { get; set; }
        public string EmailCC { get; set; }
        public string EmailDestinatario { get; set; }
        public string EmailAssunto { get; set; }
        public string EmailRemetente { get; set; }
        public string EmailMensagem { get; set; }
        public int EmailPorta { get; set; }
        public string EmailSenha { get; set; }
        public string EmailServidor { get; set; }
        public string EmailUsuario { get; set; }

        // 008 registers the software house here; nothing in this stand-in reads it.
        public void ConfigurarSoftwareHouse(string cnpj, string token)
        {
        }

        private static IEnumerable<PropertyInfo> configuracoes() =>
            typeof(spdNFeX).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);

        /// <summary>
        /// Reads "Name=value" lines; section headers and unknown names are skipped.
        /// </summary>
        public void LoadConfig(string arquivo)
        {
            if (!File.Exists(arquivo))
                throw new FileNotFoundException($"Arquivo de configuração '{arquivo}' não encontrado", arquivo);
            var props = configuracoes().ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            foreach (var linha in File.ReadAllLines(arquivo, Encoding.UTF8))
            {
                var i = linha.IndexOf('=');
                if (linha.TrimStart().StartsWith(";") || i <= 0 || !props.TryGetValue(linha.Substring(0, i).Trim(), out var p))
                    continue;
                var valor = linha.Substring(i + 1).Trim();
                if (p.PropertyType == typeof(string))
                    p.SetValue(this, valor);
                else if (p.PropertyType == typeof(bool))
                    p.SetValue(this, valor == "1" || valor.Equals("true", StringComparison.OrdinalIgnoreCase));
                else if (p.PropertyType == typeof(int) && int.TryParse(valor, out var n))
                    p.SetValue(this, n);
                else if (p.PropertyType == typeof(Ambiente) && int.TryParse(valor, out var a))
                    p.SetValue(this, (Ambiente)a);
            }
        }

        public void SaveConfig(string arquivo)
        {
            var sb = new StringBuilder();
            foreach (var secao in new[] { "NFE", "EMAIL" })
            {
                sb.AppendLine($"[{secao}]");
                foreach (var p in configuracoes().Where(c => c.Name.StartsWith("Email") == (secao == "EMAIL")))
                {
                    var valor = p.GetValue(this);
                    if (valor is bool b) valor = b ? "1" : "0";
                    else if (valor is Ambiente a) valor = (int)a;
                    sb.AppendLine($"{p.Name}={valor}");
                }
                sb.AppendLine();
            }
            File.WriteAllText(arquivo, sb.ToString(), new UTF8Encoding(false));
        }

        // ---- helpers shared by the other files ----

        private string pasta(string diretorio, string nome)
        {
            if (string.IsNullOrEmpty(diretorio))
                throw new InvalidOperationException($"{nome} não configurado");
            Directory.CreateDirectory(diretorio);
            return diretorio;
        }

        private string arquivoLog(string nome) => Path.Combine(pasta(DiretorioLog, "DiretorioLog"), nome);
        private string arquivoXml(string nome) => Path.Combine(pasta(DiretorioXmlDestinatario, "DiretorioXmlDestinatario"), nome);

        /// <summary>
        /// Next number of the authority's sequence, kept in the log folder so it survives restarts.
        /// </summary>
        private long proximoNumero()
        {
            lock (_trava)
            {
                var arquivo = arquivoLog("nfex-sequencia.txt");
                long atual = File.Exists(arquivo) && long.TryParse(File.ReadAllText(arquivo).Trim(), out var n) ? n : 0;
                File.WriteAllText(arquivo, (++atual).ToString());
                return atual;
            }
        }

        private string novoProtocolo(string cUF) => $"1{cUF}{DateTime.Now:yy}{proximoNumero():D10}";

        private string tpAmb => ((int)Ambiente).ToString();
        private static string agora => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

        private static readonly Dictionary<string, string> _cuf = new Dictionary<string, string>
        {
            { "RO", "11" }, { "AC", "12" }, { "AM", "13" }, { "RR", "14" }, { "PA", "15" }, { "AP", "16" }, { "TO", "17" },
            { "MA", "21" }, { "PI", "22" }, { "CE", "23" }, { "RN", "24" }, { "PB", "25" }, { "PE", "26" }, { "AL", "27" },
            { "SE", "28" }, { "BA", "29" }, { "MG", "31" }, { "ES", "32" }, { "RJ", "33" }, { "SP", "35" }, { "PR", "41" },
            { "SC", "42" }, { "RS", "43" }, { "MS", "50" }, { "MT", "51" }, { "GO", "52" }, { "DF", "53" }
        };

        private static string cUF(string uf) => uf != null && _cuf.TryGetValue(uf.Trim().ToUpperInvariant(), out var c) ? c : "";

        private static XmlDocument carregar(string xml)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return doc;
        }

        private static XmlDocument carregarArquivo(string arquivo) => File.Exists(arquivo) ? carregar(File.ReadAllText(arquivo)) : null;

        private static XmlElement elemento(XmlNode pai, string nome) =>
            pai == null ? null : (pai is XmlDocument d ? d.DocumentElement : (XmlElement)pai).GetElementsByTagName(nome, NS).OfType<XmlElement>().FirstOrDefault();

        private static string texto(XmlNode pai, string nome) => elemento(pai, nome)?.InnerText ?? "";

        private static string esc(string valor) => System.Security.SecurityElement.Escape(valor ?? "");

        private static string tag(string nome, object valor) => $"<{nome}>{esc(Convert.ToString(valor, CultureInfo.InvariantCulture))}</{nome}>";
    }
}
