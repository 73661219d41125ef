using NFeModelo55Update.Classes;
using System.IO;
using System.Threading;

namespace NFeModelo55Update
{
    internal static class Program
    {
        static void Main()
        {
            var fim = new ManualResetEvent(false);
            var verifica = new VerificaAtualizacao();
            // Empty Arquivo means no update, and Main returns at once.
            if (!string.IsNullOrEmpty(verifica.Arquivo))
            {
                var baixa = new BaixaAtualizacao(verifica.Arquivo, verifica.Versao);
                // The target folder must exist before the download writes into it.
                Directory.CreateDirectory(Path.GetDirectoryName(baixa.NomeCompleto));
                baixa.DownloadComplete += (s, e) =>
                {
                    if (e.Error == null)
                    {
                        baixa.Execute();
                    }
                    else
                    {
                        // A failed download releases the wait, so the program ends without
                        // installing.
                        fim.Set();
                    }
                };
                baixa.InstallationComplete += (s, e) => fim.Set();
                baixa.StartDownload();
                // Waits with no timeout, until the download fails or installation completes.
                fim.WaitOne();
            }
        }
    }
}
