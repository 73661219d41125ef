/*
 * Downloads an update installer from the versions API into a Downloads folder beside the assembly,
 * runs it, and records the outcome in a JSON manifest. The constructor builds the download URI and
 * target path. When the ExeRef executable exists, it also writes a manifest with that file's
 * packed version. StartDownload compares the manifest with the wanted version and either raises
 * InstallationComplete at once or starts the download, relaying progress and completion through
 * DownloadProgress and DownloadComplete. Execute then runs the downloaded file on its own thread,
 * saves the new version on exit code 0, moves the file to the user's Personal folder on failure,
 * and raises InstallationComplete afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace NFeModelo55Update.Classes
{
    internal class BaixaAtualizacao
    {
        public Uri Uri { get; private set; }
        public string NomeCompleto { get; private set; }

        /// <summary>
        /// Target version of this download; StartDownload skips the download when the manifest's
        /// Numero is at least this value.
        /// </summary>
        public ulong Versao { get; private set; }

        public DownloadProgressChangedEventHandler DownloadProgress;
        public AsyncCompletedEventHandler DownloadComplete;
        /// <summary>
        /// InstallationComplete runs on the calling thread when StartDownload skips the download,
        /// and on a worker thread when raised from StartDownload's thread or from Execute.
        /// </summary>
        public EventHandler InstallationComplete;
        
        /// <summary>
        /// Read once per process from app settings and shared by the URI, the manifest and the
        /// manifest check.
        /// </summary>
        private static string _url = ConfigurationManager.AppSettings["ApiUrl"];
        private static string _id = ConfigurationManager.AppSettings["ApiId"];
        private static string _tipo = ConfigurationManager.AppSettings["ApiTipo"];
        private static Regex regex = new Regex("(?<p1>\\d+)\\.(?<p2>\\d+)\\.(?<p3>\\d+)\\.(?<p4>\\d+)");
        /// <summary>
        /// A relative path, so the manifest is read and written in the process's current working
        /// directory.
        /// </summary>
        private const string MANIFESTO = "manifestoVersao.json";

        private static ulong RecuperarNumeroVersao(string label)
        {
            // No version resource, or fewer than four parts, counts as version 0.
            var match = regex.Match(label ?? "");
            if (!match.Success) return 0;
            return ulong.Parse(match.Groups["p1"].Value) << 48 |
                ulong.Parse(match.Groups["p2"].Value) << 32 |
                ulong.Parse(match.Groups["p3"].Value) << 16 |
                ulong.Parse(match.Groups["p4"].Value);            
        }

        public BaixaAtualizacao(string fileName, ulong versao)
        {
            this.Uri = new Uri(string.Format("{0}/v1/versoes/download/{1}/{2}/{3}", _url, _id, _tipo, fileName));
            this.NomeCompleto = CaminhoDownload(fileName);
            this.Versao = versao;
            // Runs last because the manifest's Nome is taken from NomeCompleto.
            this.setVersaoAtual();
        }

        /// <summary>
        /// Resolves fileName inside the Downloads folder next to this assembly and throws
        /// ArgumentException if the full path leaves it; for example "..\setup.exe" resolves into
        /// the assembly folder itself and is rejected.
        /// </summary>
        private static string CaminhoDownload(string fileName)
        {
            var pasta = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Downloads"));
            var caminho = Path.GetFullPath(Path.Combine(pasta, fileName));
            // The appended separator keeps a sibling folder such as "DownloadsOld" from passing
            // the prefix test; case is ignored.
            if (!caminho.StartsWith(pasta.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Nome de arquivo inválido.", nameof(fileName));
            }
            return caminho;
        }

        /// <summary>
        /// Records the version of the executable named by the ExeRef setting as the manifest, so
        /// StartDownload can skip a download that is not newer; when that file is absent the
        /// manifest is left as it was.
        /// </summary>
        private void setVersaoAtual()
        {
            var fi = new FileInfo(ConfigurationManager.AppSettings["ExeRef"]);
            
            if (fi.Exists)
            {
                var fileVersion = FileVersionInfo.GetVersionInfo(fi.FullName).FileVersion;
                var versao = new Versao()
                {
                    Id = _id,
                    Tipo = _tipo,
                    Nome = Path.GetFileName(this.NomeCompleto),
                    Numero = RecuperarNumeroVersao(fileVersion),
                    Data = fi.LastWriteTime                                  
                };
                this.salvarManifesto(versao);                
            }
        }

        /// <summary>
        /// Replaces any previous manifest with this single Versao object serialized as JSON.
        /// </summary>
        public void salvarManifesto(Versao versao)
        {
            if (File.Exists(MANIFESTO))
            {
                File.Delete(MANIFESTO);
            }

            File.WriteAllText(MANIFESTO, JsonConvert.SerializeObject(versao));
        }

        public void StartDownload()
        {
            // The download is skipped only when type, id and number all match; a missing or empty
            // manifest, or one for another id or type, always leads to a download.
            if (File.Exists(MANIFESTO))
            {
                var json = File.ReadAllText(MANIFESTO);
                if (!string.IsNullOrEmpty(json))
                {
                    var versao = JsonConvert.DeserializeObject<Versao>(json);
                    if (versao.Tipo == _tipo && versao.Id == _id && versao.Numero >= this.Versao)
                    {
                        this.InstallationComplete?.Invoke(this, new EventArgs());
                        return;
                    }
                }                
            }
            // The thread only starts the asynchronous download and then ends; failures during the
            // transfer reach DownloadComplete through AsyncCompletedEventArgs.Error, and only
            // exceptions thrown while starting it become InstallationComplete.
            var thread = new Thread(delegate ()
            {
                try
                {
                    WebDownload client = new WebDownload();

                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                    client.DownloadFileAsync(Uri, NomeCompleto);                   
                }
                catch (Exception)
                {
                    InstallationComplete?.Invoke(this, new EventArgs());
                }
            });
            thread.Start();
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgress?.Invoke(sender, e);
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadComplete?.Invoke(sender, e);            
        }

        /// <summary>
        /// Expects the installer at NomeCompleto, normally after DownloadComplete; if it is
        /// missing, Process.Start throws, the error is logged, moverArquivo finds nothing to move
        /// and InstallationComplete is still raised.
        /// </summary>
        public void Execute()
        {
            var thread = new Thread(delegate ()
            {               
                try
                {
                    Utils.Log($"Iniciando o instalador: {NomeCompleto}");
                    int exitCode = 0;
                    using (Process p = new Process())
                    {
                        p.StartInfo.FileName = NomeCompleto;
                        p.Start();

                        // Blocks only this worker thread until the installer exits.
                        p.WaitForExit();
                        exitCode = p.ExitCode;
                    }
                    Utils.Log($"Código de saída {exitCode}");
                    // Exit code 0 records the new version so the next StartDownload skips it; code
                    // 1 keeps the installer for a manual run; any other code leaves both manifest
                    // and file untouched.
                    if (exitCode == 0)
                    {
                        this.salvarManifesto(new Versao() { 
                            Id = _id,
                            Tipo = _tipo,
                            Nome = Path.GetFileName(NomeCompleto),
                            Numero = this.Versao,
                            Data = DateTime.Now
                        });

                        if (File.Exists(NomeCompleto))
                        {
                            File.Delete(NomeCompleto);
                        }
                    }
                    else if (exitCode == 1)
                    {
                        this.moverArquivo();
                    }
                }
                catch (Exception ex)
                {
                    Utils.Log(ex);
                    this.moverArquivo();                    
                }
                finally
                {
                    this.InstallationComplete?.Invoke(this, new EventArgs());
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Moves the installer to the user's Personal folder, replacing a file of the same name
        /// there, and shows that path for a manual run; the message box holds the worker thread
        /// until closed.
        /// </summary>
        private void moverArquivo()
        {
            var dest = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                Path.GetFileName(this.NomeCompleto));
            // An installer that is no longer there has nothing to move or run by hand.
            if (!File.Exists(this.NomeCompleto)) return;

            if (File.Exists(dest))
            {
                File.Delete(dest);
            }
            File.Move(this.NomeCompleto, dest);
            MessageBox.Show($"A instalação não foi concluída! Talvez ela tenha sido bloqueada pelo sistema ou antivirus. Para instalar a atualização é necessária a execução manual do arquivo: {dest} ");
        }
    }
}
