/*
 * Defines a string key-value store. It can read one key, read all entries as a read-only
 * dictionary, or write a value.
 */
using NFeModelo55Emissor.ClientData.Entities;
using System.Collections.Generic;

namespace NFeModelo55Emissor.ClientData.Repositories
{
    public interface IChaveValorRepository
    {
        IReadOnlyDictionary<string, string> GetAll();
        string Get(string key);
        void Set(string key, string value);
    }
}
