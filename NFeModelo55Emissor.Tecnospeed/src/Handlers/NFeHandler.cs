/*
 * Handles the NF-e commands, sending those derived from Integracao through one path in handle<T>:
 * the command's notifications are merged into the handler, Executar runs only if the handler is
 * valid, and an exception is logged and turned into an "Exceção" notification with a default
 * result. Callers read the outcome from the handler's Valid and notifications as well as from the
 * result value. ListarCertificados and ValidarLote are executed directly instead.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeX;
using System;
using System.IO;
using System.Reflection;


namespace NFeModelo55Emissor.Tecnospeed.Handlers
{
    public class NFeHandler : Notifiable,
        ICommandHandler<AssinarNFe, string>,
        ICommandHandler<BaixarNFe, string>,
        ICommandHandler<CancelarNFe, string>,
        ICommandHandler<CarregarNFe, ArquivoNFe>,
        ICommandHandler<ChaveNFe, string>,
        ICommandHandler<ConsultarCadastro,string>,
        ICommandHandler<ConsultarDistribuicaoDFe, string>,
        ICommandHandler<ConsultarNFe, string>,
        ICommandHandler<ConsultarReciboNFe, string>,
        ICommandHandler<EnviarCCe, string>,
        ICommandHandler<EnviarEmailCancelamento, bool>,
        ICommandHandler<EnviarEmailCCe, bool>,
        ICommandHandler<EnviarEmailNFe, bool>,
        ICommandHandler<EnviarEmailNFeAnexo, bool>,
        ICommandHandler<EnviarManifestacaoNFe, string>,
        ICommandHandler<EnviarNFe, string>,
        ICommandHandler<ImprimirCCe, bool>,
        ICommandHandler<ImprimirDanfe, bool>,
        ICommandHandler<InutilizarNFe, string>,
        ICommandHandler<ListarCertificados, string[]>,
        ICommandHandler<ValidarLote, string>
    {
        /// <summary>
        /// Appends one timestamped line to LogErro/&lt;yyyy-MM-dd&gt;/wcf.log beside the entry
        /// assembly, creating the day folder on first use; Configuracao writes to the same file.
        /// </summary>
        private static void Log(string msg)
        {
            var dir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LogErro", DateTime.Today.ToString("yyyy-MM-dd"));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.AppendAllText(Path.Combine(dir, "wcf.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - {msg}{Environment.NewLine}");
        }
        /// <summary>
        /// Message and stack trace become two separate log entries, each with its own timestamp.
        /// </summary>
        private static void Log(Exception e)
        {
            Log(e.Message);
            Log(e.StackTrace);
        }

        private CommandResult<T> handle<T>(Integracao<T> command)
        {
            try
            {
                // Notifications persist on the handler, so once one command fails, every later
                // command handled by the same instance is skipped and returns default(T).
                AddNotifications(command);
                // Validity is checked on the handler after the merge; for string commands an
                // invalid run yields null here, while the commands' own Executar returns an empty
                // string.
                if (Valid) return new CommandResult<T>(command.Executar());
                return new CommandResult<T>(default(T));
            }
            catch (Exception e)
            {
                Log(e);
                // The exception message is exposed under the key "Exceção", while the stack trace
                // goes only to the log file.
                AddNotification("Exceção", e.Message);
                return new CommandResult<T>(default(T));
            }
        }

        public ICommandResult<string> Handle(AssinarNFe command) => handle(command);

        public ICommandResult<string> Handle(BaixarNFe command) => handle(command);

        public ICommandResult<string> Handle(CancelarNFe command) => handle(command);

        public ICommandResult<ArquivoNFe> Handle(CarregarNFe command) => handle(command);
        public ICommandResult<string> Handle(ChaveNFe command) => handle(command);

        public ICommandResult<string> Handle(ConsultarCadastro command) => handle(command);

        public ICommandResult<string> Handle(ConsultarDistribuicaoDFe command) => handle(command);

        public ICommandResult<string> Handle(ConsultarNFe command) => handle(command);

        public ICommandResult<string> Handle(ConsultarReciboNFe command) => handle(command);

        public ICommandResult<string> Handle(EnviarCCe command) => handle(command);

        public ICommandResult<bool> Handle(EnviarEmailCancelamento command) => handle(command);

        public ICommandResult<bool> Handle(EnviarEmailCCe command) => handle(command);

        public ICommandResult<bool> Handle(EnviarEmailNFe command) => handle(command);

        public ICommandResult<bool> Handle(EnviarEmailNFeAnexo command) => handle(command);

        public ICommandResult<string> Handle(EnviarManifestacaoNFe command) => handle(command);

        public ICommandResult<string> Handle(EnviarNFe command) => handle(command);

        public ICommandResult<bool> Handle(ImprimirCCe command) => handle(command);

        public ICommandResult<bool> Handle(ImprimirDanfe command) => handle(command);

        public ICommandResult<string> Handle(InutilizarNFe command) => handle(command);

        /// <summary>
        /// These two calls bypass handle: no notifications are merged, no validity is checked and
        /// exceptions propagate to the caller.
        /// </summary>
        public ICommandResult<string[]> Handle(ListarCertificados command) => new CommandResult<string[]>(command.Executar());
        public ICommandResult<string> Handle(ValidarLote command) => new CommandResult<string>(command.Executar());
    }
}
