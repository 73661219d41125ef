/*
 * Wraps one NF-e note (root NFe) as an editable XML document, plus an InfNFe summary that parse
 * builds once. The Alterar methods rewrite nodes in Document through alterarValor, which silently
 * skips paths that do not exist. Where InfNFe has a matching property, they then copy the change
 * into it, so Xml and InfNFe stay in step. The methods that touch InfNFe need parse to have built
 * it.
 */
using NFeModelo55Emissor.Shared.Entities;
using System;
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public class NFe : Parse
    {
        public NFe(string xml) : base(xml) { }

        public InfNFe InfNFe { get; private set; }

        /// <summary>
        /// producao selects tpAmb 1 and anything else 2; the non-production branch also replaces
        /// the recipient name, but in the XML only, so InfNFe keeps the old name.
        /// </summary>
        public void AlterarAmbiente(bool producao)
        {
            alterarValor("/nfe:NFe/nfe:infNFe/nfe:ide/nfe:tpAmb", producao ? "1" : "2");
            if (!producao)
            {
                var xNome = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
                alterarValor("/nfe:NFe/nfe:infNFe/nfe:dest/nfe:xNome", xNome);
            }
        }

        public void AlterarEmissao(DateTime data)
        {
            // The zzz specifier writes the UTC offset as ±HH:mm, and the same instant goes into
            // both the emission date and the exit date.
            alterarValor("/nfe:NFe/nfe:infNFe/nfe:ide/nfe:dhEmi", data.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            alterarValor("/nfe:NFe/nfe:infNFe/nfe:ide/nfe:dhSaiEnt", data.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            InfNFe.Emissao = data;
        }

        /// <summary>
        /// chave must be the 47-character form with the NFe prefix. Offset 38 skips the 3 prefix
        /// characters and the 35 key digits before cNF, so Substring(38, 8) is the 8-digit code and
        /// the last character is the check digit. Strings shorter than 46 characters make Substring
        /// throw.
        /// </summary>
        public void AlterarChave(string chave)
        {
            var infNFe = Document.SelectSingleNode("/nfe:NFe/nfe:infNFe", NamespaceManager);
            var id = infNFe.Attributes["Id"];
            if(id == null)
            {
                id = Document.CreateAttribute("Id");
                infNFe.Attributes.Append(id);
            }
            id.Value = chave;
            InfNFe.Chave = chave;
            alterarValor("/nfe:NFe/nfe:infNFe/nfe:ide/nfe:cNF", chave.Substring(38, 8));
            alterarValor("/nfe:NFe/nfe:infNFe/nfe:ide/nfe:cDV", chave.Substring(chave.Length - 1));
        }

        public void AlterarNumero(string numero)
        {
            alterarValor("/nfe:NFe/nfe:infNFe/nfe:ide/nfe:nNF", numero);
            InfNFe.Numero = numero;
        }

        public void AlterarSerie(string serie)
        {
            alterarValor("/nfe:NFe/nfe:infNFe/nfe:ide/nfe:serie", serie);
            InfNFe.Serie = serie;
        }

        protected override void parse()
        {
            var infNFe = Document.SelectSingleNode("/nfe:NFe/nfe:infNFe", NamespaceManager);
            if(infNFe != null)
            {
                // The signed flag only records whether an xmldsig Signature sits directly under
                // the NFe root.
                var signature = Document.SelectSingleNode("/nfe:NFe/sig:Signature", NamespaceManager);
                var ide = infNFe.SelectSingleNode("./nfe:ide", NamespaceManager);
                var emit = infNFe.SelectSingleNode("./nfe:emit", NamespaceManager);
                var dest = infNFe.SelectSingleNode("./nfe:dest", NamespaceManager);
                // dest is optional: without it the recipient's fields read as empty.
                var destDoc = getInnerText(dest, "./nfe:CNPJ");
                if(string.IsNullOrEmpty(destDoc))
                {
                    destDoc = getInnerText(dest, "./nfe:CPF");
                }
                // InfNFe stays null unless both ide and emit exist.
                if (ide != null && emit != null)
                {
                    InfNFe = new InfNFe(getValue(infNFe.Attributes["versao"]),
                                        getValue(infNFe.Attributes["Id"]),
                                        getInnerValue(ide, "./nfe:dhEmi", DateTime.MinValue),
                                        getInnerText(ide, "./nfe:cUF"),
                                        getInnerText(emit, "./nfe:CNPJ"),
                                        getInnerText(ide, "./nfe:mod"),
                                        getInnerText(ide, "./nfe:serie"),
                                        getInnerText(ide, "./nfe:nNF"),
                                        getInnerText(ide, "./nfe:tpEmis"),
                                        getInnerText(dest, "./nfe:xNome"),
                                        destDoc,
                                        getInnerText(dest, "./nfe:email"),
                                        signature != null);
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty string, for a missing attribute, so the version and the Chave
        /// can be null.
        /// </summary>
        private string getValue(XmlAttribute att)
        {
            if (att == null) return null;
            return att.Value;
        }

        private void alterarValor(string xpath, string valor)
        {
            var node = Document.SelectSingleNode(xpath, NamespaceManager);
            if (node != null)
            {
                node.InnerText = valor;
            }
        }
    }
}
