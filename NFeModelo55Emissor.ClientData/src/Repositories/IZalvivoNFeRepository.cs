/*
 * Defines storage for ZalvivoNFe records, read by CNPJ, number and series or by Chave. It can also
 * list them, check existence by Chave, and save.
 */
using NFeModelo55Emissor.ClientData.Entities;
using System.Collections.Generic;

namespace NFeModelo55Emissor.ClientData.Repositories
{
    public interface IZalvivoNFeRepository
    {
        ZalvivoNFe Get(string cnpj, int numero, int serie);
        ZalvivoNFe Get(string chave);
        IReadOnlyCollection<ZalvivoNFe> GetAll();
        bool Exists(string chave);
        void Set(ZalvivoNFe nfe);
    }
}
