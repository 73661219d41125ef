namespace NFeModelo55Emissor.Shared.Commands
{
    /// <summary>
    /// Marker interface with no members; implementers carry only their own data.
    /// </summary>
    public interface ICommand
    {
    }
}
