/*
 * Routes each of the four web API commands down one shared path. If the command is valid, its
 * Executar result is wrapped in a CommandResult; otherwise the default value is wrapped, which is
 * null for arrays and strings and false for bool.
 */
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.WebApiClient.Commands;
using NFeModelo55Emissor.WebApiClient.ValueObjects;

namespace NFeModelo55Emissor.WebApiClient.Handlers
{
    public class WebApiHandler :
        ICommandHandler<ListagemNotas, Pedido[]>,
        ICommandHandler<NFeMidia, string>,
        ICommandHandler<UploadNota, bool>,
        ICommandHandler<ListagemCCe, CCe[]>
    {
        private ICommandResult<T> executarWebApiClient<T>(WebApiClient<T> command)
        {
            // Executar checks Valid again. Callers read the command's Notifications to tell an
            // empty result from a failure.
            if(command.Valid)
            {
                return new CommandResult<T>(command.Executar());
            }
            return new CommandResult<T>(default(T));
        }

        public ICommandResult<Pedido[]> Handle(ListagemNotas command)
        {
            return executarWebApiClient(command);
        }

        public ICommandResult<string> Handle(NFeMidia command)
        {
            return executarWebApiClient(command);
        }

        public ICommandResult<bool> Handle(UploadNota command)
        {
            return executarWebApiClient(command);
        }

        public ICommandResult<CCe[]> Handle(ListagemCCe command)
        {
            return executarWebApiClient(command);
        }
    }
}
