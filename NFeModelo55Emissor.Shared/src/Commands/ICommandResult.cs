/*
 * Read-only access to the value a command handler produced.
 */
namespace NFeModelo55Emissor.Shared.Commands
{
    public interface ICommandResult<T>
    {
        T Result { get; }
    }
}
