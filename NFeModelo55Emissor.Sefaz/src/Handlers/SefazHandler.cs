/*
 * Routes each SEFAZ command to its execution and wraps the result in a CommandResult. Most
 * commands go through handle, which merges the command's notifications into this handler and runs
 * Executar only while the handler is Valid. It logs notifications or exceptions and returns
 * default(T) on failure. Sending a batch chains EnvioNFe, repeated ConsultaLote polling and
 * GeraNFe, and a processed receipt query also ends in GeraNFe. Notifications build up on the
 * handler instance, so one left from an earlier command makes later commands invalid too.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Sefaz.Commands;
using System;
using System.Text;

using NFeModelo55Emissor.Shared.Commands;
using System.Reflection;
using System.IO;
using NFeModelo55Emissor.Xml.Parse;
using NFeModelo55Emissor.Sefaz.Entities;
using Inutilizacao = NFeModelo55Emissor.Sefaz.Commands.Inutilizacao;

using System.Threading;

namespace NFeModelo55Emissor.Sefaz.Handlers
{
    public class SefazHandler : Notifiable,
        ICommandHandler<BaixaNFe, string>,
        ICommandHandler<CancelaNFe, string>,
        ICommandHandler<CartaCorrecao, string>,
        ICommandHandler<ConsultaCadastro, string>,
        ICommandHandler<ConsultaRecibo, EnvioEntity>,
        ICommandHandler<EnvioEmailCancelamento, bool>,
        ICommandHandler<EnvioEmailCCe, bool>,
        ICommandHandler<EnvioEmailNFe, bool>,
        ICommandHandler<EnvioNFe, EnvioEntity>,
        ICommandHandler<GeraPdfCCe, string>,
        ICommandHandler<GeraPdfNFe, string>,
        ICommandHandler<Inutilizacao, string>,
        ICommandHandler<ListaCertificados, string[]>,
        ICommandHandler<ValidaLote, string>
    {
        /// <summary>
        /// Appends timestamped lines to wcf.log in one folder per day, LogErro/yyyy-MM-dd beside
        /// the entry assembly, and creates the folder on first use.
        /// </summary>
        private static void Log(string msg)
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                                       "LogErro", DateTime.Today.ToString("yyyy-MM-dd"));

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            File.AppendAllText(Path.Combine(path, "wcf.log"),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - {msg}{Environment.NewLine}");
        }
        /// <summary>
        /// Message and stack trace are written as two separate timestamped entries.
        /// </summary>
        private static void Log(Exception e)
        {
            Log(e.Message);
            Log(e.StackTrace);
        }
        /// <summary>
        /// Polls a sent batch and, once it is Processado, converts it through GeraNFe. An invalid
        /// query returns its status unchanged.
        /// </summary>
        private EnvioEntity consultaLote(ConsultaLote consulta)
        {
            if (consulta.Valid)
            {
                const int tentativas = 15;

                EnvioEntity entity = consulta.EnvioStatus;

                // Polls while the batch is still Enviado or Processando, at most 15 times. The first
                // pass runs at once, and each later one waits 10 s, so the wait is capped near 140
                // s.
                for (int index = 0; (entity.StatusLote == eStatusLote.Enviado || entity.StatusLote == eStatusLote.Processando) && index < tentativas; index++)
                {
                    try
                    {
                        if (index > 0)
                        {
                            Thread.Sleep(10000);
                            Log($"Contando o recibo {entity.Recibo} pela {index + 1}ª vez.");
                        }

                        // If this throws, the previous entity and status are kept, so the loop
                        // goes on and that pass still counts toward the 15.
                        entity = consulta.Executar();
                    }
                    catch (Exception ex)
                    {
                        Log(ex);
                    }
                }

                // On timeout the status can still be Enviado or Processando, and it is returned as
                // it stands.
                if (entity.StatusLote == eStatusLote.Processado)
                {
                    GeraNFe gerar = new GeraNFe(entity);
                    // GeraNFe's notifications are added to the handler, but its Executar result is
                    // used either way.
                    AddNotifications(gerar);

                    entity = gerar.Executar();
                }

                return entity;
            }
            else
            {
                return consulta.EnvioStatus;
            }
        }
        private ICommandResult<T> handle<T>(Sefaz<T> command)
        {
            try
            {
                AddNotifications(command);

                if (Valid)
                {
                    return new CommandResult<T>(command.Executar());
                }
                else
                {
                    foreach (Notification not in Notifications)
                    {
                        // Logs every notification on the handler, including ones left from earlier
                        // commands.
                        Log($"Notificação: {not.Property} = {not.Message}");
                    }
                }
            }
            catch (Exception e)
            {
                Log(e);
            }

            // Reached on any invalid command or exception, so string results come back null and
            // bool results false.
            return new CommandResult<T>(default(T));
        }

        public ICommandResult<string> Handle(BaixaNFe command)
        {
            ICommandResult<string> result = handle(command);
            ParseDocumentoFiscal parse = new ParseDocumentoFiscal(result.Result);

            // Only a distribution reply is unzipped. Its DocZip content is expanded, saved over
            // the raw download file, and the saved result is returned.
            if (parse.TipoDocFiscal == eTipoDocumentoFiscal.Distribuicao)
            {
                UnzipNFe unzip = new UnzipNFe(command.SefazConfig, parse.Distribuicao.DocZip);
                AddNotifications(unzip);

                try
                {
                    string unzipped = unzip.Executar();
                    return new CommandResult<string>(command.Salvar(unzipped));
                }
                catch (Exception e)
                {
                    // If unzipping or saving fails, the raw reply from handle is returned.
                    Log(e);
                }
            }

            return result;
        }
        public ICommandResult<string> Handle(CancelaNFe command) => handle(command);
        public ICommandResult<string> Handle(CartaCorrecao command) => handle(command);
        public ICommandResult<string> Handle(ConsultaCadastro command) => handle(command);
        public ICommandResult<EnvioEntity> Handle(ConsultaRecibo command)
        {
            // Notifications are collected but do not block the query below.
            AddNotifications(command);

            EnvioEntity consulta = command.Executar();

            if (consulta.StatusLote == eStatusLote.Processado)
            {
                GeraNFe gerar = new GeraNFe(consulta);
                AddNotifications(gerar);

                consulta = gerar.Executar();
            }

            return new CommandResult<EnvioEntity>(consulta);
        }
        public ICommandResult<bool> Handle(EnvioEmailCancelamento command) => handle(command);
        public ICommandResult<bool> Handle(EnvioEmailCCe command) => handle(command);
        public ICommandResult<bool> Handle(EnvioEmailNFe command) => handle(command);
        public ICommandResult<EnvioEntity> Handle(EnvioNFe command)
        {
            StringBuilder erro = new StringBuilder();

            // The command's own notifications are taken first, so an invalid batch is not sent.
            AddNotifications(command);
            if (Valid)
            {
                try
                {
                    EnvioEntity lote = command.Executar();
                    // Only what the send raised, since the command had no notification before it.
                    AddNotifications(command);

                    // Polling starts only when the send left the batch in Enviado and no
                    // notification was raised by the send or before it.
                    if (lote.StatusLote == eStatusLote.Enviado && Valid)
                    {
                        // ConsultaLote validation failures are added to the handler, and
                        // consultaLote then returns the batch status unchanged.
                        ConsultaLote consulta = new ConsultaLote(lote);
                        AddNotifications(consulta);

                        lote = consultaLote(consulta);
                    }

                    foreach (Notification not in Notifications)
                    {
                        Log($"Notificação: {not.Property} = {not.Message}");
                    }

                    return new CommandResult<EnvioEntity>(lote);
                }
                catch (Exception e)
                {
                    Log(e);
                    // The exception is recorded as a notification so that its message shows in the
                    // returned Motivo.
                    AddNotification("Exceção", e.Message);
                }
            }

            // Each notification becomes a "Property: Message" line in the Motivo of the Rejeitado
            // entity returned below.
            foreach (Notification not in Notifications)
            {
                Log($"Notificação: {not.Property} = {not.Message}");

                erro.AppendLine($"{not.Property}: {not.Message}");
            }
            return new CommandResult<EnvioEntity>(new EnvioEntity { StatusLote = eStatusLote.Rejeitado, Motivo = erro.ToString() });
        }
        public ICommandResult<string> Handle(GeraPdfCCe command) => handle(command);
        public ICommandResult<string> Handle(GeraPdfNFe command) => handle(command);
        public ICommandResult<string> Handle(Inutilizacao command) => handle(command);
        /// <summary>
        /// Returns the command's own result and skips handle, logging and notification collection.
        /// </summary>
        public ICommandResult<string[]> Handle(ListaCertificados command) => command.Executar();
        public ICommandResult<string> Handle(ValidaLote command)
        {
            try
            {
                return new CommandResult<string>(command.Executar());
            }
            catch (Exception e)
            {
                // An exception's message comes back as the result string, in place of the
                // command's output.
                return new CommandResult<string>(e.Message);
            }
        }
    }
}
