/*
 * Contract for entities exposing a read-only identifier of type T.
 */
namespace NFeModelo55Emissor.Shared.Entities
{
    public interface IEntity<T>
    {
        T Id { get; }
    }
}
