/*
 * Drives the NFeHandler and ConfigHandler commands end to end against one shared component
 * configured through Configuracao. The tests cover the path from building and signing a note
 * through authorization, queries, cancellation, correction letters, recipient manifestation,
 * voiding of number ranges, registry lookups, distribution, e-mail and 7z compression. All tests
 * work under one temporary folder per run, which holds the certificate copies and the component's
 * output; saved XML is found by key through Xml. Note numbers come from the shared _numero
 * counter, advanced with Interlocked. Building a Configuracao is relied on for its effect, so some
 * tests call Cfg only to switch the certificate.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NFeModelo55Emissor.Compression.Compression;
using NFeModelo55Emissor.Shared.Entities;
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Tecnospeed.Handlers;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using Xunit;

namespace NFeModelo55.Tests
{
    // The component is one instance per process: every test class that configures it joins this collection.
    [Collection("NFeX")]
    public class TecnospeedTests
    {
        /// <summary>
        /// Cnpj issues every note and Dest is written into the template as its recipient;
        /// Justificativa is a reason the commands accept, unlike "curta".
        /// </summary>
        const string Cnpj = "11222333000181", Dest = "99888777000161", Justificativa = "Erro de digitacao no pedido";
        /// <summary>
        /// Test data folder beside the test assembly, holding the note template and the
        /// certificate.
        /// </summary>
        static readonly string Dados = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tecnospeed", "Data");
        /// <summary>
        /// Static initializers run in textual order, so this must stay above Pfx and Outro, whose
        /// Copia calls create and use it.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "tecno-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Two distinct copies of one certificate; switching to Outro gives a certificate path
        /// different from the one last configured.
        /// </summary>
        static readonly string Pfx = Copia(), Outro = Copia();
        /// <summary>
        /// A random starting point for note numbers makes it unlikely that a new run repeats a
        /// number sent earlier.
        /// </summary>
        static int _numero = new Random().Next(1000, 900000);

        static TecnospeedTests() => Apoio.Hospedar();

        // A copy per run, so a certificate path saved in nfeConfig.ini by an earlier run never matches.
        static string Copia()
        {
            Directory.CreateDirectory(Dir);
            var destino = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".pfx");
            File.Copy(Path.Combine(Dados, "empresa.pfx"), destino);
            return destino;
        }

        // Built as 005 Sefaz.preparar builds it.
        static Configuracao Cfg(string cnpj = Cnpj, string pfx = null) =>
            new Configuracao(new CertificadoPorArquivo(pfx ?? Pfx, "1234"), new Emitente("SP", cnpj), Configuracao.eAmbiente.Homologacao,
                Path.Combine(Dir, "Tecnospeed"), "copia@teste.local", "");

        /// <summary>
        /// Returns the text of the first &lt;nome&gt; element that has no attributes or children,
        /// or "" when there is none or xml is null.
        /// </summary>
        static string Tag(string xml, string nome) => Regex.Match(xml ?? "", $"<{nome}>([^<]*)</{nome}>").Groups[1].Value;
        /// <summary>
        /// The file the component is expected to keep per key, with tipo "nfe" or "cce".
        /// </summary>
        static string Xml(string chave, string tipo) => Path.Combine(Dir, "Tecnospeed", "XmlDestinatario", $"{chave}-{tipo}.xml");

        /// <summary>
        /// Takes the next number unless one is given and gets the NFe-prefixed key from ChaveNFe.
        /// It then fills the template with the Id, the eight-digit code at key digits 36-43, the
        /// number, the current time, the check digit and the recipient, and returns the signed XML;
        /// chave receives the bare 44 digits.
        /// </summary>
        static string Nota(Configuracao c, out string chave, int? numero = null)
        {
            var n = numero ?? Interlocked.Increment(ref _numero);
            var info = new InfNFe("4.00", "", DateTime.Now, "35", Cnpj, "55", "1", n.ToString(), "1", "", "", "", false);
            var id = new NFeHandler().Handle(new ChaveNFe(c, "", info)).Result;
            chave = id.Substring(3);
            var xml = string.Format(File.ReadAllText(Path.Combine(Dados, "nfe.xml")), id, chave.Substring(35, 8), n,
                DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"), chave.Substring(43), Dest);
            return new NFeHandler().Handle(new AssinarNFe(c, xml)).Result;
        }

        /// <summary>
        /// Sends the note in a new lot and requires cStat 103. It then queries the receipt up to
        /// five times while the reply has no cStat or has cStat 105; retorno starts empty, so at
        /// least one query always runs. Returns the receipt number.
        /// </summary>
        static string Autorizar(Configuracao c, string assinada, out string retorno)
        {
            var envio = new NFeHandler().Handle(new EnviarNFe(c, assinada, new Lote())).Result;
            Assert.Equal("103", Tag(envio, "cStat"));
            retorno = "";
            for (int i = 0; i < 5 && Tag(retorno, "cStat") is var s && (s == "" || s == "105"); i++)
                retorno = new NFeHandler().Handle(new ConsultarReciboNFe(c, Tag(envio, "nRec"))).Result;
            return Tag(envio, "nRec");
        }

        /// <summary>
        /// Authorizes a fresh note, takes the protocol number from the receipt reply and returns
        /// the XML the component saved for the key.
        /// </summary>
        static string Autorizada(Configuracao c, out string chave, out string protocolo)
        {
            Autorizar(c, Nota(c, out chave), out var retorno);
            protocolo = Tag(retorno, "nProt");
            return File.ReadAllText(Xml(chave, "nfe"));
        }

        [Fact]
        public void ChaveDeAcessoComDigitoVerificador()
        {
            var info = new InfNFe("4.00", "", new DateTime(2026, 12, 1), "35", Cnpj, "55", "1", "123", "1", "", "", "", false);
            var chave = new NFeHandler().Handle(new ChaveNFe(Cfg(), "", info)).Result;
            // The inputs fix every digit but the last nine: 35, year-month 2612, the CNPJ, 55,
            // series 001, number 000000123 and a 1.
            Assert.Matches(@"^NFe35261211222333000181550010000001231\d{9}$", chave);
            int soma = 0;
            // Modulo-11 check with weights 2 to 9 cycling from the digit before the check digit
            // back to the first digit after the prefix. A remainder of 0 or 1 gives digit 0,
            // otherwise 11 minus the remainder, so remainder 4 gives 7.
            for (int i = 45, p = 2; i >= 3; i--, p = p == 9 ? 2 : p + 1) soma += (chave[i] - '0') * p;
            Assert.Equal(soma % 11 < 2 ? 0 : 11 - soma % 11, chave[46] - '0');

            // Without a certificate or issuer the configuration is Invalid, and ChaveNFe returns
            // null instead of a key.
            var invalida = new Configuracao(null, null, Configuracao.eAmbiente.Homologacao, Dir, "", "");
            Assert.True(invalida.Invalid);
            Assert.Null(new NFeHandler().Handle(new ChaveNFe(invalida, "", info)).Result);
            // A folder that can't be made under a file leaves the component half set up.
            var arquivo = Path.Combine(Dir, "arquivo");
            // A plain file at this path means no folder can be created there.
            File.WriteAllText(arquivo, "");
            var semPasta = new Configuracao(new CertificadoPorArquivo(Copia(), "1234"), new Emitente("SP", Cnpj), Configuracao.eAmbiente.Homologacao, arquivo, "", "");
            // Configures again with a fresh certificate copy before the earlier configuration's
            // Invalid flag is read.
            Cfg(pfx: Copia());
            Assert.True(semPasta.Invalid);
        }

        [Fact]
        public void AssinaComPfxEValidaLote()
        {
            var c = Cfg();
            var assinada = Nota(c, out _);
            // A valid signed note comes back wrapped in an enviNFe lot.
            Assert.StartsWith("<enviNFe", new NFeHandler().Handle(new ValidarLote(c, assinada, new Lote())).Result);
            // The signature is the authority's check on sending, not the schema validation's.
            var adulterada = assinada.Replace("<vNF>10.00</vNF>", "<vNF>99.00</vNF>");
            Assert.StartsWith("<enviNFe", new NFeHandler().Handle(new ValidarLote(c, adulterada, new Lote())).Result);
            Autorizar(c, adulterada, out var retorno);
            Assert.Contains("Assinatura difere do calculado", retorno);
            // Without a required group, ValidarLote returns a message naming the missing element
            // instead of the lot.
            var incompleta = assinada.Replace("<transp><modFrete>9</modFrete></transp>", "");
            Assert.Contains("transp/modFrete", new NFeHandler().Handle(new ValidarLote(c, incompleta, new Lote())).Result);
        }

        [Fact]
        public void AssinaComCertificadoDoRepositorioEListaCertificados()
        {
            // PersistKeySet keeps the private key with the store entry after this object is gone.
            var cert = new X509Certificate2(Pfx, "1234", X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // Mono's store keeps the private key only when installed with its certmgr.
            if (Type.GetType("Mono.Runtime") == null)
                store.Add(cert);
            else
                foreach (var acao in new[] { "-add", "-importKey" })
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("certmgr", $"{acao} -c -p 1234 My \"{Pfx}\"") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            try
            {
                // Entries are listed as the subject name and the CNPJ joined by a colon.
                Assert.Contains("EMPRESA TESTE NFEX:11222333000181", new NFeHandler().Handle(new ListarCertificados()).Result);
                Func<string, Configuracao> porNome = nome => new Configuracao(new CertificadoPorNome(nome), new Emitente("SP", Cnpj),
                    Configuracao.eAmbiente.Homologacao, Path.Combine(Dir, "Tecnospeed"), "", "");
                var c = porNome("EMPRESA TESTE NFEX");
                Assert.StartsWith("<enviNFe", new NFeHandler().Handle(new ValidarLote(c, Nota(c, out _), new Lote())).Result);

                var handler = new NFeHandler();
                // An unknown certificate name makes signing return null and leaves a notification
                // that names it on the handler.
                Assert.Null(handler.Handle(new AssinarNFe(porNome("CERTIFICADO INEXISTENTE"), File.ReadAllText(Path.Combine(Dados, "nfe.xml")))).Result);
                Assert.Contains(handler.Notifications, n => n.Message.Contains("CERTIFICADO INEXISTENTE"));
            }
            finally
            {
                store.Close();
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
                // Switches the component back to a file certificate at a path other than Pfx, so
                // later tests don't run with the name-based configuration.
                Cfg(pfx: Outro);
            }
        }

        [Fact]
        public void EnviaConsultaReciboAteAutorizarERejeitaDuplicidade()
        {
            var c = Cfg();
            var assinada = Nota(c, out var chave);
            var recibo = Autorizar(c, assinada, out var retorno);
            Assert.Equal("104", Tag(retorno, "cStat"));
            Assert.Contains($"<chNFe>{chave}</chNFe>", retorno);
            // The receipt echoes the note's DigestValue as digVal next to the status.
            Assert.Contains($"<digVal>{Tag(assinada, "DigestValue")}</digVal><cStat>100</cStat>", retorno);
            Assert.Matches(@"<nProt>\d{15}</nProt>", retorno);

            Thread.Sleep(20);
            // Reuses the first note's number (key digits 26-34), so the second note differs only
            // in its key and the reply reports a duplicate.
            Autorizar(c, Nota(c, out var outra, int.Parse(chave.Substring(25, 9))), out var duplicada);
            Assert.NotEqual(chave, outra);
            Assert.Contains("<cStat>539</cStat>", duplicada);
            // The duplicate reply names the original key and receipt in bracketed fields, which
            // must match the first sending.
            var m = Regex.Match(duplicada, @"\[chNFe:(?<chave>\d{44})\]\w*\[nRec:(?<rec>\d{15})\]");
            Assert.Equal((chave, recibo), (m.Groups["chave"].Value, m.Groups["rec"].Value));

            // An unknown receipt number gets cStat 106.
            Assert.Equal("106", Tag(new NFeHandler().Handle(new ConsultarReciboNFe(c, "351000000000000")).Result, "cStat"));
            // Each new Lote gets its own Id.
            Assert.NotEqual(new Lote().Id, new Lote().Id);
        }

        [Fact]
        public void ConsultaCarregaECancelaNFe()
        {
            var c = Cfg();
            var nfeProc = Autorizada(c, out var chave, out var protocolo);
            // CarregarNFe returns the same XML that Autorizada read from disk.
            Assert.Equal(nfeProc, new NFeHandler().Handle(new CarregarNFe(c, chave)).Result.Xml);
            Assert.Equal("100", Tag(new NFeHandler().Handle(new ConsultarNFe(c, chave)).Result, "cStat"));

            // A wrong protocol number is refused with 222; with the real one the cancellation
            // succeeds and the note's status moves from 100 to 101.
            Assert.Contains("<cStat>222</cStat>", new NFeHandler().Handle(new CancelarNFe(c, chave, "135000000000001", Justificativa, 1)).Result);
            Assert.Contains("<cStat>135</cStat>", new NFeHandler().Handle(new CancelarNFe(c, chave, protocolo, Justificativa, 1)).Result);
            Assert.Equal("101", Tag(new NFeHandler().Handle(new ConsultarNFe(c, chave)).Result, "cStat"));

            var curta = new CancelarNFe(c, chave, protocolo, "curta", 1);
            // A too-short justification fails the command's own checks, so the handler returns
            // null and the command holds a notification on Justificativa.
            Assert.Null(new NFeHandler().Handle(curta).Result);
            Assert.Contains(curta.Notifications, n => n.Property == "Justificativa");
            // A key one digit short of 44 is rejected when the command is built.
            Assert.Contains(new ConsultarNFe(c, chave.Substring(1)).Notifications, n => n.Message == "Chave inválida");
            // A key with no saved note gives null.
            Assert.Null(new NFeHandler().Handle(new CarregarNFe(c, new string('0', 44))).Result);
        }

        [Fact]
        public void CartaDeCorrecaoEPdfs()
        {
            var c = Cfg();
            var nfeProc = Autorizada(c, out var chave, out var protocolo);
            Assert.Contains("<cStat>135</cStat>", new NFeHandler().Handle(new EnviarCCe(c, chave, "Corrige o endereco do destinatario", 1)).Result);
            // Repeating the same correction with the same sequence 1 gets 573 instead of 135.
            Assert.Contains("<cStat>573</cStat>", new NFeHandler().Handle(new EnviarCCe(c, chave, "Corrige o endereco do destinatario", 1)).Result);

            var danfe = Path.Combine(Dir, "Danfe", chave + ".pdf");
            var cce = Path.Combine(Dir, "CCe", chave + ".pdf");
            Assert.True(new NFeHandler().Handle(new ImprimirDanfe(c, nfeProc, danfe)).Result);
            // The CC-e PDF is printed from the event XML the component saved under the key with
            // tipo cce.
            Assert.True(new NFeHandler().Handle(new ImprimirCCe(c, File.ReadAllText(Xml(chave, "cce")), cce)).Result);
            // Code page 28591 maps each byte to one character, so the plain-text parts of the PDF
            // can be searched as strings.
            var textoDanfe = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(danfe));
            var textoCCe = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(cce));
            Assert.StartsWith("%PDF-", textoDanfe);
            Assert.Contains(protocolo, textoDanfe);
            Assert.Contains("Corrige o endereco do destinatario", textoCCe);
            Assert.EndsWith("%%EOF\n", textoCCe);
        }

        [Fact]
        public void ManifestacaoSomenteDoDestinatario()
        {
            var c = Cfg();
            Autorizada(c, out var chave, out _);
            // Manifestation is accepted from the recipient's configuration (135), while the
            // issuer's gets 650.
            Assert.Contains("<cStat>135</cStat>", new NFeHandler().Handle(new EnviarManifestacaoNFe(Cfg(Dest), chave, 1, "Confirmo a operacao realizada")).Result);
            Assert.Contains("<cStat>650</cStat>", new NFeHandler().Handle(new EnviarManifestacaoNFe(c, chave, 1, "Confirmo a operacao realizada")).Result);
            var nao = new NFeHandler().Handle(new EnviarManifestacaoNFe(Cfg(Dest), chave, 4, "A mercadoria nunca foi entregue")).Result;
            Assert.Contains("<cStat>135</cStat>", nao);
            Assert.Matches(@"^\d+$", Tag(nao, "idLote"));
            // Type 0 is rejected by the command's checks on Tipo.
            Assert.Contains(new EnviarManifestacaoNFe(Cfg(Dest), chave, 0, "Confirmo a operacao realizada").Notifications, n => n.Property == "Tipo");
        }

        [Fact]
        public void InutilizaFaixaNaoUsada()
        {
            var c = Cfg();
            // Reserves ten numbers at once: if _numero was 5000, n is 5010, numbers 5005-5009 are
            // voided and 5010 is then authorized.
            var n = Interlocked.Add(ref _numero, 10);
            var retorno = new NFeHandler().Handle(new InutilizarNFe(c, "1", n - 5, n - 1, Justificativa)).Result;
            Assert.Equal(("102", (n - 5).ToString(), (n - 1).ToString()), (Tag(retorno, "cStat"), Tag(retorno, "nNFIni"), Tag(retorno, "nNFFin")));
            Assert.Matches(@"^\d{15}$", Tag(retorno, "nProt"));
            Autorizar(c, Nota(c, out _, n), out _);
            // Voiding a number already authorized is refused with 241.
            Assert.Equal("241", Tag(new NFeHandler().Handle(new InutilizarNFe(c, "1", n, n, Justificativa)).Result, "cStat"));
        }

        [Fact]
        public void ConsultaCadastroDosContribuintesConhecidos()
        {
            var c = Cfg();
            Autorizada(c, out _, out _);
            // The CNPJ is accepted with punctuation; the reply gives status 111 with the
            // recipient's name and IE.
            var retorno = new NFeHandler().Handle(new ConsultarCadastro(c, "99.888.777/0001-61", "CNPJ", "SP")).Result;
            Assert.Equal(("111", "CLIENTE", "222333444555"), (Tag(retorno, "cStat"), Tag(retorno, "xNome"), Tag(retorno, "IE")));
            // The same CNPJ queried in RJ gets 259.
            Assert.Equal("259", Tag(new NFeHandler().Handle(new ConsultarCadastro(c, Dest, "CNPJ", "RJ")).Result, "cStat"));
        }

        /// <summary>
        /// Takes the Base64 text of the first docZip element, decodes it and gunzips it back to XML
        /// text.
        /// </summary>
        static string Unzip(string xml) =>
            new StreamReader(new GZipStream(new MemoryStream(Convert.FromBase64String(Regex.Match(xml, "<docZip[^>]*>([^<]*)<").Groups[1].Value)), CompressionMode.Decompress)).ReadToEnd();

        [Fact]
        public void DistribuicaoDeDocumentosAoDestinatario()
        {
            var c = Cfg();
            var nfeProc = Autorizada(c, out var chave, out var protocolo);
            var dest = Cfg(Dest);
            // The recipient downloads the note by key, identical to the issuer's saved file.
            Assert.Equal(nfeProc, Unzip(new NFeHandler().Handle(new BaixarNFe(dest, chave)).Result));
            // The NSU queried is the protocol number from its sixth digit on, parsed as an
            // integer.
            var nsu = int.Parse(protocolo.Substring(5));
            Assert.Equal(nfeProc, Unzip(new NFeHandler().Handle(new ConsultarDistribuicaoDFe(dest, nsu)).Result));
            // Querying without an NSU still answers 138.
            Assert.Contains("<cStat>138</cStat>", new NFeHandler().Handle(new ConsultarDistribuicaoDFe(dest)).Result);
            // The issuer is refused the download with 641.
            Assert.Contains("<cStat>641</cStat>", new NFeHandler().Handle(new BaixarNFe(c, chave)).Result);
        }

        /// <summary>
        /// Writes the subject, sender, body, port, an empty value, the server and the user, in that
        /// order, to the e-mail settings.
        /// </summary>
        static void Gravar(int porta, string servidor = "127.0.0.1", string usuario = "") =>
            new ConfigHandler().Handle(new GravarConfiguracaoEmail("NF-e emitida", "emissor@teste.local", "Segue a nota", porta, "", servidor, usuario));

        [Fact]
        public void ConfiguracaoDeEmailGravadaSobreviveAoReinicio()
        {
            Cfg();
            Gravar(2525, "smtp.teste.local", "usuario");
            // Switching to the other certificate copy serves as the restart before the settings
            // are read back.
            Cfg(pfx: Outro);
            var lida = new ConfigHandler().Handle(new LerConfiguracaoEmail()).Result;
            Assert.Equal((2525, "smtp.teste.local", "usuario", "NF-e emitida"), (lida.Porta, lida.ServidorSmtp, lida.Usuario, lida.Assunto));
        }

        [Fact]
        public void EnviaOsQuatroEmailsETestaAConfiguracao()
        {
            using (var smtp = new SmtpTeste())
            {
                var c = Cfg();
                Gravar(smtp.Porta);
                // An empty result means the test message went out, and the local server receives
                // it for that address.
                Assert.Equal("", new ConfigHandler().Handle(new TestarEmailConfig("teste@teste.local")).Result);
                Assert.Contains("<teste@teste.local>", smtp.Proxima());

                Autorizada(c, out var chave, out var protocolo);
                Assert.True(new NFeHandler().Handle(new EnviarEmailNFe(c, chave, "cliente@teste.local")).Result);
                var nfe = smtp.Proxima();
                // The note mail goes to the recipient plus the configuration's copy address, with
                // the note XML and a PDF attached.
                Assert.True(nfe.Contains("<cliente@teste.local>") && nfe.Contains("<copia@teste.local>") && nfe.Contains($"{chave}-nfe.xml") && nfe.Contains(".pdf"));

                // The CC-e reply carries the note's dest/email, where the desktop app sends its e-mail.
                var emailDest = Tag(new NFeHandler().Handle(new EnviarCCe(c, chave, "Corrige o endereco do destinatario", 1)).Result, "emailDest");
                Assert.Equal("cliente@teste.local", emailDest);
                Assert.True(new NFeHandler().Handle(new EnviarEmailCCe(c, chave, emailDest)).Result);
                Assert.Contains($"{chave}-cce.xml", smtp.Proxima());

                var anexo = Path.Combine(Dir, "anexo.txt");
                File.WriteAllText(anexo, "boleto");
                var danfe = Path.Combine(Dir, "email.pdf");
                // A DANFE is printed first so it can be attached with the XML and the extra file.
                new NFeHandler().Handle(new ImprimirDanfe(c, File.ReadAllText(Xml(chave, "nfe")), danfe));
                Assert.True(new NFeHandler().Handle(new EnviarEmailNFeAnexo(c, danfe, Xml(chave, "nfe"), anexo, "cliente@teste.local")).Result);
                Assert.Contains("anexo.txt", smtp.Proxima());

                new NFeHandler().Handle(new CancelarNFe(c, chave, protocolo, Justificativa, 1));
                Assert.True(new NFeHandler().Handle(new EnviarEmailCancelamento(c, chave, "cliente@teste.local")).Result);
                // The cancellation mail carries an attachment whose name includes caneve-ret.
                Assert.Contains("caneve-ret", smtp.Proxima());

                // An empty recipient makes sending fail.
                Assert.False(new NFeHandler().Handle(new EnviarEmailNFe(c, chave, "")).Result);
                smtp.Dispose();
                // With the server stopped, the configuration test returns an error text.
                Assert.NotEqual("", new ConfigHandler().Handle(new TestarEmailConfig("teste@teste.local")).Result);
            }
        }

        [Fact]
        public void CompactaEDescompacta7z()
        {
            var arquivo = Path.Combine(Dir, "7z", "nota.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllText(arquivo, "<NFe>conteudo</NFe>");
            // The original is deleted after compressing, so only decompression can recreate it.
            Assert.True(SevenZip.Compress(arquivo, arquivo + ".7z", true));
            File.Delete(arquivo);
            Assert.True(SevenZip.Decompress(arquivo + ".7z", Path.GetDirectoryName(arquivo)));
            Assert.Equal("<NFe>conteudo</NFe>", File.ReadAllText(arquivo));
        }
    }
}
