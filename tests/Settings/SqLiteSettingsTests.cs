/*
 * Runs the SQLite repositories against the real database file, which the static constructor
 * deletes first so the version upgrades apply to a new file. The configuration test walks one
 * record through save, read, update, CNPJ rename, delete and clear. It then drops the file again
 * and checks that the next writes work on the recreated one. The note repository is checked for
 * how it matches records on save and lookup, and the key-value store for what a second instance
 * reads.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.SQLiteRepository;
using NFeModelo55Emissor.SQLiteRepository.Repositories;
using Xunit;

namespace NFeModelo55.Tests
{
    // The db file path is fixed by SqLiteBaseRepository (common application data folder), so the
    // tests start from a new file there and let the upgrades run again on it.
    public class SqLiteSettingsTests
    {
        static SqLiteSettingsTests()
        {
            // Clear drops the file, and the first connection afterwards rebuilds the tables.
            SqLiteBaseRepository.Clear();
        }

        private static Configuracao Config(string cnpj)
        {
            // The lower-case Uf and the .gif logo are given on purpose; reading back shows how
            // each is stored.
            var c = new Configuracao { Cnpj = cnpj, Uf = "sp", Usuario = "user", Producao = true, Logotipo = "/tmp/logo.gif", Diretorio = "/tmp/nfe", Compactar = true, FiltroSeries = "1,2" };
            c.SetSenha("senha");
            c.SetSenhaCertificado("çertificado-senha-longa-123456789");
            return c;
        }

        [Fact]
        public void ConfiguracaoSalvaLeListaRenomeiaApagaELimpa()
        {
            var repo = new SqLiteConfiguracaoRepository();
            repo.Set(Config("111"));

            using (var conn = SqLiteBaseRepository.SimpleDbConnection())
            {
                conn.Open();
                // After the upgrades, the Versao table holds 4.
                Assert.Equal(4L, Convert.ToInt64(new SQLiteCommand("SELECT numero FROM Versao", conn).ExecuteScalar()));
            }

            var lida = repo.Get("111");
            // Uf comes back upper-cased and the .gif logo as empty, while the .PNG logo set below
            // is kept.
            Assert.Equal("SP", lida.Uf);
            Assert.Equal("", lida.Logotipo);
            Assert.Equal("1,2", lida.FiltroSeries);
            Assert.True(lida.Producao && lida.Compactar);
            Assert.Equal("senha", lida.GetSenha());
            Assert.Equal("çertificado-senha-longa-123456789", lida.GetSenhaCertificado());

            lida.Diretorio = "/tmp/outro";
            lida.Logotipo = "/tmp/logo.PNG";
            repo.Set(lida);
            Assert.Equal("/tmp/outro", repo.Get("111").Diretorio);
            Assert.Equal("/tmp/logo.PNG", repo.Get("111").Logotipo);
            Assert.Single(repo.GetAll());

            // AlterarCnpj moves the record and leaves nothing under the old CNPJ.
            repo.AlterarCnpj("111", "222");
            Assert.False(repo.Exists("111"));
            var renomeada = repo.Get("222");

            renomeada.Senha = "outra";
            // Delete with a changed Senha leaves the row in place. Only the unchanged record read
            // back removes it.
            repo.Delete(renomeada);
            Assert.True(repo.Exists("222"));
            repo.Delete(repo.Get("222"));
            Assert.False(repo.Exists("222"));

            repo.Set(Config("333"));
            repo.Set(Config("444"));
            Assert.Equal(2, repo.GetAll().Count);
            repo.Clear();
            Assert.Empty(repo.GetAll());

            // "Apagar todas" drops the file; the next connection upgrades the new one again.
            Assert.True(SqLiteBaseRepository.Clear());
            // After the drop, both repositories write to the recreated file, and the FiltroSeries
            // column exists again.
            repo.Set(Config("555"));
            SqlLiteChaveValorRepository.Instance().Set("apagada", "sim");
            Assert.Equal("1,2", repo.Get("555").FiltroSeries);
        }

        [Fact]
        public void ZalvivoNFeSalvaBuscaECancela()
        {
            var repo = new SqLiteIZalvivoNFeRepository();
            // A note with only a CNPJ is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => repo.Set(new ZalvivoNFe { Cnpj = "111" }));

            var emissao = new DateTime(2024, 5, 6, 7, 8, 9);
            repo.Set(new ZalvivoNFe { Cnpj = "111", Numero = 10, Serie = 1, Destinatario = "Fulano", Emissao = emissao, Ambiente = 2, Chave = "K1", Protocolo = "P1" });
            repo.Set(new ZalvivoNFe { Cnpj = "111", Numero = 11, Serie = 1, Chave = "K2" });

            var nota = repo.Get("111", 10, 1);
            Assert.Equal("K1", nota.Chave);
            Assert.Equal(emissao, nota.Emissao);
            Assert.Null(nota.Cancelamento);
            // Lookup is by CNPJ, number and series, so a different series finds nothing.
            Assert.Null(repo.Get("111", 10, 2));

            nota.Numero = 99;
            nota.Cancelamento = emissao.AddDays(1);
            nota.StatusCancelamento = "135";
            nota.MotivoCancelamento = "Erro";
            nota.ProtocoloCancelamento = "PC";
            // Saving a note whose key already exists updates the cancellation fields but keeps the
            // stored number, 10 rather than 99.
            repo.Set(nota);

            var cancelada = repo.Get("K1");
            Assert.Equal(10, cancelada.Numero);
            Assert.Equal(emissao.AddDays(1), cancelada.Cancelamento);
            Assert.Equal("135", cancelada.StatusCancelamento);
            Assert.Equal("PC", cancelada.ProtocoloCancelamento);
            Assert.Null(repo.Get("K2").Cancelamento);
        }

        [Fact]
        public void ChaveValorMantidoEntreInstancias()
        {
            var repo = SqlLiteChaveValorRepository.Instance();
            repo.Set("serie", "1");
            repo.Set("serie", "2");
            repo.Set("uf", "SP");

            // A second instance, built through the non-public constructor, still sees the values,
            // so they live in the database rather than in the singleton. The second Set replaced
            // the first, and a missing key reads as empty text.
            var nova = (SqlLiteChaveValorRepository)Activator.CreateInstance(typeof(SqlLiteChaveValorRepository), true);
            Assert.Equal("2", nova.Get("serie"));
            Assert.Equal("SP", nova.GetAll()["uf"]);
            Assert.Equal("", nova.Get("ausente"));
        }
    }
}
