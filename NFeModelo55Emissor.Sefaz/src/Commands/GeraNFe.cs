/*
 * Builds authorized invoice files after a send. Protocols come from the parsed XML when it has
 * any, otherwise from every saved RetCon reply in the send folder. For each protocol, the matching
 * note in EnvioStatus gets its status and reason. A status "100" protocol is appended to the saved
 * note of that key, and the result is kept in NFes, on the note, and in the GuardaNFe output
 * folder.
 */
using Flunt.Notifications;
using NFeModelo55Emissor.Sefaz.Entities;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Xml.Parse;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace NFeModelo55Emissor.Sefaz.Commands {
    public class GeraNFe : Envio<EnvioEntity> {
        /// <summary>
        /// Each read wraps the live dictionary anew, so callers see later additions but cannot
        /// change it.
        /// </summary>
        internal ReadOnlyDictionary<string, string> NFes => new ReadOnlyDictionary<string, string>(_nfesProc);
        private Dictionary<string, string> _nfesProc = new Dictionary<string, string>();

        public GeraNFe(SefazConfig sefazConfig, FileInfo arquivoevento)
            : base(sefazConfig, arquivoevento) { }

        internal GeraNFe(EnvioEntity evento) : base(evento, evento.Xml) { }

        internal override EnvioEntity Executar() {
            if (_docfiscal.Protocolos.Count > 0) {
                geraNota(_docfiscal);
            }
            else {
                // The trailing * also matches the .xml.7z files left when compression is on;
                // replies that load as empty are skipped.
                foreach (var f in Listar("RetCon*.xml*")) {
                    var retcon = Carregar(f);
                    if (!string.IsNullOrEmpty(retcon))
                        geraNota(new ParseDocumentoFiscal(retcon));
                }
            }

            return EnvioStatus;
        }

        private void geraNota(ParseDocumentoFiscal docfiscal) {
            foreach (var prot in docfiscal.Protocolos) {
                // A protocol whose key is not among the recorded notes still produces the file,
                // only without updating a note.
                var nota = EnvioStatus.Notas.Where(n => n.Chave == prot.Chave).FirstOrDefault();
                if (nota != null) {
                    nota.Status = prot.Status;
                    nota.Motivo = prot.Motivo;
                }
                if (prot.Status == "100") {
                    var xml = Carregar($"{prot.Chave}.xml");
                    if (!string.IsNullOrEmpty(xml)) {
                        var parse = new ParseDocumentoFiscal(xml);
                        var node = parse.Document.ImportNode(prot.Document.DocumentElement, true);
                        parse.Document.DocumentElement.AppendChild(node);
                        // A key found in two protocols, e.g. in two saved query replies, keeps the last.
                        _nfesProc[prot.Chave] = parse.Xml;
                        if (nota != null)
                            nota.Xml = parse.Xml;

                        SalvarXml(Path.Combine(SefazConfig.DiretorioSaida, "GuardaNFe"), $"{prot.Chave}.xml", parse.Xml);
                    }
                }
            }
        }
    }
}
