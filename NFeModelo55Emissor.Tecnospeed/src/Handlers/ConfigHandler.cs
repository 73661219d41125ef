/*
 * Runs the email configuration commands: reading builds a ConfiguracaoEmail from the command's
 * fields after Executar, writing reports true once Executar returns, and testing wraps the
 * returned string. Unlike NFeHandler, it collects no notifications, so failures reach the caller
 * as exceptions.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.Shared.ValuesObjects;
using NFeModelo55Emissor.Tecnospeed.Commands;
using System;

namespace NFeModelo55Emissor.Tecnospeed.Handlers
{
    public class ConfigHandler : Notifiable,
        ICommandHandler<LerConfiguracaoEmail, ConfiguracaoEmail>,
        ICommandHandler<GravarConfiguracaoEmail, bool>,
        ICommandHandler<TestarEmailConfig, string>
    {
        public ICommandResult<ConfiguracaoEmail> Handle(LerConfiguracaoEmail command)
        {
            command.Executar();
            return new CommandResult<ConfiguracaoEmail>(new ConfiguracaoEmail(command.Assunto, command.EmailRemetente, command.Mensagem, command.Porta, command.Senha, command.ServidorSmtp, command.Usuario));
        }

        public ICommandResult<bool> Handle(GravarConfiguracaoEmail command)
        {
            try
            {
                command.Executar();
                return new CommandResult<bool>(true);
            }
            catch (Exception)
            {

                // The bare throw rethrows with the original stack trace, so a false result is
                // never returned.
                throw;
            }
        }

        public ICommandResult<string> Handle(TestarEmailConfig command)
        {
            return new CommandResult<string>(command.Executar());
        }
    }
}
