/*
 * Uploads an order's NF-e XML or DANFE PDF to the "UrlGerenciadorNotas" address. A failed upload
 * is kept as a JSON file in a "PendenteEnvioSvc" folder under the CNPJ's configured directory.
 * enviarInfoNFe sends, and on a false result salvarPendenciaEnvio raises Contador and writes a new
 * file. EnviarPendenciasSalvas later walks every configured CNPJ's folder and retries those files.
 * The constructor derives the CNPJ from the key and loads the service configuration that
 * EnviarDanfe uses for the PDF call.
 */
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.Wpf.SvcSefaz;
using NFeModelo55Emissor.WebApiClient.Commands;
using NFeModelo55Emissor.WebApiClient.Handlers;
using NFeModelo55Emissor.WebApiClient.ValueObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;

namespace NFeModelo55Emissor.Wpf.Classes
{
    public class IntegracaoNFe
    {
        static WebApiHandler _handler = new WebApiHandler();
        static string _urlGerenciadorNotas = ConfigurationManager.AppSettings["UrlGerenciadorNotas"];

        private ConfiguracaoDataContract _config;

        /// <summary>
        /// Directories whose creation threw; a listed path is not created again, but
        /// recuperarDiretorio still returns it.
        /// </summary>
        static List<string> _pular = new List<string>();
        
        /// <summary>
        /// Verifica existência do diretorio PendenteEnvioSvc
        /// </summary>
        /// <returns></returns>
        private static string recuperarDiretorio(string cnpj) {
            var configuracao = Utils.GetConfiguracao(cnpj);

            if (configuracao != null && !string.IsNullOrEmpty(configuracao.Diretorio)) {
                var diretorio = Path.Combine(configuracao.Diretorio, "PendenteEnvioSvc");

                try {
                    if (!_pular.Contains(diretorio) && !Directory.Exists(diretorio)) {
                        Directory.CreateDirectory(diretorio);
                    }
                }
                catch {
                    _pular.Add(diretorio);
                }

                return diretorio;
            }

            // An empty string means the CNPJ has no configuration or directory;
            // EnviarPendenciasSalvas skips it.
            return "";
        }
        
        public static void EnviarPendenciasSalvas() {
            var cnpjs = Utils.GetCnpjsConfiguracao();

            foreach (var cnpj in cnpjs) {
                var diretorio = recuperarDiretorio(cnpj);

                if (!string.IsNullOrEmpty(diretorio)) {
                    foreach (var pendencia in Directory.GetFiles(diretorio, "*.json")) {
                        var query = JsonConvert.DeserializeObject<UploadNota>(File.ReadAllText(pendencia));

                        // Saved uploads carry the count of their failed attempts (at least 1) and
                        // are retried here. A failed retry raises the counter and rewrites the file
                        // under the same name.
                        if (query.Contador >= 1) {
                            // Blocks on the upload; a thrown exception stops the loop for the
                            // remaining files and CNPJs.
                            if (_handler.Handle(query).Result) {
                                File.Delete(pendencia);
                            }
                            else {
                                query.Contador++;
                                File.Delete(pendencia);
                                File.WriteAllText(pendencia, JsonConvert.SerializeObject(query));
                            }
                        }
                    }
                }
            }
        }

        public IntegracaoNFe(Guid pedidoId, string chave, string xml) {
            // Uses the CNPJ taken from the key, not the one that issued the send, to pick the
            // configuration and pending folder.
            Cnpj = Utils.CnpjDaChave(chave);

            PedidoId = pedidoId;

            Chave = chave;

            Xml = xml;

            _config = Utils.GetConfiguracaoDataContract(Cnpj);
        }

        /// <summary>
        /// Envia arquivo para o serviço que centraliza os arquivos obtidos durante emissão/recuperação de notas
        /// </summary>
        /// <param name="nfe"></param>
        /// <returns></returns>
        private bool enviarInfoNFe(UploadNota nfe) {
            bool result = false;

            if (nfe != null) {
                // Only a false result is saved as pending; an exception propagates without writing
                // a file.
                result = _handler.Handle(nfe).Result;

                Utils.Debug(nfe.LastQuery);

                if (!result) {
                    salvarPendenciaEnvio(nfe);
                }
            }

            return result;
        }

        private void salvarPendenciaEnvio(UploadNota nfe) {
            // The time stamp has one-second resolution, so a new Guid keeps two failures in the
            // same second in separate files.
            var nomeArquivo = Path.Combine(recuperarDiretorio(Cnpj), $"{DateTime.Now:yyyy.MM.dd_HH.mm.ss}_{Guid.NewGuid():N}.json");
            // Raised before serializing, so an upload at 0 is saved as 1 and passes the retry
            // loop's Contador >= 1 test.
            nfe.Contador++;

            File.WriteAllText(nomeArquivo, JsonConvert.SerializeObject(nfe));
        }

        public string Cnpj { get; private set; }

        public Guid PedidoId { get; private set; }

        public string Chave { get; private set; }

        public string Xml { get; private set; }

        public UploadNota Upload { get; private set; }

        public bool EnviarDanfe() {
            var chave = Utils.SomenteNumeros(Chave);

            // Any earlier local PDF for this key is deleted before a new one is generated.
            var danfe = Path.Combine(Utils.GetConfiguracao(Cnpj).Diretorio, "Danfe", $"NFe{chave}.pdf");

            if (File.Exists(danfe)) {
                File.Delete(danfe);
            }

            var retorno = Utils.GetSefazClient().GeraPdfNFe(_config, Xml);

            if (retorno.Sucesso) {
                // Dados is used as a file path; the PDF is read from disk and uploaded as Base64
                // under "Danfe{chave}.pdf", the name DownloadNFe.GetDanfe requests.
                danfe = retorno.Dados;

                var bytes = File.ReadAllBytes(danfe);

                if (bytes != null && bytes.Length > 0) {
                    Upload = new UploadNota(_urlGerenciadorNotas, PedidoId, Convert.ToBase64String(bytes), $"Danfe{chave}.pdf", eTipo.BASE64, eAcao.DANFE);

                    enviarInfoNFe(Upload);
                }

                // True means the PDF was generated; a failed upload is saved as pending and does
                // not change the result.
                return true;
            }

            return false;
        }

        public void EnviarXmlNFe(string nomeArquivo, eAcao acao) {
            // The XML is HTML-encoded and sent as HTMLENCODED; Upload keeps this last payload for
            // callers.
            Upload = new UploadNota(_urlGerenciadorNotas, PedidoId, HttpUtility.HtmlEncode(Xml), nomeArquivo, eTipo.HTMLENCODED, acao);

            enviarInfoNFe(Upload);
        }
    }
}
