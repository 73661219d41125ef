/*
 * Writes ARQ_CLI, ARQ_PRO and ARQ_TOT tables with DbfEscritor into a fresh temp folder and runs
 * ImportacaoNFe over them. The first test checks the imported note field by field, then the XML
 * from GerarXmls. The theory leaves note 1 out of one table at a time and expects the import to
 * fail naming that table. Row builders accept a leading "*", which DbfEscritor writes as a deleted
 * record.
 */
using NFeModelo55Emissor.Xml.Parse;
using NFeModelo55Emissor.Zalvivo;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace NFeModelo55.Tests
{
    public class ImportacaoNFeTests
    {
        static readonly string[] CamposCli = { "NF", "DATANF", "NATOP", "TPNF", "FINNFE", "TPEMIS", "PROCEMI", "NOME", "CNPJ", "ENDERECO", "BAIRRO", "CEP", "CODCID", "CIDADE", "UF" };
        static readonly string[] CamposPro = { "NF", "PRODUTO", "DESCRICAO", "CLASF", "CFOP", "UNID", "QTDE", "PRECO", "ST", "ORIGEM", "MODBC", "ALIQ", "VBC_ICM", "VRICMP", "CSTIPI", "CODPIS", "ALPIS", "VBC_PIS", "VRPIS", "CODCOFINS" };
        static readonly string[] CamposTot = { "NF", "BASEICM", "VRICM", "VRTPRO", "VRFRETE", "VRTNF", "MFRETE", "TRANSPORT", "QTDVOL", "VENCTO1", "VRPAR1", "VENCTO2", "VRPAR2", "VENCTO3", "VRPAR3", "INFAD1" };

        /// <summary>
        /// Values follow CamposCli order; prefixo is only ever empty or "*", prepended to mark the
        /// row deleted.
        /// </summary>
        static object[] Cli(int nf, params object[] prefixo) => prefixo.Concat(new object[] { nf, new DateTime(2020, 5, 4), "VENDA", 1, 1, 1, 0, "JOÃO LTDA", "98.765.432/0001-10", "RUA B", "CENTRO", "01001000", "3550308", "SAO PAULO", "SP" }).ToArray();
        /// <summary>
        /// Each item is 2 × 10.50 = 21, which is also its ICMS and PIS base; 21 × 18 % = 3.78, and
        /// 21 × 1.65 % = 0.3465, given as 0.35.
        /// </summary>
        static object[] Pro(int nf, int codigo, params object[] prefixo) => prefixo.Concat(new object[] { nf, codigo, "PROD " + codigo, "1234", "5102", "UN", 2M, 10.5M, "00", 0M, 3M, 18M, 21M, 3.78M, "53", "01", 1.65M, 21M, 0.35M, "07" }).ToArray();
        /// <summary>
        /// These totals match three items: 3 × 21 = 63, 3 × 3.78 = 11.34 and 63 + 10 freight = 73.
        /// The blank second due date carries 0, and the other instalments give 40 + 33 = 73.
        /// </summary>
        static object[] Tot(int nf) => new object[] { nf, 63M, 11.34M, 63M, 10M, 73M, "0", "TRANSP X", 4M, new DateTime(2020, 6, 4), 40M, DateTime.MinValue, 0M, new DateTime(2020, 7, 4), 33M, "OBS" };

        static string Pasta(object[][] cli, object[][] pro, object[][] tot)
        {
            // A GUID name stops separate runs from sharing tables.
            var pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            DbfEscritor.Escrever(Path.Combine(pasta, "ARQ_CLI.DBF"), CamposCli, cli);
            DbfEscritor.Escrever(Path.Combine(pasta, "ARQ_PRO.DBF"), CamposPro, pro);
            DbfEscritor.Escrever(Path.Combine(pasta, "ARQ_TOT.DBF"), CamposTot, tot);
            return pasta;
        }

        static ImportacaoNFe Importacao(string pasta) => new ImportacaoNFe(pasta, 1, "12345678000195", "111", "EMIT", "RUA A", "1", "", "CENTRO", "01001000", "1100000000", 3550308, "SAO PAULO", 2M, "SP");

        [Fact]
        public void Importar_reads_the_DBF_files_into_notes_and_GerarXmls_gives_their_XML()
        {
            // Deleted records: a note 9 without totals and a fourth item of note 1 must be skipped.
            var pasta = Pasta(new[] { Cli(1), Cli(9, "*") }, new[] { Pro(1, 10), Pro(1, 11, "*"), Pro(1, 12), Pro(1, 13) }, new[] { Tot(1) });
            var imp = Importacao(pasta);
            imp.Importar();

            // Deleted note 9 has no totals; since a missing record throws, as the theory shows, a
            // single note here means deleted rows are skipped.
            var nota = imp.Notas.Single();
            Assert.Equal(new DateTime(2020, 5, 4), nota.Identificacao.Emissao);
            Assert.Equal("JOÃO LTDA|98765432000110|3550308", nota.Destinatario.RazaoSocial + "|" + nota.Destinatario.CNPJ + "|" + nota.Destinatario.Endereco.CMunicipio);
            Assert.Equal(new[] { "10", "12", "13" }, nota.Itens.Select(i => i.Produto.Codigo));
            // Freight of 10 is split over three items: 3.33 each leaves 0.01, which is expected on
            // the first, giving 3.34.
            Assert.Equal(new[] { 3.34M, 3.33M, 3.33M }, nota.Itens.Select(i => i.Produto.Frete));
            var item = nota.Itens[0];
            // MODBC 3 is expected as the ICMS Modalidade; the next assert expects the text CSTs
            // 53, 01 and 07 as integers.
            Assert.Equal(new[] { 2M, 10.5M, 3M, 18M, 21M, 3.78M }, new[] { item.Produto.Quantidade, item.Produto.ValorUnitario, item.Impostos.Icms.Modalidade, item.Impostos.Icms.Aliquota, item.Impostos.Icms.Base, item.Impostos.Icms.Valor });
            Assert.Equal(new[] { 53, 1, 7 }, new[] { item.Impostos.IPI.CST, item.Impostos.PIS.CST, item.Impostos.Cofins.CST });
            Assert.Equal(0.35M, item.Impostos.PIS.Valor);
            Assert.Equal(1.26M, nota.Totais.ICMS.ValorFCP);
            // The blank VENCTO2 with a value of 0 is expected to be dropped, leaving two
            // instalments.
            Assert.Equal(new[] { new DateTime(2020, 6, 4), new DateTime(2020, 7, 4) }, nota.Cobranca.Duplicatas.Select(d => d.Vencimento));
            Assert.Equal(new[] { 40M, 33M }, nota.Cobranca.Duplicatas.Select(d => d.Valor));
            Assert.Equal("TRANSP X|4", nota.Transporte.Transportador.Nome + "|" + nota.Transporte.Volumes[0].Quantidade);

            var doc = new ParseDocumentoFiscal(imp.GerarXmls().Single());
            Assert.Equal(eTipoDocumentoFiscal.Nota, doc.TipoDocFiscal);
            Assert.Equal("1|JOÃO LTDA", doc.NFes[0].InfNFe.Numero + "|" + doc.NFes[0].InfNFe.Destinatario.Nome);
            Assert.Equal(3, doc.Document.GetElementsByTagName("det").Count);
            // The XML carries the first item's 3.34 freight.
            Assert.Equal("3.34", doc.Document.GetElementsByTagName("vFrete")[0].InnerText);
        }

        [Theory]
        [InlineData("ARQ_CLI")]
        [InlineData("ARQ_TOT")]
        [InlineData("ARQ_PRO")]
        public void Importar_fails_when_a_file_has_no_record_for_the_note(string arquivo)
        {
            // Each case leaves note 1 out of one table: ARQ_CLI has no rows at all, while ARQ_PRO
            // or ARQ_TOT holds only note 2.
            var pasta = Pasta(arquivo == "ARQ_CLI" ? new object[0][] : new[] { Cli(1) },
                arquivo == "ARQ_PRO" ? new[] { Pro(2, 10) } : new[] { Pro(1, 10) },
                arquivo == "ARQ_TOT" ? new[] { Tot(2) } : new[] { Tot(1) });
            var ex = Assert.Throws<ArgumentException>(() => Importacao(pasta).Importar());
            // The message must name the table that lacked the record.
            Assert.Contains(arquivo, ex.Message);
        }
    }
}
