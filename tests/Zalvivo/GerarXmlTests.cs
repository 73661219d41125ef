/*
 * Builds one invoice in memory, serialises it with GerarXml while the thread culture is pt-BR, and
 * reads the result back with ParseDocumentoFiscal. The asserts check both the parsed
 * identification fields and raw element text under the NFe namespace. That catches comma decimals,
 * unpadded codes, and wrong values derived from the totals and instalments.
 */
using NFeModelo55Emissor.Xml.Parse;
using NFeModelo55Emissor.ZalroRen;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Xunit;

namespace NFeModelo55.Tests
{
    public class GerarXmlTests
    {
        [Fact]
        public void GerarXml_builds_an_NFe_that_XmlParse_reads_back_with_dot_decimals()
        {
            var endereco = new Endereco { Logradouro = "RUA A", Bairro = "CENTRO", CMunicipio = 3550308, Municipio = "SAO PAULO", UF = "SP", CEP = "01001-000" };
            var nfe = new InfoNFe
            {
                Identificacao = new Identificacao { UF = "SP", Numero = 123, Serie = 1, Emissao = new DateTime(2020, 5, 4, 10, 0, 0), NaturezaOperacao = "VENDA", Municipio = 3550308 },
                Emitente = new Emitente { CNPJ = "12.345.678/0001-95", Nome = "EMIT", Endereco = endereco },
                Destinatario = new Destinatario { CNPJ = "98.765.432/0001-10", RazaoSocial = "CLIENTE", Endereco = endereco },
                Totais = new Total { ICMS = new ICMSTotal { TotalProdutosServicos = 7.5M, TotalNFe = 100M } },
                Transporte = new Transporte { Modalidade = 9 },
                Cobranca = new Cobranca { Duplicatas = new List<Duplicata> { new Duplicata { Valor = 60M, Vencimento = new DateTime(2020, 6, 4) }, new Duplicata { Valor = 30.5M, Vencimento = new DateTime(2020, 7, 4) } } },
                InformacoesAdicionais = new InformacoesAdicionais { InformacoesContribuinte = "OBS" }
            };
            // The item values agree with each other: 3 × 2.5 = 7.5 for the product total and ICMS
            // base, 7.5 × 18 % = 1.35, and 7.5 × 1.65 % = 0.12375, given as 0.12.
            nfe.Itens.Add(new Item
            {
                Produto = new Produto { Codigo = "1", Descricao = "P", NCM = "1234", CFOP = "5102", Quantidade = 3, ValorUnitario = 2.5M },
                Impostos = new Impostos { Icms = new ICMS { CST = 0, Base = 7.5M, Aliquota = 18, Valor = 1.35M }, IPI = new Imposto { CST = 53 }, PIS = new Imposto { CST = 1, Base = 7.5M, Aliquota = 1.65M, Valor = 0.12M }, Cofins = new Imposto { CST = 7 } }
            });

            // Saves the culture so the finally block restores it even if GerarXml throws, leaving
            // later tests on this thread unaffected.
            var cultura = Thread.CurrentThread.CurrentCulture;
            string xml;
            try
            {
                // pt-BR uses a comma as decimal separator, so the dot decimals asserted below show
                // the writer does not format with the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
                xml = new GerarXml(nfe).GetXml().OuterXml;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }

            var doc = new ParseDocumentoFiscal(xml);
            Assert.Equal(eTipoDocumentoFiscal.Nota, doc.TipoDocFiscal);
            var inf = doc.NFes[0].InfNFe;
            // Expects UF SP as cUF 35 and both CNPJ masks stripped to digits.
            Assert.Equal(new[] { "35", "12345678000195", "1", "123", "CLIENTE", "98765432000110" },
                new[] { inf.CUF, inf.CNPJ, inf.Serie, inf.Numero, inf.Destinatario.Nome, inf.Destinatario.Documento });

            // Queries under infNFe with the parser's namespace manager; a missing node yields
            // null, so the assert fails on the value instead of throwing.
            string Valor(string xpath) => doc.Document.SelectSingleNode("/nfe:NFe/nfe:infNFe/" + xpath, doc.NamespaceManager)?.InnerText;
            // NCM 1234 is expected left-padded with zeros to 8 digits.
            Assert.Equal("00001234", Valor("nfe:det[@nItem='1']/nfe:prod/nfe:NCM"));
            Assert.Equal("7.50", Valor("nfe:det/nfe:prod/nfe:vProd"));
            // Quantity uses four decimals, while money and rates use two.
            Assert.Equal("3.0000", Valor("nfe:det/nfe:prod/nfe:qCom"));
            Assert.Equal("18.00", Valor("nfe:det/nfe:imposto/nfe:ICMS/nfe:ICMS00/nfe:pICMS"));
            // IPI CST 53 and COFINS CST 7 are expected in the non-taxed groups with the CST
            // zero-padded to two digits; PIS CST 1 lands in the rate group.
            Assert.Equal("53", Valor("nfe:det/nfe:imposto/nfe:IPI/nfe:IPINT/nfe:CST"));
            Assert.Equal("1.65", Valor("nfe:det/nfe:imposto/nfe:PIS/nfe:PISAliq/nfe:pPIS"));
            Assert.Equal("07", Valor("nfe:det/nfe:imposto/nfe:COFINS/nfe:COFINSNT/nfe:CST"));
            Assert.Equal("100.00", Valor("nfe:total/nfe:ICMSTot/nfe:vNF"));
            Assert.Equal("9", Valor("nfe:transp/nfe:modFrete"));
            // vDesc 9.50 is TotalNFe 100 less the instalments, 60 + 30.50 = 90.50.
            Assert.Equal("9.50", Valor("nfe:cobr/nfe:fat/nfe:vDesc"));
            // For the second instalment the number is padded to 3 digits, the due date is
            // yyyy-MM-dd and the value has two decimals.
            Assert.Equal("002|2020-07-04|30.50", Valor("nfe:cobr/nfe:dup[2]/nfe:nDup") + "|" + Valor("nfe:cobr/nfe:dup[2]/nfe:dVenc") + "|" + Valor("nfe:cobr/nfe:dup[2]/nfe:vDup"));
            // The payment amount equals the instalment sum, 90.50.
            Assert.Equal("90.50", Valor("nfe:pag/nfe:detPag/nfe:vPag"));
            Assert.Equal("OBS", Valor("nfe:infAdic/nfe:infCpl"));
        }
    }
}
