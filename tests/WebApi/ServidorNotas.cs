/*
 * Starts the NotasServer process for tests and tears it down again. The constructor makes the data
 * folder and lets the caller seed it through preparar before anything runs. It then picks a port,
 * launches the server and blocks until a stdout line starts with Ouvindo. Dispose kills the
 * process if it is still running and deletes the folder with its contents.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NFeModelo55.Tests
{
    /// <summary>
    /// Runs stubs/NotasServer (mono NotasServer.exe PORT FOLDER) on a free loopback port over a
    /// temporary data folder.
    /// </summary>
    public sealed class ServidorNotas : IDisposable
    {
        private readonly Process _processo;

        public ServidorNotas(Action<string> preparar)
        {
            Pasta = Path.Combine(Path.GetTempPath(), "notas-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Pasta);
            // Seeding happens before launch, so the files are in place when the server starts.
            preparar(Pasta);
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // before the listener is released.
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            var porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            Url = $"http://127.0.0.1:{porta}";
            var pronto = new ManualResetEventSlim();
            _processo = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{Exe("NotasServer.exe")}\" {porta} \"{Pasta}\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            _processo.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Ouvindo")) pronto.Set(); };
            // Standard error is drained with an empty handler, so its output is read and thrown
            // away.
            _processo.ErrorDataReceived += (s, e) => { };
            _processo.Start();
            _processo.BeginOutputReadLine();
            _processo.BeginErrorReadLine();
            // On timeout the constructor cleans up itself, because a throwing constructor leaves
            // the caller no object to dispose.
            if (!pronto.Wait(TimeSpan.FromSeconds(20)))
            {
                Dispose();
                throw new TimeoutException("NotasServer não iniciou");
            }
        }

        public string Pasta { get; }
        public string Url { get; }

        public static string Exe(string nome) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nome);

        /// <summary>
        /// A minimal unsigned note holding only the series, number, emission date and issuer CNPJ.
        /// </summary>
        public static string Nota(string cnpj, int numero) =>
            "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe versao=\"4.00\"><ide><serie>1</serie>" +
            $"<nNF>{numero}</nNF><dhEmi>2020-03-07T10:00:00-03:00</dhEmi></ide><emit><CNPJ>{cnpj}</CNPJ></emit></infNFe></NFe>";

        public void Dispose()
        {
            if (!_processo.HasExited)
            {
                _processo.Kill();
                _processo.WaitForExit();
            }
            Directory.Delete(Pasta, true);
        }
    }
}
