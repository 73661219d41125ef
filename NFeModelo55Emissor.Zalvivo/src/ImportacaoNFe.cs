using NFeModelo55Emissor.ZalvivoData.DbfRepositories;
using NFeModelo55Emissor.ZalvivoData.Entities;
using NFeModelo55Emissor.ZalroRen;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NFeModelo55Emissor.Zalvivo
{
    public class ImportacaoNFe
    {
        /// <summary>
        /// Construtor da classe de importação das notas
        /// </summary>
        /// <param name="diretorio">Diretório onde estão os arquivos .DBF a serem importados.</param>
        /// <param name="serie">Número de série das notas do emitente</param>
        /// <param name="cnpj">CNPJ do emitente</param>
        /// <param name="ie">Inscrição estadual do emitente</param>
        /// <param name="nome">Nome/Razão social do emitente</param>
        /// <param name="logradouro">Avenida/Rua do emitente</param>
        /// <param name="numero">Número no logradouro do emitente</param>
        /// <param name="complemento">Informações complementares do local do emitente</param>
        /// <param name="bairro">Bairro do emitente</param>
        /// <param name="cep">CEP do emitente</param>
        /// <param name="telefone">Telefone do emitente</param>
        /// <param name="municipio">Código do município no IBGE do emitente</param>
        /// <param name="cidade">Nome da cidade do emitente</param>
        /// <param name="aliquotaFCP">Aliquota do FCP do emitente (para Tocantins)</param>
        /// <param name="uf">Estado do emitente</param>
        /// <param name="versao">Versão do layout da NFe segudo o portal nacional do SPED</param>
        /// <param name="ambiente">Código do Ambiente (1-Produção/2-Homologação)</param>
        public ImportacaoNFe(string diretorio, int serie, string cnpj, string ie, string nome, string logradouro, string numero, string complemento, string bairro, string cep, string telefone, int municipio, string cidade, decimal aliquotaFCP,
            string uf, string versao = "4.00", int ambiente = 2)
        {
            Diretorio = diretorio;
            Serie = serie;
            Cnpj = cnpj;
            IE = ie;
            Nome = nome;
            Logradouro = logradouro;
            Numero = numero;
            Complemento = complemento;
            Bairro = bairro;
            Cep = cep;
            Telefone = telefone;
            Municipio = municipio;
            Cidade = cidade;
            AliquotaFCP = aliquotaFCP;
            UF = uf;
            Ambiente = ambiente;
            Versao = versao;
        }

        /// <summary>
        /// A new Emitente is built for each note, so notes don't share one instance.
        /// </summary>
        private Emitente gerarEmitente()
        {
            return new Emitente
            {
                CNPJ = Cnpj,
                IE = IE,
                CRT = 3,
                Fantasia = Nome,
                Nome = Nome,
                Endereco = new Endereco
                {
                    Bairro = Bairro,
                    CEP = Cep,
                    CMunicipio = Municipio,
                    Municipio = Cidade,
                    Logradouro = Logradouro,
                    Numero = Numero,
                    Complemento = Complemento,
                    UF = UF,
                    Telefone = Telefone
                }
            };
        }

        /// <summary>
        /// Diretório onde está o(s) arquivo(s) .DBF a serem importados
        /// </summary>
        public string Diretorio { get; private set; }
        /// <summary>
        /// Número de série das notas do emitente
        /// </summary>
        public int Serie { get; private set; }
        /// <summary>
        /// CNPJ do emitente
        /// </summary>
        public string Cnpj { get; private set; }
        /// <summary>
        /// Inscrição estadual do emitente
        /// </summary>
        public string IE { get; private set; }
        /// <summary>
        /// Nome/Razão social do emitente
        /// </summary>
        public string Nome { get; private set; }
        /// <summary>
        /// Avenida/Rua do local do emitente
        /// </summary>
        public string Logradouro { get; private set; }
        /// <summary>
        /// Número no logradouro do emitente
        /// </summary>
        public string Numero { get; private set; }
        /// <summary>
        /// Informações complementares do local do emitente
        /// </summary>
        public string Complemento { get; private set; }
        /// <summary>
        /// Bairro do emitente
        /// </summary>
        public string Bairro { get; private set; }
        /// <summary>
        /// CEP do emitente
        /// </summary>
        public string Cep { get; private set; }
        /// <summary>
        /// Telefone do emitente
        /// </summary>
        public string Telefone { get; private set; }
        /// <summary>
        /// Cidade do emitente
        /// </summary>
        public string Cidade { get; private set; }
        /// <summary>
        /// Código do município do emitente no IBGE
        /// </summary>
        public int Municipio { get; private set; }
        /// <summary>
        /// Aliquota do FCP (Fundo de Combate a Pobreza), item particular do Tocantins
        /// </summary>
        public decimal AliquotaFCP { get; set; }
        /// <summary>
        /// Estado do emitente
        /// </summary>
        public string UF { get; private set; }
        /// <summary>
        /// Código do Ambiente (1-Produção/2-Homologação)
        /// </summary>
        public int Ambiente { get; private set; }
        /// <summary>
        /// Versão do layout da NFe segudo o portal nacional do SPED
        /// </summary>
        public string Versao { get; private set; }
        /// <summary>
        /// Lista das notas importadas dos arquivos DBF
        /// </summary>
        public IReadOnlyCollection<InfoNFe> Notas => new ReadOnlyCollection<InfoNFe>(_infoNFes);
        private List<InfoNFe> _infoNFes = new List<InfoNFe>();

        /// <summary>
        /// Importa arquivos .DBF para a lista de notas que será emitida
        /// </summary>
        public void Importar()
        {
            // The previous import is discarded first, so calling Importar again never accumulates
            // notes. If an exception is thrown partway, the list keeps only the notes finished
            // before it.
            _infoNFes.Clear();
            var arqCli = lerArquivos(new ARQ_CLIRepository(Diretorio)); // Cabeçalho
            var arqPro = lerArquivos(new ARQ_PRORepository(Diretorio)); // Produtos
            var arqTot = lerArquivos(new ARQ_TOTRepository(Diretorio)); // TOT

            // An empty ARQ_CLI stops the import before any note is built. Empty ARQ_PRO or ARQ_TOT
            // files surface per note in the checks below.
            if (arqCli.Count() == 0)
                throw new ArgumentException("Arquivo 'ARQ_CLI' não possui nenhum registro!");

            // Each ARQ_CLI record is one note. Its NF number is the key that joins it to ARQ_TOT
            // and ARQ_PRO.
            foreach (var dest in arqCli)
            {
                // Only the first ARQ_TOT record for the note number is used; any later record with
                // the same NF is ignored.
                var tot = arqTot.Where(t => t.NF == dest.NF).FirstOrDefault();
                if (tot == null)
                    throw new ArgumentException($"Não existe registro em 'ARQ_TOT' para a nota {dest.NF}!");

                // Each note needs at least one product line. This also keeps the freight split in
                // totalizarNFe from dividing by zero and from calling First on an empty list.
                if (!arqPro.Any(p => p.NF == dest.NF))
                    throw new ArgumentException($"Não existem registros em 'ARQ_PRO' para a nota {dest.NF}!");

                var nfe = new InfoNFe
                {
                    Identificacao = gerarIdentificacao(dest),
                    Emitente = gerarEmitente(),
                    Destinatario = gerarDestinatario(dest),
                    Totais = gerarTotais(tot),
                    Cobranca = gerarCobranca(tot),
                    Transporte = gerarTransporte(tot),
                    InformacoesAdicionais = new InformacoesAdicionais
                    {
                        InformacoesContribuinte = $"{tot.INFAD1};{tot.INFAD2}"
                    }
                };

                // The items keep the order of the ARQ_PRO records for this NF.
                foreach (var prod in arqPro.Where(p => p.NF == dest.NF))
                {
                    nfe.Itens.Add(new Item
                    {
                        Produto = gerarProduto(prod),
                        Impostos = new Impostos
                        {
                            Icms = gerarIcms(prod),
                            IPI = gerarIPI(prod),
                            PIS = gerarPIS(prod),
                            Cofins = gerarCofins(prod)
                        },
                        InformacoesAdicionais = prod.OBS_ICM
                    });
                }
                totalizarNFe(nfe);
                _infoNFes.Add(nfe);
            }
        }

        /// <summary>
        /// Gerar XMLs já formados das notas importadas
        /// </summary>
        public IEnumerable<string> GerarXmls()
        {
            var xmls = new List<string>();
            _infoNFes.ForEach(i =>
            {
                var nota = new GerarXml(i);
                xmls.Add(nota.GetXml().OuterXml);
            });

            return xmls;
        }

        /// <summary>
        /// Fills in the note totals that depend on the items. Call it only after the item loop,
        /// once Itens holds at least one entry; Importar guarantees that through its ARQ_PRO check.
        /// </summary>
        private static void totalizarNFe(InfoNFe nfe)
        {
            // The FCP total is the sum of the per-item values computed in gerarIcms, so it must
            // run after every item has been added to the note.
            nfe.Totais.ICMS.ValorFCP = nfe.Itens.Sum(i => i.Impostos.Icms.ValorFCP);

            // Runs only when freight is positive, so zero or negative freight leaves the item
            // freight untouched. It runs after the items are added, because it divides by
            // Itens.Count and writes to the first item.
            if (nfe.Totais.ICMS.Frete > 0)
            {
                // Freight is split evenly to cents, and the first item absorbs the rounding
                // difference so the items sum exactly to the note total. Example: 10.00 over 3
                // items gives 3.33 each; the first item gets 10.00 - 3.33*2 = 3.34.
                var divfrete = Math.Round(nfe.Totais.ICMS.Frete / nfe.Itens.Count, 2);
                var resto = nfe.Totais.ICMS.Frete - (divfrete * (nfe.Itens.Count - 1));
                nfe.Itens.ForEach(i =>
                {
                    i.Produto.Frete = divfrete;
                });
                nfe.Itens.First().Produto.Frete = resto;
            }
        }

        private static Imposto gerarCofins(ARQ_PRO prod)
        {
            /*
             * 01 - Operação Tributável (base de cálculo = valor da operação alíquota normal (cumulativo/não cumulativo));
             * 02 - Operação Tributável (base de cálculo = valor da operação (alíquota diferenciada));
             * 03 - Operação Tributável (base de cálculo = quantidade x alíquota por unidade de produto);
             * 04 - Operação Tributável (tributação monofásica(alíquota zero));
             * 05 - Operação Tributável (Substituição Tributária);
             * 06 - Operação Tributável (alíquota zero);
             * 07 - Operação Isenta da Contribuição; 08 - Operação Sem Incidência da Contribuição;
             * 09 - Operação com Suspensão da Contribuição;
             * 49 - Outras Operações de Saída;
             * 99 - Outras operações.
             */
            return new Imposto
            {
                CST = int.Parse(prod.CODCOFINS),
                Aliquota = prod.ALCOFINS,
                Base = prod.VBCCOFINS,
                Valor = prod.VRCOFINS
            };
        }

        private static Imposto gerarPIS(ARQ_PRO prod)
        {
            /*
             * 01 - Operação Tributável (base de cálculo = valor da operação alíquota normal (cumulativo/não cumulativo));
             * 02 - Operação Tributável (base de cálculo = valor da operação (alíquota diferenciada));
             * 03 - Operação Tributável (base de cálculo = quantidade x alíquota por unidade de produto);
             * 04 - Operação Tributável (tributação monofásica(alíquota zero));
             * 05 - Operação Tributável (Substituição Tributária);
             * 06 - Operação Tributável (alíquota zero);
             * 07 - Operação Isenta da Contribuição; 08 - Operação Sem Incidência da Contribuição;
             * 09 - Operação com Suspensão da Contribuição;
             * 49 - Outras Operações de Saída;
             * 99 - Outras operações.
             */
            return new Imposto
            {
                CST = int.Parse(prod.CODPIS),
                Aliquota = prod.ALPIS,
                Base = prod.VBC_PIS,
                Valor = prod.VRPIS
            };
        }

        private static Imposto gerarIPI(ARQ_PRO prod)
        {
            return new Imposto
            {
                CST = int.Parse(prod.CSTIPI),
                Aliquota = prod.IPI,
                Base = prod.VBC_IPI,
                Valor = prod.VIPI
            };
        }

        /// <summary>
        /// This is an instance method, unlike the other tax builders, because it reads the issuer's
        /// AliquotaFCP.
        /// </summary>
        private ICMS gerarIcms(ARQ_PRO prod)
        {
            /* MOTIVO DA DESONERAÇÃO DO ICMS
             * CÓD.    DESCRIÇÃO
             * 01       Taxi
             * 03       Produtor Agropecuário
             * 04       Frotista/Locadora
             * 05       Diplomático/Consular
             * 06       Utilitários e Motocicletas da Amazônia Ocidental e Áreas de Livre Comércio (Resolução 714/88 e 790/94 – CONTRAN e suas alterações)
             * 07       SUFRAMA
             * 08       Venda a Órgão Público
             * 09       Outros. 
             * 
             * MODALIDADE DE DETERMINAÇÃO DA BC DO ICMS
             * 0 - Margem Valor Agregado(%)
             * 1 - Pauta (Valor)
             * 2 - Preço Tabelado Máx.(valor)
             * 3 - Valor da operação
             * 
             * MODALIDADE BC ICMS ST
             * 0 - Preço tabelado ou máximo sugerido
             * 1 - Lista negativa (valor)
             * 2 - Lista positiva (valor)
             * 3 - Lista neutra (valor)
             * 4 - Margem Valor Agregado (%)
             * 5 - Pauta (valor);
             * 
             * ORIGEM
             * 0 - Nacional, exceto as indicadas nos códigos 3, 4, 5 e 8;
             * 1 - Estrangeira - Importação direta, exceto a indicada no código 6;
             * 2 - Estrangeira - Adquirida no mercado interno, exceto a indicada no código 7;
             * 3 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 40% (quarenta por cento) e inferior ou igual a 70% (setenta por cento);
             * 4 - Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos de que tratam as legislações citadas nos Ajustes;
             * 5 - Nacional, mercadoria ou bem com Conteúdo de Importação inferior ou igual a 40% (quarenta por cento);
             * 6 - Estrangeira - Importação direta, sem similar nacional, constante em lista de Resolução CAMEX e gás natural;
             * 7 - Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX e gás natural;
             * 8 - Nacional, mercadoria ou bem com Conteúdo de Importação superior a 70% (setenta por cento).
            */
            return new ICMS
            {
                CST = int.Parse(prod.ST),
                Origem = (int)prod.ORIGEM,
                Modalidade = (int)prod.MODBC,
                Aliquota = prod.ALIQ,
                ReducaoBase = prod.REDUCAO,
                Base = prod.VBC_ICM,
                Valor = prod.VRICMP,
                PercentualFCP = AliquotaFCP,
                ValorFCP = prod.VBC_ICM * AliquotaFCP / 100
            };
        }

        private static Produto gerarProduto(ARQ_PRO prod)
        {
            return new Produto
            {
                CFOP = prod.CFOP,
                Codigo = prod.PRODUTO.ToString(),
                Descricao = prod.DESCRICAO,
                NCM = prod.CLASF,
                Quantidade = prod.QTDE,
                Unidade = prod.UNID,
                ValorUnitario = prod.PRECO,

                QuantidadeTributaria = prod.QTDE,
                UnidadeTributaria = prod.UNID,
                ValorUnitarioTributario = prod.PRECO,
                CompoeTotal = true,
                EAN = "SEM GTIN",
                EANTributario = "SEM GTIN"
            };
        }

        private static Transporte gerarTransporte(ARQ_TOT tot)
        {
            /*
            * 0 - Contratação do Frete por conta do Remetente(CIF);
            * 1 - Contratação do Frete por conta do Destinatário(FOB);
            * 2 - Contratação do Frete por conta de Terceiros;
            * 3 - Transporte Próprio por conta do Remetente;
            * 4 - Transporte Próprio por conta do Destinatário;
            * 9 - Sem Ocorrência de Transporte.
            */

            return new Transporte
            {
                Modalidade = int.Parse(tot.MFRETE),
                Transportador = new Transportador
                {
                    Nome = tot.TRANSPORT
                },
                Volumes = new List<Volume> { new Volume {Quantidade = (int)tot.QTDVOL } }
            };
        }

        private static Cobranca gerarCobranca(ARQ_TOT tot)
        {
            var cobranca = new Cobranca();

            // Only installments with a due date after DateTime.MinValue are added. An empty date
            // slot skips its value, so the number of duplicates runs from 0 to 6.
            Action<DateTime, decimal> addCob = delegate (DateTime data, decimal valor)
            {
                if (data > DateTime.MinValue)
                {
                    var dup = new Duplicata
                    {
                        Vencimento = data,
                        Valor = valor
                    };
                    cobranca.Duplicatas.Add(dup);
                }
            };

            // The six fixed slots are added in order 1 to 6, which keeps the duplicates in the
            // order of the ARQ_TOT columns.
            addCob(tot.VENCTO1, tot.VRPAR1);
            addCob(tot.VENCTO2, tot.VRPAR2);
            addCob(tot.VENCTO3, tot.VRPAR3);
            addCob(tot.VENCTO4, tot.VRPAR4);
            addCob(tot.VENCTO5, tot.VRPAR5);
            addCob(tot.VENCTO6, tot.VRPAR6);

            return cobranca;
        }

        private static Total gerarTotais(ARQ_TOT tot)
        {
            return new Total
            {
                ICMS = new ICMSTotal
                {
                    BaseCalculo = tot.BASEICM,
                    ICMS = tot.VRICM,
                    Cofins = tot.VRTCOFINS,
                    Desconto = tot.VDESC,
                    Frete = tot.VRFRETE,
                    IPI = tot.VRTIPI,
                    PIS = tot.VRTPIS,
                    TotalNFe = tot.VRTNF,
                    TotalProdutosServicos = tot.VRTPRO
                }
            };
        }

        private static Destinatario gerarDestinatario(ARQ_CLI dest)
        {
            return new Destinatario
            {
                CNPJ = dest.CNPJ,
                IE = dest.IE,
                Email = dest.EMAIL,
                RazaoSocial = dest.NOME,
                Endereco = new Endereco
                {
                    Bairro = dest.BAIRRO,
                    CEP = dest.CEP,
                    CMunicipio = int.Parse(dest.CODCID),
                    Municipio = dest.CIDADE,
                    Complemento = "",
                    Logradouro = dest.ENDERECO,
                    Numero = dest.NUMEND,
                    Telefone = dest.TELEFONE,
                    UF = dest.UF
                }
            };
        }

        private Identificacao gerarIdentificacao(ARQ_CLI dest)
        {
            return new Identificacao
            {
                Ambiente = Ambiente,
                ChaveReferencia = dest.CHAVEREF,
                Consumidor = 0,
                PresencaConsumidor = 2,
                Emissao = dest.DataNF,
                Finalidade = dest.FINNFE,
                FormaEmissao = dest.TPEMIS,
                Municipio = Municipio,
                NaturezaOperacao = dest.NATOP,
                Numero = dest.NF,
                Processo = dest.PROCEMI,
                Saida = DateTime.Now,
                Serie = Serie,
                Tipo = dest.TPNF,
                UF = UF,
                Versao = Versao
            };
        }

        /// <summary>
        /// Returns whatever GetAll yields. Importar enumerates it several times, once per note, for
        /// the counts and filters.
        /// </summary>
        private IEnumerable<T> lerArquivos<T>(DbfRepositories<T> arquivo)
        {
            return arquivo.GetAll();
        }
    }
}
