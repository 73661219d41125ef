/*
 * Handlers take a command of type T and return a wrapped U.
 */
namespace NFeModelo55Emissor.Shared.Commands
{
    public interface ICommandHandler<T, U>
         where T : ICommand
    {
        ICommandResult<U> Handle(T command);
    }
}
