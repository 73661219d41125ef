/*
 * Runs the WCF service classes end to end for one company whose output goes to a temp folder. Each
 * test builds a note with GerarXml, sends it through Sefaz.EnvioNFe or straight to SefazHandler
 * with 005's commands, then checks the returned data and the files left under Dir. Autorizar is
 * the shared first step for most tests, and its authorized note then feeds the queries, events,
 * PDFs and e-mails. Note numbers come from one static counter bumped with Interlocked, so a
 * duplicate is only sent where a test resends a number on purpose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using NFeModelo55Emissor.Sefaz.Handlers;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Wcf;
using NFeModelo55Emissor.Wcf.DataContracts;
using NFeModelo55Emissor.Xml.Parse;
using NFeModelo55Emissor.ZalroRen;
using Xunit;
using Cmd = NFeModelo55Emissor.Sefaz.Commands;

namespace NFeModelo55.Tests
{
    // The WCF services as the launcher's hosts create them (new Sefaz(), new Tecnospeed()), over the
    // NFeX stand-in, for one company whose output folder is a temp folder. The component is one per
    // process, so the tests that use it share a collection and do not run side by side.
    [Collection("NFeX")]
    public class SefazWcfTests
    {
        /// <summary>
        /// The issuer's CNPJ in every note and config; ConsultaCadastro also looks it up, and its
        /// saved file is named after it.
        /// </summary>
        const string Cnpj = "11222333000181";
        /// <summary>
        /// A new folder per run, named by a Guid, so GuardaNFe, Cancelamento and the other output
        /// folders start empty and never clash with earlier runs.
        /// </summary>
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sefaz-" + Guid.NewGuid().ToString("N"))).FullName;
        // A copy per run: the component takes the company's folders only when the certificate changes.
        static readonly string Pfx = copiar(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tecnospeed", "Data", "empresa.pfx"));
        /// <summary>
        /// The start is random between 1000 and 89999, so separate runs are unlikely to reuse note
        /// numbers. All tests take their numbers from here through Interlocked.
        /// </summary>
        static int _numero = new Random().Next(1000, 90000);

        /// <summary>
        /// Runs before the first test touches a service, so the launcher is the entry assembly by
        /// the time the services write their logs.
        /// </summary>
        static SefazWcfTests() => Apoio.Hospedar();

        /// <summary>
        /// Keeps the file name and copies into Dir. File.Copy would throw on an existing target,
        /// which a fresh Dir rules out.
        /// </summary>
        static string copiar(string arquivo)
        {
            var destino = Path.Combine(Dir, Path.GetFileName(arquivo));
            File.Copy(arquivo, destino);
            return destino;
        }

        /// <summary>
        /// The config as the WCF side takes it. Only the 7z test sets compactar.
        /// </summary>
        static ConfiguracaoDataContract Cfg(bool compactar = false) => new ConfiguracaoDataContract
        {
            DiretorioSaida = Dir, Uf = "SP", Cnpj = Cnpj, CaminhoCertificado = Pfx, SenhaCertificado = "1234",
            CompactarArquivos = compactar, EmailsCC = "", Logotipo = ""
        };

        // The same company as Cfg(), as 005's commands take it.
        static SefazConfig Config() => new SefazConfig(Dir, null, false, "SP", Cnpj, null, Pfx, "1234", "", "");

        // A note as 004 GerarXml makes it, without key, signature or environment.
        static string Nota(int numero, bool comItens = true, int dias = 2)
        {
            // One address is shared by the issuer and the recipient, with the city code equal to
            // Identificacao.Municipio.
            var end = new Endereco { Logradouro = "RUA A", Numero = "10", Bairro = "CENTRO", CMunicipio = 3550308, Municipio = "SAO PAULO", UF = "SP", CEP = "01001-000" };
            // Ambiente is 1 and Emissao lies dias days back, yet the first test expects the saved
            // note to carry tpAmb 2 and today's date. Sending therefore rewrites both.
            var info = new InfoNFe
            {
                Identificacao = new Identificacao { Numero = numero, Serie = 1, UF = "SP", Municipio = 3550308, Emissao = DateTime.Now.AddDays(-dias), NaturezaOperacao = "VENDA", Tipo = 1, Finalidade = 1, FormaEmissao = 1, Ambiente = 1, Consumidor = 1, PresencaConsumidor = 1, Processo = 0 },
                Emitente = new Emitente { CNPJ = Cnpj, IE = "111111111111", Nome = "EMPRESA TESTE SEFAZ LTDA", CRT = 3, Endereco = end },
                Destinatario = new Destinatario { CNPJ = "33444555000172", RazaoSocial = "CLIENTE", Email = "cliente@teste.com", Endereco = end },
                Totais = new Total { ICMS = new ICMSTotal { TotalProdutosServicos = 10, TotalNFe = 10 } },
                Transporte = new Transporte { Modalidade = 9 },
                Cobranca = new Cobranca()
            };
            // Without items the note has no det element, which ValidarLote reports.
            if (comItens)
                info.Itens.Add(new Item
                {
                    Produto = new Produto { Codigo = "1", Descricao = "PRODUTO", NCM = "84713012", CFOP = "5102", Quantidade = 1, ValorUnitario = 10, QuantidadeTributaria = 1, ValorUnitarioTributario = 10, CompoeTotal = true },
                    Impostos = new Impostos { Icms = new ICMS { CST = 0 }, IPI = new Imposto { CST = 53 }, PIS = new Imposto { CST = 7 }, Cofins = new Imposto { CST = 7 } }
                });
            // Returns the XML text without a key or signature, which the service adds on send.
            return new GerarXml(info).GetXml().OuterXml;
        }

        /// <summary>
        /// Sends one fresh note and fails the calling test unless the call succeeded and its single
        /// note came back with status 100. On failure, the notifications are joined into the
        /// message.
        /// </summary>
        static LoteDataContract Autorizar(bool compactar = false)
        {
            var r = new Sefaz().EnvioNFe(Cfg(compactar), Nota(Interlocked.Increment(ref _numero)));
            Assert.True(r.Sucesso, string.Join(";", r.Notificacoes.Values));
            Assert.Equal("100", r.Dados.Notas.Single().Status);
            return r.Dados;
        }

        /// <summary>
        /// Notas[].Chave holds NFe followed by 44 digits (see the regex in the first test). Event
        /// calls and file names take just the digits.
        /// </summary>
        static string Chave44(LoteDataContract lote) => lote.Notas[0].Chave.Replace("NFe", "");

        [Fact]
        public void EnvioNFe_AssinaEnviaEAnexaOProtocolo_RecusaDuplicidadeEXmlVazio()
        {
            // Kept in a local so the same number can be resent below for the duplicate check.
            int numero = Interlocked.Increment(ref _numero);
            var r = new Sefaz().EnvioNFe(Cfg(), Nota(numero));

            Assert.True(r.Sucesso, string.Join(";", r.Notificacoes.Values));
            Assert.Equal(StatusLote.Processado, r.Dados.StatusLote);
            var nota = r.Dados.Notas.Single();
            Assert.Matches(@"^NFe\d{44}$", nota.Chave);
            Assert.Equal("100", nota.Status);
            // The stored copy is named by the prefixed key and holds the note with its protocol,
            // so it parses as an authorized note.
            var proc = new ParseDocumentoFiscal(File.ReadAllText(Path.Combine(Dir, "GuardaNFe", nota.Chave + ".xml")));
            Assert.Equal(eTipoDocumentoFiscal.NotaAutorizada, proc.TipoDocFiscal);
            Assert.Equal(nota.Chave, proc.Protocolos.Single().Chave);
            Assert.True(proc.NFes.Single().InfNFe.Assinatura);
            // Whitespace must survive loading: any change to the signed content breaks the digest,
            // and CheckSignature would fail.
            var salva = new XmlDocument { PreserveWhitespace = true };
            salva.Load(Path.Combine(Dir, "GuardaNFe", nota.Chave + ".xml"));
            var assinatura = new SignedXml(salva);
            assinatura.LoadXml((XmlElement)salva.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(assinatura.CheckSignature());
            // Nota dated the note two days back; the sent note carries today's date instead.
            Assert.Equal(DateTime.Today, proc.NFes[0].InfNFe.Emissao.Date);
            Assert.Contains("<tpAmb>2</tpAmb>", proc.Xml);
            Assert.Contains("<protNFe", nota.Xml);

            // The same number resent is answered with 539. Its motivo names the key of the note
            // already authorized, without the NFe prefix.
            var dup = new Sefaz().EnvioNFe(Cfg(), Nota(numero)).Dados.Notas.Single();
            Assert.Equal("539", dup.Status);
            Assert.Contains($"[chNFe:{nota.Chave.Substring(3)}]", dup.Motivo);

            // An empty XML is refused before any send, with the message keyed under Xml.
            var vazio = new Sefaz().EnvioNFe(Cfg(), "");
            Assert.False(vazio.Sucesso);
            Assert.Equal("O Xml não pode ser vazio!", vazio.Notificacoes["Xml"]);
            var config = Config();
            // The handler path reports the same check as a rejected lot whose Motivo starts with
            // the field name.
            var recusado = new SefazHandler().Handle(new Cmd.EnvioNFe(config, "")).Result;
            Assert.Equal(NFeModelo55Emissor.Sefaz.Entities.eStatusLote.Rejeitado, recusado.StatusLote);
            Assert.StartsWith("Xml: O Xml não pode ser vazio!", recusado.Motivo);

            // A submission resumed from its saved status and Evento.xml.
            var status = new NFeModelo55Emissor.Sefaz.Entities.EnvioEntity { Id = new DateTime(2020, 1, 2, 3, 4, 5), SefazConfig = config };
            // The folder name matches the status Id, formatted as Envio_ followed by
            // yyyy.MM.dd_HH.mm.ss. The folder holds the note to send as Evento.xml.
            var pasta = Directory.CreateDirectory(Path.Combine(Dir, "Envio_2020.01.02_03.04.05")).FullName;
            File.WriteAllText(Path.Combine(pasta, "Evento.xml"), Nota(Interlocked.Increment(ref _numero)));
            File.WriteAllText(Path.Combine(pasta, "status.json"), Newtonsoft.Json.JsonConvert.SerializeObject(status));
            // Passing the status file instead of XML makes the handler pick up the saved
            // submission and finish it. The resumed note still gets 100.
            var retomado = new SefazHandler().Handle(new Cmd.EnvioNFe(config, new FileInfo(Path.Combine(pasta, "status.json")))).Result;
            Assert.Equal("100", retomado.Notas.Single().Status);
        }

        [Fact]
        public void ConsultaRecibo_DeUmLoteEnviado()
        {
            var lote = Autorizar();

            // Queries by the receipt of the lot just sent; the note is found by its prefixed key.
            var r = new Sefaz().ConsultaRecibo(Cfg(), lote.Notas[0].Xml, lote.Recibo);
            Assert.True(r.Sucesso);
            Assert.Equal(StatusLote.Processado, r.Dados.StatusLote);
            Assert.Equal("100", r.Dados.Notas.Single(n => n.Chave == lote.Notas[0].Chave).Status);

            // An unknown receipt yields a rejected lot rather than a failed call. An empty receipt
            // fails validation under Recibo.
            Assert.Equal(StatusLote.Rejeitado, new Sefaz().ConsultaRecibo(Cfg(), lote.Notas[0].Xml, "999999999999999").Dados.StatusLote);
            Assert.True(new Sefaz().ConsultaRecibo(Cfg(), lote.Notas[0].Xml, "").Notificacoes.ContainsKey("Recibo"));
        }

        [Fact]
        public void ValidarLote_VazioParaNotaValidaOuOMotivo()
        {
            // For a valid note, Dados is the empty string.
            Assert.Equal("", new Sefaz().ValidarLote(Cfg(), Nota(Interlocked.Increment(ref _numero))).Dados);
            // Dated in an earlier month: the key takes the month of the new dhEmi.
            var validacao = new Cmd.ValidaLote(Config(), Nota(Interlocked.Increment(ref _numero), dias: 40));
            // The handler rewrites the command's Xml in place: the key read back below exists only
            // after this call.
            Assert.Equal("", new SefazHandler().Handle(validacao).Result);
            var inf = new ParseDocumentoFiscal(validacao.Xml).NFes[0].InfNFe;
            // After the NFe prefix and the two-digit state code, characters 5 to 8 hold the
            // emission's year and month. They must match the rewritten dhEmi, not the date forty
            // days back.
            Assert.Equal(inf.Emissao.ToString("yyMM"), inf.Chave.Substring(5, 4));

            // A note without items fails validation. The motivo names the missing det element and
            // does not echo the batch envelope.
            var motivo = new Sefaz().ValidarLote(Cfg(), Nota(Interlocked.Increment(ref _numero), comItens: false)).Dados;
            Assert.Contains("det", motivo);
            Assert.DoesNotContain("<enviNFe", motivo);
        }

        [Fact]
        public void CancelaNFeECartaCorrecao_GuardadasERecusadasComTextoCurto()
        {
            var lote = Autorizar();
            string chave = Chave44(lote);
            // The authorization protocol number, which the cancellation event needs.
            string protocolo = new ParseDocumentoFiscal(lote.Notas[0].Xml).Protocolos[0].Numero;
            var sefaz = new Sefaz();

            // Sequence 1 of the correction letter. The event result is parsed from Dados, and a
            // copy is saved under CartaCorrecao, named CCe plus the key and the sequence.
            var cce = sefaz.CartaCorrecao(Cfg(), chave, "Correcao do endereco do destinatario", 1);
            Assert.True(cce.Sucesso);
            Assert.Equal("135", new ParseDocumentoFiscal(cce.Dados).Evento.Retorno.Status);
            Assert.True(File.Exists(Path.Combine(Dir, "CartaCorrecao", $"CCe{chave}.1.xml")));
            // A text as short as "curto" is refused before sending, notified under Texto.
            var curta = sefaz.CartaCorrecao(Cfg(), chave, "curto", 2);
            Assert.False(curta.Sucesso);
            Assert.True(curta.Notificacoes.ContainsKey("Texto"));

            // Cancels after the correction letter. The saved file is named Canc plus the key, with
            // no sequence.
            var canc = sefaz.CancelaNFe(Cfg(), chave, protocolo, "Cancelamento por erro de digitacao", 1);
            Assert.True(canc.Sucesso);
            Assert.Equal("135", new ParseDocumentoFiscal(canc.Dados).Evento.Retorno.Status);
            Assert.True(File.Exists(Path.Combine(Dir, "Cancelamento", $"Canc{chave}.xml")));
            // A short justification is refused, notified under Justificativa.
            var semJust = sefaz.CancelaNFe(Cfg(), chave, protocolo, "curta", 2);
            Assert.False(semJust.Sucesso);
            Assert.True(semJust.Notificacoes.ContainsKey("Justificativa"));
        }

        [Fact]
        public void Inutilizacao_GuardadaPelaFaixaERecusadaComFimAntesDoInicio()
        {
            // Reserves ten numbers and uses three from the middle, so the range cannot overlap
            // numbers other tests take. For example, counter 5000 becomes 5010, so ini is 5005 and
            // the range is 5005 to 5007.
            int ini = Interlocked.Add(ref _numero, 10) - 5;
            // Series 1, from ini to ini+2; the result file is named by the series and both ends of
            // the range.
            var r = new Sefaz().Inutilizacao(Cfg(), "1", ini, ini + 2, "Numeracao pulada por falha no sistema");
            Assert.True(r.Sucesso);
            var inut = new ParseDocumentoFiscal(r.Dados);
            Assert.Equal("102", inut.Inutilizacao.Status);
            Assert.True(File.Exists(Path.Combine(Dir, "Inutilizacao", $"Inut.1.{ini}.{ini + 2}.xml")));

            // Reversed ends fail validation, notified under Fim.
            var invertida = new Sefaz().Inutilizacao(Cfg(), "1", ini + 2, ini, "Numeracao pulada por falha no sistema");
            Assert.False(invertida.Sucesso);
            Assert.True(invertida.Notificacoes.ContainsKey("Fim"));
        }

        [Fact]
        public void GeraPdfNFeEGeraPdfCCe()
        {
            var lote = Autorizar();
            var sefaz = new Sefaz();

            // Dados is the path of the generated DANFE, whose content must start with the PDF
            // header.
            var danfe = sefaz.GeraPdfNFe(Cfg(), lote.Notas[0].Xml).Dados;
            Assert.EndsWith(".pdf", danfe);
            Assert.StartsWith("%PDF", File.ReadAllText(danfe));

            // One PDF per sequence, each printed from its own event.
            foreach (var (sequencia, texto) in new[] { (1, "Correcao da quantidade de volumes"), (2, "Correcao da especie dos volumes") })
            {
                // Each sequence issues its own letter, and its PDF is printed from that event's
                // XML.
                var cce = sefaz.CartaCorrecao(Cfg(), Chave44(lote), texto, sequencia).Dados;
                var pdf = sefaz.GeraPdfCCe(Cfg(), cce).Dados;
                // The PDF name pads the sequence to two digits (01, 02), unlike the XML name,
                // which uses the bare number.
                Assert.EndsWith($"CCe{Chave44(lote)}.0{sequencia}.pdf", pdf);
                // Each PDF must show its own letter's text, not the first letter's.
                Assert.Contains(texto, File.ReadAllText(pdf));
            }
        }

        [Fact]
        public void EmailConfig_GravadaLidaETestada()
        {
            // A local SMTP listener on a free port. Disposing it stops the listener.
            using (var smtp = new SmtpTeste())
            {
                var tecno = new Tecnospeed();
                // Saves e-mail settings that point at the listener. A second instance reads them
                // back, so the settings outlive the object that saved them.
                tecno.SetEmailConfig(new EmailDataContract { Assunto = "NF-e", EmailRemetente = "nfe@empresa.com", Mensagem = "Segue a nota", Porta = smtp.Porta, ServidorSmtp = "127.0.0.1", Usuario = "", Senha = "" });

                var lida = new Tecnospeed().GetEmailConfig();
                Assert.Equal(smtp.Porta, lida.Porta);
                Assert.Equal("127.0.0.1", lida.ServidorSmtp);
                Assert.Equal("nfe@empresa.com", lida.EmailRemetente);

                // An empty string means the test mail went through. The message the listener
                // captured must carry the recipient in its envelope.
                Assert.Equal("", tecno.TestarEmailConfig("teste@cliente.com"));
                Assert.Contains("RCPT TO:<teste@cliente.com>", smtp.Proxima());
            }
        }

        [Fact]
        public void EnvioEmailNFeCCeECancelamento()
        {
            using (var smtp = new SmtpTeste())
            {
                var lote = Autorizar();
                string chave = Chave44(lote);
                var sefaz = new Sefaz();
                // Starts from the stored e-mail settings and redirects only the server and port to
                // this listener, since they may still point elsewhere.
                var email = new Tecnospeed().GetEmailConfig();
                email.ServidorSmtp = "127.0.0.1";
                email.Porta = smtp.Porta;
                new Tecnospeed().SetEmailConfig(email);

                // Each send returns true in Dados, and the listener's next message is checked. The
                // note's mail names a PDF, and the event mails mention the key.
                Assert.True(sefaz.EnvioEmailNFe(Cfg(), chave, "nfe@cliente.com").Dados);
                Assert.Contains(".pdf", smtp.Proxima());

                // The correction letter, and the cancellation below, must exist before their
                // e-mails are sent.
                sefaz.CartaCorrecao(Cfg(), chave, "Correcao do endereco do destinatario", 1);
                Assert.True(sefaz.EnvioEmailCCe(Cfg(), chave, "cce@cliente.com").Dados);
                Assert.Contains(chave, smtp.Proxima());

                string protocolo = new ParseDocumentoFiscal(lote.Notas[0].Xml).Protocolos[0].Numero;
                sefaz.CancelaNFe(Cfg(), chave, protocolo, "Cancelamento por erro de digitacao", 1);
                Assert.True(sefaz.EnvioEmailCancelamento(Cfg(), chave, "canc@cliente.com").Dados);
                Assert.Contains(chave, smtp.Proxima());
            }
        }

        [Fact]
        public void ListaCertificado_DoRepositorioDoUsuario()
        {
            // The certificate goes into the current user's personal store only for this call and
            // is removed in finally.
            var cert = new X509Certificate2(Pfx, "1234");
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            try
            {
                // ListaCertificado returns text entries, and one of them must contain the
                // certificate's subject name.
                Assert.Contains(new Sefaz().ListaCertificado(), c => c.Contains("EMPRESA TESTE NFEX"));
            }
            finally
            {
                store.Remove(cert);
                store.Close();
            }
        }

        [Fact]
        public void SefazHandler_BaixaNFeEConsultaCadastro()
        {
            var lote = Autorizar();
            string chave = Chave44(lote);
            // The recipient downloads the note (the authority keeps it from its issuer).
            var destinatario = new SefazConfig(Dir, null, false, "SP", "33444555000172", null, Pfx, "1234", "", "");
            new SefazHandler().Handle(new Cmd.BaixaNFe(destinatario, chave));
            // The download lands in GuardaNFe as NFe, key and .Download.xml, and holds the
            // authorized note with its protocol.
            var baixada = new ParseDocumentoFiscal(File.ReadAllText(Path.Combine(Dir, "GuardaNFe", $"NFe{chave}.Download.xml")));
            Assert.Equal(eTipoDocumentoFiscal.NotaAutorizada, baixada.TipoDocFiscal);
            Assert.Equal(lote.Notas[0].Chave, baixada.Protocolos[0].Chave);

            var config = Config();
            // Looks up the issuer's own CNPJ in SP. The answer holds its name and is saved under
            // ConsultaCadastro as CNPJ.UF.xml.
            var cadastro = new SefazHandler().Handle(new Cmd.ConsultaCadastro(config, Cnpj, Cmd.eTipoDocumento.CNPJ, "SP")).Result;
            Assert.Contains("EMPRESA TESTE SEFAZ LTDA", cadastro);
            Assert.True(File.Exists(Path.Combine(Dir, "ConsultaCadastro", $"{Cnpj}.SP.xml")));
        }

        [Fact]
        public void CompactarArquivos_GuardaEm7zELeNoPassoSeguinte()
        {
            // With CompactarArquivos on, the returned XML is still plain text, while the stored
            // copy exists only as a .7z archive.
            var lote = Autorizar(compactar: true);

            Assert.Contains("<protNFe", lote.Notas[0].Xml);
            var guardada = Path.Combine(Dir, "GuardaNFe", lote.Notas[0].Chave + ".xml");
            Assert.True(File.Exists(guardada + ".7z"));
            Assert.False(File.Exists(guardada));
            // No uncompressed copy of the note may remain anywhere under Dir.
            Assert.Empty(Directory.GetFiles(Dir, lote.Notas[0].Chave + ".xml", SearchOption.AllDirectories));
        }

        [Fact]
        public void Launcher_AtualizaAbreOsServicosEDepoisOApp()
        {
            // A separate deploy folder gets the DLLs and the launcher, so its config and LogErro
            // stay apart from the test host's.
            var dir = Directory.CreateDirectory(Path.Combine(Dir, "deploy")).FullName;
            foreach (var f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith("NFeModelo55Deploy.exe")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            // The updater and the app: small programs that add a line to the launcher's log.
            const string prog = "#!/bin/sh\nsleep 1\nd=LogErro/$(date +%F); mkdir -p $d; echo {0} >> $d/deploy.log\n";
            // The {0} placeholder becomes the line each script writes. Both scripts sleep one
            // second, then append to LogErro/<current date>/deploy.log, the log file the
            // assertions read.
            File.WriteAllText(Path.Combine(dir, "upd.sh"), string.Format(prog, "UPDATE-FIM"));
            File.WriteAllText(Path.Combine(dir, "app.sh"), string.Format(prog, "APP"));
            // The scripts need the execute bit before the launcher can start them.
            Process.Start(new ProcessStartInfo("chmod", "+x upd.sh app.sh") { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();
            // Points the launcher's updatename and appname settings at the two scripts.
            File.WriteAllText(Path.Combine(dir, "NFeModelo55Deploy.exe.config"),
                "<configuration><appSettings><add key=\"updatename\" value=\"upd.sh\" /><add key=\"appname\" value=\"app.sh\" /></appSettings></configuration>");

            // Runs the launcher under Mono with MONO_IOMAP=all, so differences in path case and
            // separators are tolerated. It must exit within sixty seconds.
            var psi = new ProcessStartInfo("mono", "NFeModelo55Deploy.exe") { WorkingDirectory = dir, UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Assert.True(Process.Start(psi).WaitForExit(60000));

            // Exactly one deploy.log may exist under LogErro.
            var log = File.ReadAllLines(Directory.GetFiles(Path.Combine(dir, "LogErro"), "deploy.log", SearchOption.AllDirectories).Single()).ToList();
            int upd = log.IndexOf("UPDATE-FIM"), app = log.IndexOf("APP");
            int sefaz = log.FindIndex(l => l.EndsWith("Status do WCF Sefaz Opened")), tecno = log.FindIndex(l => l.EndsWith("Status do WCF Tecno Opened"));
            // The required order is the updater's line first (index 0), then the Sefaz and Tecno
            // services opening, then the app. Any other order fails and prints the whole log.
            Assert.True(upd == 0 && sefaz > upd && tecno > sefaz && app > tecno, string.Join("\n", log));
        }
    }
}
