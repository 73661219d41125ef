using System;
using System.Data.SQLite;
using System.Linq;
using Dapper;

namespace NFeModelo55Emissor.SQLiteRepository
{
    /// <summary>
    /// Applies numbered schema upgrades and records the last one applied in the single-row Versao
    /// table.
    /// </summary>
    internal class SqLiteVersionamento
    {
        public SqLiteVersionamento(SQLiteConnection connection)
        {
            Connection = connection;
        }

        public SQLiteConnection Connection { get; private set; }

        public int RecuperarVersaoAtual()
        {
            Connection.Open();
            try
            {
                // Single throws unless Versao has exactly one row. A missing table also lands in
                // the catch.
                return Connection.Query<int>("SELECT numero FROM Versao").Single();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // This runs only on a first pass, so the table is created with version 0 and 1 is
                // returned so that every upgrade runs.
                Connection.Execute("create table Versao(numero integer not null)");
                Connection.Execute("INSERT INTO Versao (numero) VALUES (@numero)", new { numero = 0 });
            }
            finally
            {
                Connection.Close();
            }

            return 1;
        }

        public int ContarVersoes()
        {
            return _atualizacoes.Length;
        }

        public void AtualizarVersao(int versao)
        {
            Connection.Open();
            try
            {
                // Executa a atualização do banco de dados
                Connection.Execute(_atualizacoes[versao - 1]);

                // Atualiza a versão do banco de dados
                Connection.Execute("UPDATE Versao SET numero = @numero", new { numero = versao });
            }
            catch (Exception ex)
            {
                // Apenas informa que a versão já foi atualizada
                Console.WriteLine(ex.Message);
            }
            finally
            {
                Connection.Close();
            }
        }

        /// <summary>
        /// Declaração das atualizações do banco de dados SQLite
        /// </summary>
        private static string[] _atualizacoes =
        {
            "",
            // Atualização do banco de dados para a versão 2
            "alter table Configuracao add column FiltroSeries varchar(50);",
            // Atualização do banco de dados para a versão 3
            "create table Dicionario (chave varchar(256) primary key, valor varchar(1024))",
            // Atualização do banco de dados para a versão 4
            @"create table ZalvivoNFe(
                Cnpj                    varchar(20),
                Numero                  integer,
                Serie                   integer,
                Destinatario            varchar(256),
                Emissao                 Datetime,
                Ambiente                integer,
                Chave                   varchar(64),
                Protocolo               varchar(64),
                Cancelamento            Datetime,
                StatusCancelamento      varchar(3),
                MotivoCancelamento      varchar(128),
                ProtocoloCancelamento   varchar(64)
            )"
        };
    }
}
