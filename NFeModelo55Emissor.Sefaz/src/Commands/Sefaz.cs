/*
 * Base of every command here. The constructor turns SefazConfig into a Tecno.Configuracao and adds
 * its notifications, so a bad setup leaves the command invalid before Executar runs. Subclasses
 * supply Executar and GetDirName. The file helpers place names under DiretorioSaida plus
 * GetDirName, or under a given folder, and create that folder on demand. When CompactarArquivos is
 * set, each written file is compressed to .7z, which Carregar undoes on read. The writing helpers
 * do nothing and return an empty string once any notification exists.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.Tecnospeed.Handlers;

using System.IO;

using System.Xml;

using _7zLib = NFeModelo55Emissor.Compression.Compression;
using Tecno = NFeModelo55Emissor.Tecnospeed.ValueObjects;

namespace NFeModelo55Emissor.Sefaz.Commands {
    public abstract class Sefaz<T> : Notifiable, ICommand {
        protected NFeHandler _tecnohandler = new NFeHandler();

        public Sefaz(SefazConfig sefazConfig) {
            SefazConfig = sefazConfig;
            preparar();
        }

        public SefazConfig SefazConfig { get; private set; }
        public Tecno.Configuracao Configuracao { get; private set; }

        internal abstract T Executar();
        protected abstract string GetDirName();

        private void preparar() {
            Tecno.Configuracao.eAmbiente ambiente = SefazConfig.Producao ?
                Tecno.Configuracao.eAmbiente.Producao :
                Tecno.Configuracao.eAmbiente.Homologacao;
            var emitente = new Tecno.Emitente(SefazConfig.Uf, SefazConfig.Cnpj);
            var pastalog = Path.Combine(SefazConfig.DiretorioTecno, "Tecnospeed");
            // A certificate name takes precedence over a file path when both are set.
            if (!string.IsNullOrEmpty(SefazConfig.NomeCertificado))
                Configuracao = new Tecno.Configuracao(new Tecno.CertificadoPorNome(SefazConfig.NomeCertificado), emitente, ambiente, pastalog, SefazConfig.EmailsCC, SefazConfig.Logotipo);
            else if (!string.IsNullOrEmpty(SefazConfig.CaminhoCertificado))
                Configuracao = new Tecno.Configuracao(new Tecno.CertificadoPorArquivo(SefazConfig.CaminhoCertificado, SefazConfig.SenhaCertificado), emitente, ambiente, pastalog, SefazConfig.EmailsCC, SefazConfig.Logotipo);
            else
                Configuracao = new Tecno.Configuracao(null, null, ambiente, pastalog, "", "");
            AddNotifications(Configuracao);
        }

        /// <summary>
        /// A null or empty dir means the command's own folder; the folder is created even when the
        /// path is only being read, as in Carregar.
        /// </summary>
        private string caminhoArquivo(string dirname, string nome) {
            if (string.IsNullOrEmpty(dirname)) {
                dirname = Path.Combine(SefazConfig.DiretorioSaida, GetDirName());
            }
            if (!Directory.Exists(dirname))
                Directory.CreateDirectory(dirname);
            return Path.Combine(dirname, nome);
        }

        /// <summary>
        /// On success the plain file is deleted and the .7z path returned, e.g. x.xml becomes
        /// x.xml.7z; if compression is off or fails, the original path is returned.
        /// </summary>
        protected virtual string Compactar(string source) {
            string destino = $"{source}.7z";
            if (SefazConfig.CompactarArquivos && _7zLib.SevenZip.Compress(source, destino, true)) {
                File.Delete(source);
                return destino;
            }
            return source;
        }

        /// <summary>
        /// Returns full paths from the command folder; a missing folder gives an empty array
        /// instead of throwing.
        /// </summary>
        protected string[] Listar(string mascara) {
            string dirname = Path.Combine(SefazConfig.DiretorioSaida, GetDirName());
            if (Directory.Exists(dirname)) {
                if (!string.IsNullOrEmpty(mascara))
                    return Directory.GetFiles(dirname, mascara);
                return Directory.GetFiles(dirname);
            }

            return new string[0];
        }

        protected string Carregar(string nomearquivo) {
            System.Func<string, string> loadfile = (arquivo) => {
                using (StreamReader sr = new StreamReader(arquivo)) {
                    return sr.ReadToEnd();
                }
            };
            string caminho = caminhoArquivo(null, nomearquivo);
            // With compression on, the archive is what exists on disk, so the name gets .7z unless
            // it already ends with it.
            if (SefazConfig.CompactarArquivos && !caminho.EndsWith(".7z"))
                caminho = $"{caminho}.7z";
            if (File.Exists(caminho)) {
                if (SefazConfig.CompactarArquivos) {
                    // The archive is extracted beside itself and the extracted copy is read and
                    // then deleted, leaving only the archive; a failed extraction yields an empty
                    // string.
                    string dir = caminho.Replace(Path.GetFileName(caminho), "");
                    string destino = caminho.Replace(".7z", "");
                    var retorno = _7zLib.SevenZip.Decompress(caminho, dir) ? loadfile(destino) : "";
                    File.Delete(destino);
                    return retorno;
                }
                else
                    return loadfile(caminho);
            }

            // A missing file gives an empty string, which callers such as GeraNFe treat as nothing
            // to load.
            return "";
        }

        protected string Salvar(string nomearquivo, string saida) => Salvar(null, nomearquivo, saida);
        /// <summary>
        /// Writes the text as is, unlike SalvarXml, which parses it first.
        /// </summary>
        protected string Salvar(string dir, string nomearquivo, string saida) {
            if (Valid) {
                var caminho = caminhoArquivo(dir, nomearquivo);
                using (StreamWriter sw = new StreamWriter(caminho)) {
                    sw.Write(saida);
                }
                return Compactar(caminho);
            }
            return "";
        }

        protected string SalvarXml(string nomearquivo, string xml) => SalvarXml(null, nomearquivo, xml);
        protected string SalvarXml(string dir, string nomearquivo, string xml) {
            if (Valid) {
                var caminho = caminhoArquivo(dir, nomearquivo);
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                // The content is parsed before saving, so malformed XML throws here; its whitespace
                // is kept so a signed note still verifies.
                doc.LoadXml(xml);
                doc.Save(caminho);
                return Compactar(caminho);
            }
            return "";
        }

        /// <summary>
        /// File.Copy without overwrite throws if the target name already exists in the folder.
        /// </summary>
        protected string Copy(string origem, string nomearquivo) {
            if (Valid) {
                var caminho = caminhoArquivo(null, nomearquivo);
                File.Copy(origem, caminho);
                return Compactar(caminho);
            }
            return "";
        }
    }
}
