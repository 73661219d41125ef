/*
 * Keeps the key/value rows of the SQLite table Dicionario in an in-memory dictionary behind one
 * shared instance. The table is read once, when Instance first builds the object. Get and GetAll
 * then answer from memory only, while Set writes each change to both the cache and the table.
 */
using Dapper;
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.ClientData.Repositories;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NFeModelo55Emissor.SQLiteRepository.Repositories
{
    public class SqlLiteChaveValorRepository : IChaveValorRepository
    {
        private static SqlLiteChaveValorRepository _instance;

        public static SqlLiteChaveValorRepository Instance()
        {
            if (_instance == null)
            {
                _instance = new SqlLiteChaveValorRepository();
            }

            return _instance;
        }

        Dictionary<string, string> _cache = new Dictionary<string, string>();

        private SqlLiteChaveValorRepository()
        {
            using (var conn = SqLiteBaseRepository.SimpleDbConnection())
            {
                conn.Open();
                var chaveValores = conn.Query<ChaveValor>("SELECT * FROM Dicionario");
                foreach (var chaveValor in chaveValores)
                {
                    // Add throws on a repeated chave, so duplicate keys in the table make
                    // construction fail.
                    _cache.Add(chaveValor.Chave, chaveValor.Valor);
                }
            }
        }

        public string Get(string key)
        {
            if (_cache.ContainsKey(key))
            {
                return _cache[key];
            }

            // A missing key yields an empty string, which callers can't tell from a stored empty
            // value.
            return "";
        }

        public IReadOnlyDictionary<string, string> GetAll()
        {
            // Wraps the live cache rather than copying it, so later Set calls show through the
            // returned view.
            return new ReadOnlyDictionary<string, string>(_cache);
        }


        public void Set(string key, string value)
        {
            // Cache membership decides between UPDATE and INSERT, which relies on the cache
            // matching the table since load.
            if (_cache.ContainsKey(key))
            {
                _cache[key] = value;
                using (var conn = SqLiteBaseRepository.SimpleDbConnection())
                {
                    conn.Open();
                    conn.Execute("UPDATE Dicionario SET valor = @value WHERE chave = @key", new { key, value });
                }
            }
            else
            {
                _cache.Add(key, value);
                using (var conn = SqLiteBaseRepository.SimpleDbConnection())
                {
                    conn.Open();
                    conn.Execute("INSERT INTO Dicionario (chave, valor) VALUES (@key, @value)", new { key, value });
                }
            }
        }
    }
}
