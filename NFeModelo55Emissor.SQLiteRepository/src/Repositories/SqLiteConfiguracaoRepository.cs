/*
 * Saves and reads settings for each CNPJ in the Configuracao table of the local SQLite file, using
 * Dapper to map columns to Configuracao properties by name. Every method gets its own connection
 * from SqLiteBaseRepository.SimpleDbConnection and disposes it, so nothing is kept between calls.
 * Set chooses UPDATE or INSERT by calling Exists, after it adjusts the logo path and state code on
 * the object it was given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Dapper;
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.ClientData.Repositories;

namespace NFeModelo55Emissor.SQLiteRepository.Repositories
{
    public class SqLiteConfiguracaoRepository : IConfiguracaoRepository
    {
        /// <summary>
        /// Verifica se o CNPJ tem configuração cadastrada
        /// </summary>
        public bool Exists(string cnpj)
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                // Cnpj is the table's primary key, so the count is 0 or 1 and reads as false or
                // true.
                return connection.Query<bool>(@"SELECT COUNT(1) FROM Configuracao WHERE cnpj = @cnpj", new { cnpj }).First();
            }
        }

        /// <summary>
        /// Retorna a configuração do CNPJ
        /// </summary>
        public Configuracao Get(string cnpj)
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                // FirstOrDefault yields null when the CNPJ has no row.
                return connection.Query<Configuracao>(@"SELECT * FROM Configuracao WHERE cnpj = @cnpj", new { cnpj }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Retorna todas configurações
        /// </summary>
        public IReadOnlyCollection<Configuracao> GetAll()
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                // The list is built before the connection is disposed, then wrapped so callers
                // cannot add or remove items.
                return new ReadOnlyCollection<Configuracao>(connection.Query<Configuracao>(@"SELECT * FROM Configuracao").ToList());
            }
        }

        /// <summary>
        /// Cria ou atualiza as configurações
        /// </summary>
        public void Set(Configuracao configuracao)
        {
            var extensoesPermitidas = new[]
            {
                ".jpg",
                ".png",
                ".bmp"
            };

            // Path.GetExtension keeps the dot and the comparison ignores case, so "logo.PNG" is
            // kept while "logo.gif" or a path with no extension is cleared, on the caller's own
            // object.
            if (!string.IsNullOrEmpty(configuracao.Logotipo) && !extensoesPermitidas.Contains(Path.GetExtension(configuracao.Logotipo), StringComparer.OrdinalIgnoreCase))
            {
                configuracao.Logotipo = "";
            }

            if (!string.IsNullOrEmpty(configuracao.Uf))
            {
                // Adjusts the state code, e.g. "sp" becomes "SP"; null or empty values are left
                // alone.
                configuracao.Uf = configuracao.Uf.ToUpper();
            }

            if (Exists(configuracao.Cnpj))
            {
                using (var connection = SqLiteBaseRepository.SimpleDbConnection())
                {
                    // FiltroSeries is not in the initial table declaration and exists only after
                    // the upgrade pass that SimpleDbConnection runs. Rows are matched by Cnpj, so
                    // the key never changes here; AlterarCnpj does that.
                    connection.Execute(@"UPDATE Configuracao SET
                            Uf = @Uf, Usuario = @Usuario, Senha = @Senha, Producao = @Producao, 
                            NomeCertificado = @NomeCertificado, CaminhoCertificado = @CaminhoCertificado, 
                            SenhaCertificado = @SenhaCertificado, Logotipo = @Logotipo, Diretorio = @Diretorio, 
                            Compactar = @Compactar, Emails = @Emails, Autorizacoes = @Autorizacoes, 
                            FiltroSeries = @FiltroSeries
                        WHERE cnpj = @Cnpj", configuracao);
                }
            }
            else
            {
                using (var connection = SqLiteBaseRepository.SimpleDbConnection())
                {
                    connection.Execute(@"INSERT INTO Configuracao (Cnpj, Uf, Usuario, Senha, Producao, NomeCertificado, CaminhoCertificado, SenhaCertificado, Logotipo, Diretorio, Compactar, Emails, Autorizacoes, FiltroSeries)
                        VALUES (@Cnpj, @Uf, @Usuario, @Senha, @Producao, @NomeCertificado, @CaminhoCertificado, @SenhaCertificado, @Logotipo, @Diretorio, @Compactar, @Emails, @Autorizacoes, @FiltroSeries)", configuracao);
                }
            }
        }

        /// <summary>
        /// Remove a configuração do CNPJ
        /// </summary>
        public void Delete(Configuracao configuracao)
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                // A row is removed only if directory, user and password also match the stored
                // values; any mismatch deletes nothing and raises no error.
                connection.Execute(@"DELETE FROM Configuracao WHERE cnpj = @Cnpj AND Diretorio = @Diretorio AND Usuario = @Usuario AND Senha = @Senha", configuracao);
            }
        }

        /// <summary>
        /// Remove todas as configurações
        /// </summary>
        public void Clear()
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                // Empties the table but keeps it, unlike SqLiteBaseRepository.Clear, which deletes
                // the database file.
                connection.Execute(@"DELETE FROM Configuracao");
            }
        }

        /// <summary>
        /// Atualiza o cnpj da empresa
        /// </summary>
        public void AlterarCnpj(string original, string novo)
        {
            if (!string.IsNullOrEmpty(original) && !string.IsNullOrEmpty(novo))
            {
                using (var connection = SqLiteBaseRepository.SimpleDbConnection())
                {
                    // Runs only when both values are non-empty; because Cnpj is the primary key,
                    // it fails if novo already has a row.
                    connection.Execute(@"UPDATE Configuracao SET cnpj = @novo WHERE cnpj = @original", new { original, novo });
                }
            }
        }
    }
}
