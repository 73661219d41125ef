/*
 * Turns an InfoNFe object graph into a model 55 NF-e XmlDocument: an NFe root carrying the portal
 * namespace, with a single infNFe element at version 4.00. GetXml builds the document once and
 * caches it in _doc. Each private get* helper creates its group element and fills it through Utils
 * insert calls against that shared document. The call order in GetXml fixes the child order of
 * infNFe: ide, emit, dest, one det per item, total, transp, cobr, pag, infAdic. Some helpers write
 * back into the input, filling default product units and renumbering duplicates.
 */
using System;
using System.Linq;
using System.Xml;

namespace NFeModelo55Emissor.ZalroRen
{
    public class GerarXml
    {
        /// <summary>
        /// Input graph read during the build; it is set once, in the constructor.
        /// </summary>
        public InfoNFe InfoNFe { get; private set; }
        /// <summary>
        /// Cached result; it stays null until the first GetXml call builds it.
        /// </summary>
        private XmlDocument _doc;

        public GerarXml(InfoNFe infoNFe)
        {
            InfoNFe = infoNFe;
        }

        /// <summary>
        /// Builds only while _doc is null, so later calls return the same instance even if InfoNFe
        /// has changed since. The write-backs into Produto and Duplicata also happen only once.
        /// </summary>
        public XmlDocument GetXml()
        {
            if (_doc == null)
            {
                _doc = new XmlDocument();
                XmlElement parent = _doc.CreateElement("NFe");
                _doc.AppendChild(parent);

                // The namespace is declared as a plain xmlns attribute; the elements themselves
                // are created with no namespace URI.
                XmlAttribute att = _doc.CreateAttribute("xmlns");
                att.Value = "http://www.portalfiscal.inf.br/nfe";
                parent.Attributes.Append(att);

                XmlElement node = _doc.CreateElement("infNFe");
                parent.AppendChild(node);

                att = _doc.CreateAttribute("versao");
                att.Value = "4.00";
                node.Attributes.Append(att);

                getIdentificacao(node);
                getEmitente(node);
                getDestinatario(node);
            
                // Item index i becomes nItem i+1, so the first item is numbered 1.
                for (int i = 0; i < InfoNFe.Itens.Count; i++)
                    getItemNFe(node, InfoNFe.Itens[i], i);

                getTotal(node);
                getTransporte(node);
                getCobranca(node);
                getPag(node);
                getInfoAdicional(node);
            }

      
            return _doc;
        }

        /// <summary>
        /// Builds ide and appends it to infNFe only after all of its children, including the
        /// optional NFref, are in place.
        /// </summary>
        private void getIdentificacao(XmlNode node)
        {
            Random random = new Random();

            XmlElement child = _doc.CreateElement("ide");

            // idDest compares the two UFs: SP to SP gives 1, a destination of EX gives 3, and SP
            // to RJ gives 2. Equal UFs are tested first, so an issuer that is also EX would get 1.
            int idDest = InfoNFe.Emitente.Endereco.UF == InfoNFe.Destinatario.Endereco.UF ? 1 : InfoNFe.Destinatario.Endereco.UF == "EX" ? 3 : 2;
            // Next excludes its upper bound, so cNF lies in 10000000..99999998 and always has
            // eight digits.
            int randomNumber = random.Next(10000000, 99999999);


            Utils.InsertIfNotEmpty(_doc, child, "cUF", Utils.uf2codIBGE(InfoNFe.Identificacao.UF));
            // The 0####### pattern pads to eight digits, which values from that range already
            // have.
            Utils.InsertIfNotEmpty(_doc, child, "cNF", randomNumber.ToString("0#######"));
            Utils.InsertIfNotEmpty(_doc, child, "natOp", InfoNFe.Identificacao.NaturezaOperacao);
            Utils.InsertIfNotEmpty(_doc, child, "mod", "55");
            Utils.InsertIfNotEmpty(_doc, child, "serie", InfoNFe.Identificacao.Serie.ToString());
            Utils.InsertIfNotEmpty(_doc, child, "nNF", InfoNFe.Identificacao.Numero.ToString());
            // The zzz specifier writes the UTC offset with a colon, such as -03:00.
            Utils.InsertIfNotEmpty(_doc, child, "dhEmi", InfoNFe.Identificacao.Emissao.ToString("yyyy-MM-ddTHH:mm:sszzz"));

            // Only a Saida after the fixed cutoff is written. An unset Saida is default(DateTime),
            // which is earlier, so dhSaiEnt is omitted.
            if (InfoNFe.Identificacao.Saida > DateTime.Parse("2009-08-01"))
                Utils.InsertIfNotEmpty(_doc, child, "dhSaiEnt", InfoNFe.Identificacao.Saida.ToString("yyyy-MM-ddTHH:mm:sszzz"));


            Utils.InsertIfNotEmpty(_doc, child, "tpNF", InfoNFe.Identificacao.Tipo.ToString());
            Utils.InsertIfNotEmpty(_doc, child, "idDest", idDest.ToString());
            // The 0###### pattern pads the municipality code to at least seven digits, so 123456
            // becomes 0123456.
            Utils.InsertIfNotEmpty(_doc, child, "cMunFG", InfoNFe.Identificacao.Municipio.ToString("0######"));
            Utils.InsertIfNotEmpty(_doc, child, "tpImp", "1");
            Utils.InsertIfNotEmpty(_doc, child, "tpEmis", InfoNFe.Identificacao.FormaEmissao.ToString());
            Utils.InsertXmlElement(_doc, child, "cDV", "");
            Utils.InsertXmlElement(_doc, child, "tpAmb", InfoNFe.Identificacao.Ambiente.ToString());
            Utils.InsertIfNotEmpty(_doc, child, "finNFe", InfoNFe.Identificacao.Finalidade.ToString());
            Utils.InsertIfNotEmpty(_doc, child, "indFinal", InfoNFe.Identificacao.Consumidor.ToString());
            Utils.InsertIfNotEmpty(_doc, child, "indPres", InfoNFe.Identificacao.PresencaConsumidor.ToString());
            Utils.InsertIfNotEmpty(_doc, child, "procEmi", InfoNFe.Identificacao.Processo.ToString());
            Utils.InsertIfNotEmpty(_doc, child, "verProc", "0.1");

            // NFref is placed inside ide, after verProc.
            getReferencia(child);

            node.AppendChild(child);
        }

        /// <summary>
        /// emit is attached to infNFe before it is filled; its children follow in the order CNPJ,
        /// xNome, xFant, enderEmit, IE, CRT.
        /// </summary>
        private void getEmitente(XmlNode node)
        {
            Emitente emitente = InfoNFe.Emitente;
            XmlElement child = _doc.CreateElement("emit");
            node.AppendChild(child);
            
            Utils.InsertIfNotEmpty(_doc, child, "CNPJ", emitente.CNPJ);
            Utils.InsertIfNotEmpty(_doc, child, "xNome", emitente.Nome);
            Utils.InsertIfNotEmpty(_doc, child, "xFant", emitente.Fantasia);

            XmlElement subChild = _doc.CreateElement("enderEmit");
            child.AppendChild(subChild);
            getEndereco(subChild, emitente.Endereco);

            Utils.InsertIfNotEmpty(_doc, child, "IE", emitente.IE);
            Utils.InsertIfNotEmpty(_doc, child, "CRT", emitente.CRT.ToString());
        }

     
        /// <summary>
        /// CPF takes precedence, so CNPJ is emitted only when CPF is null or empty.
        /// </summary>
        private void getDestinatario(XmlNode node)
        {
            Destinatario dest = InfoNFe.Destinatario;
            XmlElement child = _doc.CreateElement("dest");
            node.AppendChild(child);

            if (string.IsNullOrEmpty(dest.CPF))
            {
                Utils.InsertIfNotEmpty(_doc, child, "CNPJ", dest.CNPJ);
            }
            else
            {
                Utils.InsertIfNotEmpty(_doc, child, "CPF", dest.CPF);
            }

            Utils.InsertIfNotEmpty(_doc, child, "xNome", dest.RazaoSocial);

            XmlElement subChild = _doc.CreateElement("enderDest");
            child.AppendChild(subChild);
            getEndereco(subChild, dest.Endereco);

            // indIEDest: an EX address gives 9; otherwise an empty CNPJ gives 2, which covers
            // every CPF recipient without a CNPJ; everything else gives 1.
            if (dest.Endereco.UF == "EX")
            {
                Utils.InsertXmlElement(_doc, child, "indIEDest", "9");
            }
            else if (string.IsNullOrEmpty(dest.CNPJ))
            {
                Utils.InsertXmlElement(_doc, child, "indIEDest", "2");
            }
            else
            {
                Utils.InsertXmlElement(_doc, child, "indIEDest", "1");
            }

            if (!string.IsNullOrEmpty(dest.IE))
            {
                Utils.InsertIfNotEmpty(_doc, child, "IE", dest.IE);
            }
        }

        /// <summary>
        /// Shared by emit and dest; fills whichever enderEmit or enderDest element is passed in.
        /// </summary>
        private void getEndereco(XmlNode node, Endereco endereco)
        {
            Utils.InsertIfNotEmpty(_doc, node, "xLgr", endereco.Logradouro);
            // A null or empty Numero is written as S/N.
            Utils.InsertIfNotEmpty(_doc, node, "nro", string.IsNullOrEmpty(endereco.Numero) ? "S/N" : endereco.Numero);
            Utils.InsertIfNotEmpty(_doc, node, "xCpl", endereco.Complemento);
            Utils.InsertIfNotEmpty(_doc, node, "xBairro", endereco.Bairro);
            // cMun gets CMunicipio through plain ToString, with no padding, so 0 is written as 0.
            Utils.InsertIfNotEmpty(_doc, node, "cMun", endereco.CMunicipio.ToString());
            Utils.InsertIfNotEmpty(_doc, node, "xMun", endereco.Municipio);
            Utils.InsertIfNotEmpty(_doc, node, "UF", endereco.UF);
            Utils.InsertIfNotEmpty(_doc, node, "CEP", endereco.CEP);

            // cPais and xPais are written as a pair, and only when CPais is positive.
            if (endereco.CPais > 0)
            {
                Utils.InsertIfNotEmpty(_doc, node, "cPais", endereco.CPais.ToString());
                Utils.InsertIfNotEmpty(_doc, node, "xPais", endereco.Pais);
            }

            Utils.InsertIfNotEmpty(_doc, node, "fone", endereco.Telefone);
        }

        /// <summary>
        /// Adds one NFref with refNFe only when ChaveReferencia is non-empty; otherwise ide has no
        /// reference group.
        /// </summary>
        private void getReferencia(XmlElement ide)
        {
            Identificacao info = InfoNFe.Identificacao;

            if (!string.IsNullOrEmpty(info.ChaveReferencia))
            {
                XmlElement NFref = _doc.CreateElement("NFref");
                ide.AppendChild(NFref);

                Utils.InsertXmlElement(_doc, NFref, "refNFe", info.ChaveReferencia);
            }
        }

        /// <summary>
        /// Each det holds prod, then imposto, then infAdProd when it is present, in that order.
        /// </summary>
        private void getItemNFe(XmlElement node, Item item, int id)
        {
            XmlElement det = _doc.CreateElement("det");
            node.AppendChild(det);

            XmlAttribute att = _doc.CreateAttribute("nItem");
            att.InnerText = (id + 1).ToString();
            det.Attributes.Append(att);

            getProduto(det, item.Produto);
            getImpostos(det, item);
            getInfoAdic(det, item.InformacoesAdicionais);
        }

        private void getProduto(XmlNode node, Produto produto)
        {
            XmlElement child = _doc.CreateElement("prod");
            node.AppendChild(child);

            // Missing units default to UN and are written back into the Produto, so the caller's
            // object changes too.
            produto.Unidade = string.IsNullOrEmpty(produto.Unidade) ? "UN" : produto.Unidade;
            produto.UnidadeTributaria = string.IsNullOrEmpty(produto.UnidadeTributaria) ? "UN" : produto.UnidadeTributaria;

            Utils.InsertIfNotEmpty(_doc, child, "cProd", produto.Codigo);
            Utils.InsertXmlElement(_doc, child, "cEAN", produto.EAN);
            Utils.InsertIfNotEmpty(_doc, child, "xProd", produto.Descricao);
            // NCM is left-padded with zeros to eight characters, so 1234567 becomes 01234567; NCM
            // must not be null here.
            Utils.InsertIfNotEmpty(_doc, child, "NCM", produto.NCM.PadLeft(8, '0'));
            Utils.InsertIfNotEmpty(_doc, child, "EXTIPI", produto.EXTipi);
            Utils.InsertIfNotEmpty(_doc, child, "CFOP", produto.CFOP.ToString());
            Utils.InsertIfNotEmpty(_doc, child, "uCom", produto.Unidade);
            // Quantities and unit prices use four decimals through Utils.dec2str.
            Utils.InsertIfNotEmpty(_doc, child, "qCom", Utils.dec2str(produto.Quantidade, 4));
            Utils.InsertIfNotEmpty(_doc, child, "vUnCom", Utils.dec2str(produto.ValorUnitario, 4));
            // vProd is computed here, not read from the input: Quantidade 3 times ValorUnitario
            // 2.5 gives 7.5, written with two decimals.
            Utils.InsertIfNotEmpty(_doc, child, "vProd", Utils.dec2str(produto.Quantidade * produto.ValorUnitario, 2, true));
            Utils.InsertXmlElement(_doc, child, "cEANTrib", produto.EANTributario);
            Utils.InsertIfNotEmpty(_doc, child, "uTrib", produto.UnidadeTributaria);
            Utils.InsertIfNotEmpty(_doc, child, "qTrib", Utils.dec2str(produto.QuantidadeTributaria, 4));
            Utils.InsertIfNotEmpty(_doc, child, "vUnTrib", Utils.dec2str(produto.ValorUnitarioTributario, 4));
            Utils.InsertIfNotEmpty(_doc, child, "vFrete", Utils.dec2str(produto.Frete));
            Utils.InsertIfNotEmpty(_doc, child, "vSeg", Utils.dec2str(produto.Seguro));

            // vDesc appears only for a positive discount.
            if (produto.Desconto > 0)
                Utils.InsertIfNotEmpty(_doc, child, "vDesc", Utils.dec2str(produto.Desconto));

            // CompoeTotal maps to indTot 1 when true and 0 when false.
            Utils.InsertIfNotEmpty(_doc, child, "indTot", produto.CompoeTotal ? "1" : "0");
            Utils.InsertIfNotEmpty(_doc, child, "xPed", produto.Pedido);
            Utils.InsertIfNotEmpty(_doc, child, "nItemPed", produto.PedidoItem);

            // rastro is appended last inside prod, and only when Rastro is set.
            if (produto.Rastro != null)
            {
                getRastro(child, produto.Rastro);
            }
        }

        private void getRastro(XmlElement node, Rastro rastro)
        {
            XmlElement subChild = _doc.CreateElement("rastro");
            node.AppendChild(subChild);

            Utils.InsertXmlElement(_doc, subChild, "nLote", rastro.Lote);
            // The lot quantity uses three decimals, and both dates go through Utils.date2str.
            Utils.InsertXmlElement(_doc, subChild, "qLote", Utils.dec2str(rastro.Quantidade, 3, false));
            Utils.InsertXmlElement(_doc, subChild, "dFab", Utils.date2str(rastro.Fabricacao));
            Utils.InsertXmlElement(_doc, subChild, "dVal", Utils.date2str(rastro.Validade));
            Utils.InsertIfNotEmpty(_doc, subChild, "cAgreg", rastro.CodigoAgregacao);
        }

        /// <summary>
        /// imposto gets vTotTrib when it is positive, then the ICMS, IPI, PIS and COFINS groups in
        /// that order; item.Impostos must be set.
        /// </summary>
        private void getImpostos(XmlNode node, Item item)
        {
            XmlElement child = _doc.CreateElement("imposto");
            node.AppendChild(child);

            if (item.Produto.TotalTributario > 0)
                Utils.InsertXmlElement(_doc, child, "vTotTrib", item.Produto.TotalTributario);

            getICMS(child, item.Impostos.Icms);
            getIPI(child, item.Impostos.IPI);
            getPIS(child, item.Impostos.PIS);
            getCofins(child, item.Impostos.Cofins);
        }

        private void getICMS(XmlNode node, ICMS p_icms)
        {
            XmlElement icms = _doc.CreateElement("ICMS");
            node.AppendChild(icms);

            // The inner element name is the CST with two digits: CST 0 gives ICMS00 and CST 40
            // gives ICMS40.
            XmlElement subIcms = _doc.CreateElement(string.Format("ICMS{0:0#}", p_icms.CST));
            icms.AppendChild(subIcms);

            Utils.InsertXmlElement(_doc, subIcms, "orig", p_icms.Origem.ToString());

            // Only CST 0 carries modBC, vBC, pICMS and vICMS; every other CST writes just orig and
            // CST.
            switch (p_icms.CST)
            {
                case 00 /* Normal */:
                    Utils.InsertXmlElement(_doc, subIcms, "CST", Utils.int2str(p_icms.CST, 2));
                    Utils.InsertXmlElement(_doc, subIcms, "modBC", p_icms.Modalidade.ToString());
                    Utils.InsertXmlElement(_doc, subIcms, "vBC", p_icms.Base);
                    Utils.InsertXmlElement(_doc, subIcms, "pICMS", p_icms.Aliquota);
                    Utils.InsertXmlElement(_doc, subIcms, "vICMS", p_icms.Valor);
                    break;
                default:
                    Utils.InsertXmlElement(_doc, subIcms, "CST", Utils.int2str(p_icms.CST, 2));
                    break;
            }
        }

        private void getIPI(XmlNode node, Imposto p_ipi)
        {
            XmlElement parent = _doc.CreateElement("IPI");
            node.AppendChild(parent);

            // cEnq is fixed at 999 for every item.
            Utils.InsertXmlElement(_doc, parent, "cEnq", "999");

            // CSTs 0, 49, 50 and 99 produce IPITrib with base, rate and value. Any other CST, such
            // as 3, produces IPINT holding only the CST, formatted as 03.
            switch (p_ipi.CST)
            {
                case 00:
                case 49:
                case 50:
                case 99:
                    XmlElement trib = _doc.CreateElement("IPITrib");
                    parent.AppendChild(trib);

                    Utils.InsertXmlElement(_doc, trib, "CST", p_ipi.CST.ToString("0#"));
                    // A zero base is replaced by 0.00M, which is equal in value but carries two
                    // decimal places of scale.
                    Utils.InsertXmlElement(_doc, trib, "vBC", p_ipi.Base == 0 ? 0.00M : p_ipi.Base);
                    Utils.InsertXmlElement(_doc, trib, "pIPI", p_ipi.Aliquota);
                    Utils.InsertXmlElement(_doc, trib, "vIPI", p_ipi.Valor);
                    break;
                default:
                    XmlElement nt = _doc.CreateElement("IPINT");
                    parent.AppendChild(nt);

                    Utils.InsertXmlElement(_doc, nt, "CST", p_ipi.CST.ToString("0#"));
                    break;
            }
        }

        private void getPIS(XmlNode node, Imposto p_pis)
        {
            XmlElement parent = _doc.CreateElement("PIS");
            node.AppendChild(parent);

            // Only CST 1 produces PISAliq with base, rate and value; every other CST produces
            // PISNT holding just the two-digit CST.
            switch (p_pis.CST)
            {
                case 01:
                    XmlElement trib = _doc.CreateElement("PISAliq");
                    parent.AppendChild(trib);

                    Utils.InsertXmlElement(_doc, trib, "CST", p_pis.CST.ToString("0#"));
                    Utils.InsertXmlElement(_doc, trib, "vBC", p_pis.Base == 0 ? 0.00M : p_pis.Base);
                    Utils.InsertXmlElement(_doc, trib, "pPIS", p_pis.Aliquota);
                    Utils.InsertXmlElement(_doc, trib, "vPIS", p_pis.Valor);
                    break;
                default:
                    XmlElement nt = _doc.CreateElement("PISNT");
                    parent.AppendChild(nt);

                    Utils.InsertXmlElement(_doc, nt, "CST", p_pis.CST.ToString("0#"));
                    break;
            }
        }

        private void getCofins(XmlNode node, Imposto p_cofins)
        {
            XmlElement parent = _doc.CreateElement("COFINS");
            node.AppendChild(parent);

            // Same split as PIS: CST 1 produces COFINSAliq and any other CST produces COFINSNT.
            switch (p_cofins.CST)
            {
                case 01:
                    XmlElement trib = _doc.CreateElement("COFINSAliq");
                    parent.AppendChild(trib);

                    Utils.InsertXmlElement(_doc, trib, "CST", p_cofins.CST.ToString("0#"));
                    Utils.InsertXmlElement(_doc, trib, "vBC", p_cofins.Base == 0 ? 0.00M : p_cofins.Base);
                    Utils.InsertXmlElement(_doc, trib, "pCOFINS", p_cofins.Aliquota);
                    Utils.InsertXmlElement(_doc, trib, "vCOFINS", p_cofins.Valor);
                    break;
                default:
                    XmlElement nt = _doc.CreateElement("COFINSNT");
                    parent.AppendChild(nt);

                    Utils.InsertXmlElement(_doc, nt, "CST", p_cofins.CST.ToString("0#"));
                    break;
            }
        }

        /// <summary>
        /// infAdProd is added only for non-null, non-empty text.
        /// </summary>
        private void getInfoAdic(XmlNode node, string p_info)
        {
            if (!string.IsNullOrEmpty(p_info))
            {
                XmlElement infAdic = _doc.CreateElement("infAdProd");
                infAdic.InnerText = p_info;
                node.AppendChild(infAdic);
            }
        }

        /// <summary>
        /// total is always appended, and ICMSTot is added only when Totais.ICMS exists; Totais
        /// itself must not be null.
        /// </summary>
        private void getTotal(XmlNode node)
        {
            Total data = InfoNFe.Totais;
            XmlElement parentNode = _doc.CreateElement("total");
            node.AppendChild(parentNode);

            if (data.ICMS != null)
                getICMSTotal(_doc, parentNode, data.ICMS);
        }

        private void getICMSTotal(XmlDocument doc, XmlNode node, ICMSTotal icms)
        {
            XmlElement child = doc.CreateElement("ICMSTot");
            node.AppendChild(child);

            // Values are taken from ICMSTotal as given, with nothing summed from the items here.
            // The desonerated, ST, FCP-ST, retained FCP-ST and returned IPI totals are fixed at
            // zero.
            Utils.InsertXmlElement(_doc, child, "vBC", icms.BaseCalculo);
            Utils.InsertXmlElement(_doc, child, "vICMS", icms.ICMS);
            Utils.InsertXmlElement(_doc, child, "vICMSDeson", 0.00M);
            Utils.InsertXmlElement(_doc, child, "vFCP", icms.ValorFCP);
            Utils.InsertXmlElement(_doc, child, "vBCST", 0.00M);
            Utils.InsertXmlElement(_doc, child, "vST", 0.00M);
            Utils.InsertXmlElement(_doc, child, "vFCPST", 0.00M);
            Utils.InsertXmlElement(_doc, child, "vFCPSTRet", 0.00M);
            Utils.InsertXmlElement(_doc, child, "vProd", icms.TotalProdutosServicos);
            Utils.InsertXmlElement(_doc, child, "vFrete", icms.Frete);
            Utils.InsertXmlElement(_doc, child, "vSeg", icms.Seguro);
            Utils.InsertXmlElement(_doc, child, "vDesc", icms.Desconto);
            Utils.InsertXmlElement(_doc, child, "vII", icms.II);
            Utils.InsertXmlElement(_doc, child, "vIPI", icms.IPI);
            Utils.InsertXmlElement(_doc, child, "vIPIDevol", 0.00M);
            Utils.InsertXmlElement(_doc, child, "vPIS", icms.PIS);
            Utils.InsertXmlElement(_doc, child, "vCOFINS", icms.Cofins);
            Utils.InsertXmlElement(_doc, child, "vOutro", icms.Outro);
            Utils.InsertXmlElement(_doc, child, "vNF", icms.TotalNFe);

            // vTotTrib is added only when it is positive.
            if (icms.TotalTributos > 0)
                Utils.InsertXmlElement(_doc, child, "vTotTrib", icms.TotalTributos);
        }

        /// <summary>
        /// pag has one detPag. With no duplicates, tPag is 90 and vPag is 0. Otherwise tPag is 01
        /// and vPag is the sum of the duplicate values, so 100 and 50.50 give 150.50.
        /// </summary>
        private void getPag(XmlNode node)
        {
            XmlElement pag = _doc.CreateElement("pag");
            node.AppendChild(pag);

            XmlElement detPag = _doc.CreateElement("detPag");
            pag.AppendChild(detPag);

            if (InfoNFe.Cobranca.Duplicatas.Count == 0)
            {
                Utils.InsertXmlElement(_doc, detPag, "tPag", "90");
                Utils.InsertXmlElement(_doc, detPag, "vPag", "0");
            }
            else
            {
                Utils.InsertXmlElement(_doc, detPag, "tPag", "01");
                Utils.InsertXmlElement(_doc, detPag, "vPag", InfoNFe.Cobranca.Duplicatas.Sum(d => d.Valor));
            }
        }

        /// <summary>
        /// infAdic with infCpl appears only when InformacoesAdicionais is set.
        /// </summary>
        private void getInfoAdicional(XmlNode node)
        {
            InformacoesAdicionais info = InfoNFe.InformacoesAdicionais;

            if (info != null)
            {
                XmlElement child = _doc.CreateElement("infAdic");
                node.AppendChild(child);

                Utils.InsertIfNotEmpty(_doc, child, "infCpl", info.InformacoesContribuinte);
            }
        }

        /// <summary>
        /// cobr is built only when there are duplicates, and in that case it needs Totais.ICMS.
        /// </summary>
        private void getCobranca(XmlNode node)
        {
            if (InfoNFe.Cobranca.Duplicatas.Count > 0)
            {
                // desconto is the NF-e total minus the duplicates: a total of 200 with duplicates
                // summing to 180 gives 20.
                decimal desconto = InfoNFe.Totais.ICMS.TotalNFe - InfoNFe.Cobranca.Duplicatas.Sum(d => d.Valor);
                decimal bruto = InfoNFe.Totais.ICMS.TotalNFe;

                var parentNode = _doc.CreateElement("cobr");

                XmlElement child = _doc.CreateElement("fat");
                Utils.InsertXmlElement(_doc, child, "nFat", InfoNFe.Identificacao.Numero.ToString());
                Utils.InsertXmlElement(_doc, child, "vOrig", bruto);

                // vDesc appears only when desconto is positive.
                if (desconto > 0)
                    Utils.InsertXmlElement(_doc, child, "vDesc", desconto);

                // vLiq is bruto minus desconto, which always equals the duplicate sum: 180 in the
                // example above.
                Utils.InsertXmlElement(_doc, child, "vLiq", bruto - desconto);

                parentNode.AppendChild(child);

                int sequence = 1;

                foreach (Duplicata dup in InfoNFe.Cobranca.Duplicatas)
                {
                    XmlElement subChild = _doc.CreateElement("dup");

                    // Duplicate numbers are reassigned from their list position through
                    // Utils.int2str with width 3, overwriting any Numero the caller set.
                    dup.Numero = Utils.int2str(sequence, 3);

                    Utils.InsertIfNotEmpty(_doc, subChild, "nDup", dup.Numero);
                    Utils.InsertXmlElement(_doc, subChild, "dVenc", dup.Vencimento.ToString("yyyy-MM-dd"));
                    Utils.InsertXmlElement(_doc, subChild, "vDup", Utils.dec2str(dup.Valor, 2, true));

                    sequence++;
                    parentNode.AppendChild(subChild);
                }

                // cobr is attached to infNFe only after fat and all of the dup children are built.
                node.AppendChild(parentNode);
            }
        }

        /// <summary>
        /// transp always carries modFrete; transporta and vol elements follow only when their
        /// sources are set.
        /// </summary>
        private void getTransporte(XmlNode node)
        {
            Transporte transporte = InfoNFe.Transporte;
            XmlElement child = _doc.CreateElement("transp");
            node.AppendChild(child);

            Utils.InsertXmlElement(_doc, child, "modFrete", transporte.Modalidade.ToString());

            if (transporte.Transportador != null)
                getTransportador(child, transporte.Transportador);

            if (transporte.Volumes != null)
            {
                foreach (Volume vol in transporte.Volumes)
                {
                    getVolume(child, vol);
                }
            }
        }

        /// <summary>
        /// transporta carries only xNome.
        /// </summary>
        private void getTransportador(XmlNode node, Transportador trans)
        {
            XmlElement child = _doc.CreateElement("transporta");
            node.AppendChild(child);

            Utils.InsertXmlElement(_doc, child, "xNome", trans.Nome);
        }

        /// <summary>
        /// vol is appended only if it received a child, so a volume with a Quantidade of zero or
        /// less is dropped.
        /// </summary>
        private void getVolume(XmlNode node, Volume vol)
        {
            XmlElement child = _doc.CreateElement("vol");

            if (vol.Quantidade > 0)
                Utils.InsertIfNotEmpty(_doc, child, "qVol", vol.Quantidade.ToString());

            if (child.ChildNodes.Count > 0)
                node.AppendChild(child);
        }
    }
}
