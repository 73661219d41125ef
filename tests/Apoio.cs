using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace NFeModelo55.Tests
{
    static class Apoio
    {
        // 005/008 log beside the entry assembly, which is the launcher that hosts the services: the test
        // domain has none, so the launcher's Main runs once here (with no updater set, it only logs that
        // and returns) and becomes it.
        internal static void Hospedar()
        {
            lock (typeof(Apoio))
                if (Assembly.GetEntryAssembly() == null)
                    AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NFeModelo55Deploy.exe"));
        }
    }

    // SMTP listener on 127.0.0.1: answers every command and keeps the envelope and data of each message.
    sealed class SmtpTeste : IDisposable
    {
        readonly TcpListener _ouvinte = new TcpListener(IPAddress.Loopback, 0);
        readonly BlockingCollection<string> _mensagens = new BlockingCollection<string>();
        public int Porta => ((IPEndPoint)_ouvinte.LocalEndpoint).Port;

        public SmtpTeste()
        {
            _ouvinte.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var cliente = _ouvinte.AcceptTcpClient())
                        {
                            var leitor = new StreamReader(cliente.GetStream());
                            var escritor = new StreamWriter(cliente.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                            var mensagem = new StringBuilder();
                            escritor.WriteLine("220 teste");
                            for (var linha = leitor.ReadLine(); linha != null && !linha.StartsWith("QUIT"); linha = leitor.ReadLine())
                            {
                                mensagem.AppendLine(linha);
                                if (linha.StartsWith("DATA"))
                                {
                                    escritor.WriteLine("354 dados");
                                    for (linha = leitor.ReadLine(); linha != "." && linha != null; linha = leitor.ReadLine())
                                        mensagem.AppendLine(linha);
                                    _mensagens.Add(mensagem.ToString());
                                }
                                escritor.WriteLine("250 ok");
                            }
                            escritor.WriteLine("221 fim");
                        }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public string Proxima() => _mensagens.TryTake(out var m, 10000) ? m : "";
        public void Dispose() => _ouvinte.Stop();
    }
}
