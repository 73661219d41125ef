// Stand-in for the NFeX tax-service component (spdNFeX, commercial, Windows only) and for the
// tax authority's web services it talks to: access key, certificates and XML signatures.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Xml;

namespace NFeX
{
    public partial class spdNFeX
    {
        private static string digitos(string valor, int tamanho, string nome)
        {
            valor = (valor ?? "").Trim();
            if (!Regex.IsMatch(valor, @"^\d+$") || valor.Length > tamanho)
                throw new ArgumentException($"{nome} inválido: '{valor}'");
            return valor.PadLeft(tamanho, '0');
        }

        private static int digitoVerificador(string chave43)
        {
            int soma = 0, peso = 2;
            for (int i = chave43.Length - 1; i >= 0; i--)
            {
                soma += (chave43[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        /// <summary>
        /// cUF, AAMM, CNPJ, model, series, number, tpEmis and the numeric code, then the mod-11
        /// check digit: 44 digits.
        /// </summary>
        public string CalculaChaveNFe(string dataEmissao, string cUF, string cnpj, string modelo, string serie, string numero, string codigo, string tipoEmissao)
        {
            var data = DateTime.Parse(dataEmissao, System.Globalization.CultureInfo.InvariantCulture);
            var chave = digitos(cUF, 2, "cUF") + data.ToString("yyMM") + digitos(cnpj, 14, "CNPJ") + digitos(modelo, 2, "Modelo")
                + digitos(serie, 3, "Série") + digitos(numero, 9, "Número") + digitos(tipoEmissao, 1, "Tipo de emissão") + digitos(codigo, 8, "Código numérico");
            return chave + digitoVerificador(chave);
        }

        private static bool chaveValida(string chave) =>
            chave != null && Regex.IsMatch(chave, @"^\d{44}$") && digitoVerificador(chave.Substring(0, 43)) == chave[43] - '0';

        private static X509Store loja()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            return store;
        }

        private X509Certificate2 certificado()
        {
            if (_certificadoPorNome)
            {
                var store = loja();
                try
                {
                    var cert = store.Certificates.Find(X509FindType.FindBySubjectName, NomeCertificado, false)
                        .OfType<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
                    return cert ?? throw new InvalidOperationException($"Certificado '{NomeCertificado}' não encontrado no repositório");
                }
                finally
                {
                    store.Close();
                }
            }
            if (string.IsNullOrEmpty(CaminhoCertificado))
                throw new InvalidOperationException("Certificado digital não configurado");
            return new X509Certificate2(CaminhoCertificado, SenhaCertificado, X509KeyStorageFlags.Exportable);
        }

        string IspdNFeX.ListarCertificados(string separador)
        {
            var store = loja();
            try
            {
                return string.Join(separador, store.Certificates.OfType<X509Certificate2>().Select(c => c.GetNameInfo(X509NameType.SimpleName, false)));
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Enveloped signature of the element holding the Id (infNFe, infEvento), placed after it
        /// in its parent, as the NF-e layout asks: C14N, SHA-1 digest, RSA-SHA1.
        /// </summary>
        private static void assinar(XmlElement alvo, X509Certificate2 cert)
        {
            var id = alvo.GetAttribute("Id");
            if (string.IsNullOrEmpty(id))
                throw new InvalidOperationException($"Elemento {alvo.LocalName} sem atributo Id");
            var pai = (XmlElement)alvo.ParentNode;
            foreach (var antiga in pai.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Signature").ToList())
                pai.RemoveChild(antiga);
            var signed = new SignedXml(alvo.OwnerDocument) { SigningKey = cert.GetRSAPrivateKey() };
            signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            var referencia = new Reference("#" + id) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());
            signed.AddReference(referencia);
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(cert));
            signed.KeyInfo = keyInfo;
            signed.ComputeSignature();
            pai.AppendChild(alvo.OwnerDocument.ImportNode(signed.GetXml(), true));
        }

        public string AssinarNota(string xml)
        {
            var doc = carregar(xml);
            var infNFe = elemento(doc, "infNFe") ?? throw new InvalidOperationException("XML sem o grupo infNFe");
            assinar(infNFe, certificado());
            return doc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Checks the signature of one NFe element on its own copy: "" when it verifies against the
        /// certificate it carries and covers infNFe, else the rejection code, with its reason.
        /// </summary>
        private static string verificarAssinatura(XmlElement nfe, out string digest, out string motivo)
        {
            digest = "";
            motivo = "Rejeição: Assinatura difere do padrão do Projeto";
            var doc = carregar(nfe.OuterXml);
            var assinatura = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
            if (assinatura == null)
                return "298";
            var infNFe = elemento(doc, "infNFe");
            var signed = new SignedXml(doc);
            signed.LoadXml(assinatura);
            var referencia = signed.SignedInfo.References.OfType<Reference>().FirstOrDefault();
            var certs = signed.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(k => k.Certificates.OfType<X509Certificate2>()).ToList();
            digest = referencia == null ? "" : Convert.ToBase64String(referencia.DigestValue ?? new byte[0]);
            if (infNFe == null || referencia == null || referencia.Uri != "#" + infNFe.GetAttribute("Id") || certs.Count == 0)
                return "298";
            motivo = "Rejeição: Assinatura difere do calculado";
            // CheckSignature with verifySignatureOnly set checks only the signature math against
            // the first certificate carried. Nothing checks that certificate's chain or validity,
            // and nothing compares its CNPJ with the emitter's, so no note is rejected here for a
            // bad certificate, unlike at the authority.
            return signed.CheckSignature(certs[0], true) ? "" : "297";
        }
    }
}
