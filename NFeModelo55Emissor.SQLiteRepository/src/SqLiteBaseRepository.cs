using System;
using System.Data.SQLite;
using System.IO;

namespace NFeModelo55Emissor.SQLiteRepository
{
    /// <summary>
    /// Owns the location of the SQLite file and hands out connections, creating the file and
    /// applying pending upgrades first.
    /// </summary>
    public class SqLiteBaseRepository
    {
        /// <summary>
        /// Static, so the upgrade pass runs only once per process, on the first connection
        /// requested, and again after Clear.
        /// </summary>
        private static bool _atualizado = false;

        public static string DbFile
        {
            get
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // A single file shared by all users of the machine, under the common application
                // data folder.
                return path + "\\SimpleDb.sqlite";
            }
        }

        /// <summary>
        /// Verifica a existencia do arquivo físico banco de dados SQLite. Cria na inexistencia.
        /// </summary>
        public static SQLiteConnection SimpleDbConnection()
        {
            // The base tables are created only when the file is missing. Upgrades below must then
            // bring an existing file up to date.
            if (!File.Exists(DbFile))
            {
                createDatabase();
            }

            var connection = getConnection();

            if (!_atualizado)
            {
                // The connection is closed again after the upgrades. Callers get it closed, and
                // Dapper opens and closes it per query.
                var versionamento = new SqLiteVersionamento(connection);
                var versao = versionamento.RecuperarVersaoAtual();
                var contagem = versionamento.ContarVersoes();
                // The loop is inclusive of the count because version i is applied from entry i-1.
                // Example: a stored version of 2 with 4 entries runs versions 2, 3 and 4. The
                // stored version itself is applied again, and its error is swallowed.
                for (var i = versao; i <= contagem; i++)
                {
                    versionamento.AtualizarVersao(i);
                }

                _atualizado = true;
            }

            return connection;
        }

        /// <summary>
        /// Limpa o banco de dados
        /// </summary>        
        public static bool Clear()
        {
            try
            {
                // Any failure, such as the file being in use, is reported only as false.
                dropDatabase();
                _atualizado = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Criar tabelas do banco de dados físico SQLite
        /// </summary>        
        private static void createDatabase()
        {
            using (var db = getConnection())
            {
                db.Open();
                // Each statement runs as its own command, in array order.
                foreach (var table in _tables)
                {
                    using (var command = db.CreateCommand())
                    {
                        command.CommandText = table;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Remove o arquivo do banco de dados
        /// </summary>        
        private static void dropDatabase()
        {
            File.Delete(DbFile);
        }

        /// <summary>
        /// Retorna uma conexão com o banco de dados SQLite
        /// </summary>
        private static SQLiteConnection getConnection()
        {
            return new SQLiteConnection("Data Source=" + DbFile);
        }

        /// <summary>
        /// Declaração das tabelas do banco de dados SQLite
        /// </summary>
        private static string[] _tables =
        {
            @"create table Configuracao
            (
                Cnpj                varchar(20) primary key,
                Uf                  varchar(2),
                Usuario             varchar(50) not null,
                Senha               varchar(50) not null,
                Producao            integer not null,
                NomeCertificado     varchar(1024),
                CaminhoCertificado  varchar(1024),
                SenhaCertificado    varchar(50),
                Logotipo            varchar(1024),
                Diretorio           varchar(1024) not null,
                Compactar           integer not null,
                Emails              varchar(1024),
                Autorizacoes        varchar(512)
            )"
        };
    }
}
