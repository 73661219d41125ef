/*
 * Keeps a local record of issued NF-e notes in the ZalvivoNFe table, one row per access key, read
 * and written through Dapper with a new connection per call. That table comes from the schema
 * upgrade pass in SqLiteBaseRepository.SimpleDbConnection and has no key constraint, so Set keeps
 * keys unique by calling Exists before it inserts. After the first save, only the cancellation
 * columns of a row can change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dapper;
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.ClientData.Repositories;

namespace NFeModelo55Emissor.SQLiteRepository.Repositories
{
    public class SqLiteIZalvivoNFeRepository : IZalvivoNFeRepository
    {
        /// <summary>
        /// Verifica se existe NF-e salva com a chave informada
        /// </summary>
        public bool Exists(string chave)
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                // Any nonzero count reads as true; the table itself does not prevent duplicate
                // keys.
                return connection.Query<bool>(@"SELECT COUNT(1) FROM ZalvivoNFe WHERE Chave = @chave", new { chave }).First();
            }
        }

        /// <summary>
        /// Recupera uma NF-e salva
        /// </summary>
        public ZalvivoNFe Get(string cnpj, int numero, int serie)
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                // If several rows share CNPJ, number and series, the first one returned is used;
                // null means none matched.
                return connection.Query<ZalvivoNFe>(@"SELECT * FROM ZalvivoNFe WHERE Cnpj = @cnpj AND Numero = @numero AND Serie = @serie", new { cnpj, numero, serie }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Recupera uma NF-e salva
        /// </summary>
        public ZalvivoNFe Get(string chave)
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                return connection.Query<ZalvivoNFe>(@"SELECT * FROM ZalvivoNFe WHERE Chave = @chave", new { chave}).FirstOrDefault();
            }
        }

        /// <summary>
        /// Recupera todas as NF-es salvas
        /// </summary>
        public IReadOnlyCollection<ZalvivoNFe> GetAll()
        {
            using (var connection = SqLiteBaseRepository.SimpleDbConnection())
            {
                // Built into a list before the connection closes, then wrapped as read-only.
                return new ReadOnlyCollection<ZalvivoNFe>(connection.Query<ZalvivoNFe>(@"SELECT * FROM ZalvivoNFe").ToList());
            }
        }
    
        /// <summary>
        /// Salva uma NF-e
        /// </summary>
        public void Set(ZalvivoNFe nfe)
        {
            // The key identifies the row in every later lookup and update, so a note without one
            // is refused before any database access.
            if (string.IsNullOrEmpty(nfe.Chave))
            {
                throw new ArgumentException("Erro ao gravar os dados da NF-e! Nota fiscal sem chave.");
            }

            if (Exists(nfe.Chave))
            {
                // Saving a known key with no cancellation date does nothing, and other fields such
                // as Protocolo or Destinatario are never rewritten.
                if (nfe.Cancelamento.HasValue)
                {
                    using (var connection = SqLiteBaseRepository.SimpleDbConnection())
                    {
                        connection.Execute(@"UPDATE ZalvivoNFe SET
                                Cancelamento = @Cancelamento,
                                StatusCancelamento = @StatusCancelamento,
                                MotivoCancelamento = @MotivoCancelamento,
                                ProtocoloCancelamento = @ProtocoloCancelamento
                            WHERE Chave = @Chave", nfe);
                    }
                }
            }
            else
            {
                using (var connection = SqLiteBaseRepository.SimpleDbConnection())
                {
                    // All twelve columns are bound from the properties of nfe with the same names.
                    connection.Execute(@"INSERT INTO ZalvivoNFe (Cnpj, Numero, Serie, Destinatario, Emissao, Ambiente, Chave, Protocolo, 
                            Cancelamento, StatusCancelamento, MotivoCancelamento, ProtocoloCancelamento)
                        VALUES (@Cnpj, @Numero, @Serie, @Destinatario, @Emissao, @Ambiente, @Chave, @Protocolo, 
                            @Cancelamento, @StatusCancelamento, @MotivoCancelamento, @ProtocoloCancelamento)", nfe);
                }
            }
        }
    }
}
