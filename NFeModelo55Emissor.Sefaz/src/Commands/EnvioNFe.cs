/*
 * Sends invoices in one batch. Validar also requires the parsed document to hold an invoice, or to
 * be an event with a note still lacking a protocol. Executar prepares each NFe in turn: it sets
 * environment and issue time, gets the key and signature from the handler, saves the signed note
 * and joins it into the batch text. enviarLote then submits the batch and copies the receipt into
 * EnvioStatus, which is what Executar returns.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Sefaz.Entities;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Shared.Entities;
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Xml.Parse;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace NFeModelo55Emissor.Sefaz.Commands {
    public class EnvioNFe : Envio<EnvioEntity> {

        public EnvioNFe(SefazConfig sefazConfig, string xml)
            : base(sefazConfig, xml) { }

        public EnvioNFe(SefazConfig sefazConfig, FileInfo arquivoevento)
            : base(sefazConfig, arquivoevento) { }

        protected override void Validar() {
            base.Validar();
            AddNotifications(new Contract()
                .Requires()
                .IsTrue(xmlvalido(), "Xml", $"Não há nota fiscal ou o tipo é inválido = {_docfiscal.TipoDocFiscal}"));
        }

        internal override EnvioEntity Executar() {
            if (Valid) {
                var xml = new StringBuilder();

                foreach (var nfe in _docfiscal.NFes) {
                    // Environment and issue time go in before the key is built from InfNFe, so the
                    // key matches the final note.
                    nfe.AlterarAmbiente(SefazConfig.Producao);
                    nfe.AlterarEmissao(DateTime.Now);

                    var chave = criarChave(nfe.InfNFe);
                    // criarChave merges the handler's notifications, so any failure shows here;
                    // the loop stops and the batch is marked Rejeitado without being sent.
                    if (Invalid) {
                        EnvioStatus.StatusLote = eStatusLote.Rejeitado;
                        break;
                    }
                    nfe.AlterarChave(chave);

                    var nota = assinarNfe(nfe.Xml);
                    if (Invalid) {
                        EnvioStatus.StatusLote = eStatusLote.Rejeitado;
                        break;
                    }
                    // Signed notes are joined one per line to form the batch text given to
                    // enviarLote.
                    xml.AppendLine(nota);
                    salvarNota(nfe, nota);
                }

                // After a break Valid is false, so a batch with any failed note is not sent.
                if (Valid)
                    enviarLote(xml.ToString());
            }
            return EnvioStatus;
        }

        private string assinarNfe(string xml) {
            var cmndAssinar = new AssinarNFe(Configuracao, xml);
            var result = _tecnohandler.Handle(cmndAssinar).Result;
            AddNotifications(cmndAssinar, _tecnohandler);
            return result;
        }

        private string criarChave(InfNFe nfe) {
            var cmndChave = new ChaveNFe(Configuracao, "", nfe);
            var result = _tecnohandler.Handle(cmndChave).Result;
            AddNotifications(cmndChave, _tecnohandler);
            return result;
        }

        private bool xmlvalido() {
            // Flags test: true when either the Nota or the NFCe bit is set in TipoDocFiscal.
            var nfe = (_docfiscal.TipoDocFiscal & (eTipoDocumentoFiscal.Nota | eTipoDocumentoFiscal.NFCe)) > 0;
            // An event counts only when at least one of its notes has an empty Protocolo.
            var cce = _docfiscal.TipoDocFiscal == eTipoDocumentoFiscal.Evento
                && _docfiscal.NFes.Count(n => string.IsNullOrEmpty(n.InfNFe.Protocolo)) > 0;
            return nfe || cce;
        }

        private void enviarLote(string xml) {
            var cmndEnviar = new EnviarNFe(Configuracao, xml, new Lote());
            var retorno = _tecnohandler.Handle(cmndEnviar);
            AddNotifications(_tecnohandler);
            if (Valid) {
                var recibo = new Recibo(retorno.Result);
                // Only receipt status "103" marks the batch Enviado; any other status gives
                // Rejeitado.
                EnvioStatus.StatusLote = (recibo.Status == "103") ? eStatusLote.Enviado : eStatusLote.Rejeitado;
                EnvioStatus.Recibo = recibo.Numero;
                EnvioStatus.Motivo = recibo.Motivo;
                EnvioStatus.Xml = recibo.Xml;
                // Each note's key and recipient email are recorded so GeraNFe can later match
                // returned protocols by key.
                foreach (var nfe in _docfiscal.NFes) {
                    EnvioStatus.Notas.Add(new NotaInfo() { Chave = nfe.InfNFe.Chave, Destinatario = nfe.InfNFe.Destinatario.Email });
                }
            }
            else
                SalvarXml($"ErroEnvio{DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss")}.xml", xml);
        }

        /// <summary>
        /// Wraps the signed NFe in an nfeProc element with versao "4.00" and saves it as {key}.xml
        /// in the send folder; GeraNFe later reloads that file to append the protocol.
        /// </summary>
        private void salvarNota(NFe nfe, string xml) {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            var resultado = new XmlDocument();
            var nota = resultado.CreateElement("nfeProc", "http://www.portalfiscal.inf.br/nfe");
            // The signed element is deep-copied into the new document, since a node can only be
            // appended within the document that owns it.
            var imported = resultado.ImportNode(doc.DocumentElement, true);
            var versao = resultado.CreateAttribute("versao");
            versao.Value = "4.00";
            nota.AppendChild(imported);
            nota.Attributes.SetNamedItem(versao);
            resultado.AppendChild(nota);

            SalvarXml($"{nfe.InfNFe.Chave}.xml", resultado.DocumentElement.OuterXml);
        }
    }
}
