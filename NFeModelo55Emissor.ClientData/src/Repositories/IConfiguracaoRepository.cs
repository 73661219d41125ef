/*
 * Defines storage for Configuracao records looked up by their CNPJ string. It can list them all,
 * check existence, save, delete one, or Clear.
 */
using NFeModelo55Emissor.ClientData.Entities;
using System.Collections.Generic;

namespace NFeModelo55Emissor.ClientData.Repositories
{
    public interface IConfiguracaoRepository
    {
        Configuracao Get(string cnpj);
        IReadOnlyCollection<Configuracao> GetAll();
        bool Exists(string cnpj);
        void Set(Configuracao configuracao);
        void Delete(Configuracao configuracao);
        void Clear();
    }
}
