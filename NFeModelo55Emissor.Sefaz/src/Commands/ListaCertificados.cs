/*
 * Lists the certificates the handler can see and returns its result as is; the handler is static,
 * so every instance shares it.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Shared.Commands;
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeModelo55Emissor.Tecnospeed.Handlers;

namespace NFeModelo55Emissor.Sefaz.Commands {
    public class ListaCertificados : Notifiable, ICommand {
        protected static NFeHandler _tecnohandler = new NFeHandler();

        internal ICommandResult<string[]> Executar() {

            return _tecnohandler.Handle(new ListarCertificados());

        }
    }
}
