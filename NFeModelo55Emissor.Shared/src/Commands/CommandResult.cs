/*
 * Wraps a handler's return value; the parameterless constructor leaves Result at T's default.
 */
namespace NFeModelo55Emissor.Shared.Commands
{
    public class CommandResult<T> : ICommandResult<T>
    {
        public CommandResult()
        {
        }

        public CommandResult(T result)
        {
            Result = result;
        }

        public T Result { get; private set; }
    }
}
