/*
 * Emails a cancelled NF-e to a recipient together with the request and reply logs of its
 * cancellation event. The constructor searches the component's log directory for those two files
 * before validation, so a missing file shows up as a notification and Executar then returns false.
 */
using System;
using System.IO;
using System.Linq;
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;

using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class EnviarEmailCancelamento : Integracao<bool>
    {
        private ArquivoNFe _arquivoNFe;
        private string _destinatario;

        public EnviarEmailCancelamento(Configuracao configuracao, string chave, string destinatario)
            : base(configuracao)
        {
            _arquivoNFe = new ArquivoNFe(chave);
            _destinatario = destinatario;
            // Must run after _arquivoNFe is set, because the search pattern uses its key; a log
            // directory that does not exist makes Directory.GetFiles throw during construction.
            _logs = getFiles();

            AddNotifications(_arquivoNFe);
            AddNotifications(new Contract()
                .Requires()
                .IsNotNullOrEmpty(_destinatario, "Destinatario", "Destinatario não informado")
                .IsNotNullOrEmpty(_logs.LogPedido, "LogPedido", "Arquivo de log do pedido de cancelamento não encontrado")
                .IsNotNullOrEmpty(_logs.LogRetorno, "LogRetorno", "Arquivo de log do retorno do cancelamento não encontrado"));
        }

        private Logs _logs;

        private Logs getFiles()
        {
            string logPedido = null;
            string logRetorno = null;
            var files = Directory.GetFiles(SpdNFe.Instance().NFe.DiretorioLog, "*" + _arquivoNFe.Chave + "-can*");

            // With fewer than two matches both paths stay null, and the contract records both as
            // not found.
            if (files.Length >= 2)
            {
                // Sorting then reversing puts names in descending order, so the two
                // highest-sorting matches are used; with three matches the lowest-sorting one is
                // ignored.
                Array.Sort(files);
                Array.Reverse(files);

                foreach (var file in files.Take(2))
                {
                    // A name containing "caneve-ret" is the reply log and the other is the
                    // request; if both or neither match, one path stays null and fails validation.
                    if (file.IndexOf("caneve-ret") > 0)
                    {
                        logRetorno = file;
                    }
                    else
                    {
                        logPedido = file;
                    }
                }
            }
            return new Logs(logPedido, logRetorno);
        }

        private struct Logs
        {
            /// <summary>
            /// Calling this() is needed before a struct constructor can assign auto-properties in
            /// older C#.
            /// </summary>
            public Logs(string logPedido, string logRetorno) : this()
            {
                LogPedido = logPedido;
                LogRetorno = logRetorno;
            }

            public string LogPedido { get; private set; }

            public string LogRetorno { get; private set; }
        }

        internal override bool Executar()
        {
            if (Valid)
            {
                // No exception is caught here, so a failing send propagates to the caller instead
                // of returning false.
                SpdNFe.Instance().NFe.EnviarNotaCanceladaDestinatario(_arquivoNFe.Chave, _logs.LogPedido, _logs.LogRetorno, _destinatario);
                return true;
            }
            return false;
        }
    }
}
