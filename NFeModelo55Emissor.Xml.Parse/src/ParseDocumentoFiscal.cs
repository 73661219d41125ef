/*
 * Classifies a fiscal XML document by the name of its root element and hands each relevant subtree
 * to the matching reader (NFe, Recibo, Protocolo, Consulta, Evento, Distribuicao or Inutilizacao).
 * Each reader reparses that subtree's OuterXml as a new document. Notes, receipts and protocols
 * collect into private lists that are exposed as read-only views. After the dispatch, each note
 * whose key matches a protocol gets that protocol's number copied into its InfNFe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public class ParseDocumentoFiscal : Parse
    {
        public string Id { get; private set; }
        /// <summary>
        /// parse assigns a single flag per document even though the enum is declared as bit flags;
        /// empty input never reaches parse, so this stays at its default Vazio.
        /// </summary>
        public eTipoDocumentoFiscal TipoDocFiscal { get; private set; }
        public Distribuicao Distribuicao { get; private set; }
        public Evento Evento { get; private set; }
        public Consulta Consulta { get; private set; }
        public Inutilizacao Inutilizacao { get; private set; }

        private List<NFe> _nfes = new List<NFe>();
        public System.Collections.ObjectModel.ReadOnlyCollection<NFe> NFes
        {
            // Each get wraps the live list in a new read-only view, so callers cannot change the
            // list through it.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<NFe>(_nfes); }
        }

        private List<Recibo> _recibos = new List<Recibo>();
        public System.Collections.ObjectModel.ReadOnlyCollection<Recibo> Recibos
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<Recibo>(_recibos); }
        }


        private List<Protocolo> _protocolos = new List<Protocolo>();
        public System.Collections.ObjectModel.ReadOnlyCollection<Protocolo> Protocolos
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<Protocolo>(_protocolos); }
        }

        public ParseDocumentoFiscal(string xml) : base(xml) { }

        protected override void parse()
        {
            if (Document == null)
            {
                TipoDocFiscal = eTipoDocumentoFiscal.Vazio;
                return;
            }
            // Name is the qualified name, so a root written with a prefix matches no case.
            switch (Document.DocumentElement.Name)
            {
                case "NFe":
                    TipoDocFiscal = eTipoDocumentoFiscal.Nota;
                    parseNFes();
                    break;
                case "enviNFe":
                    TipoDocFiscal = eTipoDocumentoFiscal.Lote;
                    parseNFes();
                    // The batch Id is the idLote text, or empty when it is absent.
                    Id = getInnerText(Document, "/nfe:enviNFe/nfe:idLote");
                    break;
                case "retEnviNFe":
                    TipoDocFiscal = eTipoDocumentoFiscal.Recibo;
                    parseRecs();
                    // Id is the nRec of the first receipt; First requires parseRecs to have found
                    // a retEnviNFe root in the nfe namespace.
                    Id = _recibos.First().Numero;
                    break;
                case "retConsReciNFe":
                    TipoDocFiscal = eTipoDocumentoFiscal.RetornoConsulta;
                    parseCons();
                    parseProts();
                    Id = getInnerText(Document, "/nfe:retConsReciNFe/nfe:nRec");
                    break;
                case "nfeProc":
                    parseNFes();
                    parseProts();
                    TipoDocFiscal = eTipoDocumentoFiscal.NotaAutorizada;
                    break;
                // A SOAP result wrapper (nfeResultMsg) is treated as an event reply; parseEvento
                // looks for retEnvEvento under it through the nfe4 prefix.
                case "nfeResultMsg":
                case "retEnvEvento":
                case "procEventoNFe":
                    TipoDocFiscal = eTipoDocumentoFiscal.Evento;
                    parseEvento();
                    break;
                case "retDistDFeInt":
                    TipoDocFiscal = eTipoDocumentoFiscal.Distribuicao;
                    parseDist();
                    break;
                case "retInutNFe":
                    TipoDocFiscal = eTipoDocumentoFiscal.Inutilizacao;
                    parseInut();
                    break;
                // Roots that match no case, including prefixed ones such as nfe:NFe, still run all
                // three finders. Their namespace-aware XPaths can match a prefixed root, while any
                // other root yields empty lists.
                default:
                    TipoDocFiscal = eTipoDocumentoFiscal.Custom;
                    parseNFes();
                    parseRecs();
                    parseProts();
                    break;
            }
            if (_protocolos.Count > 0)
            {
                foreach(var nfe in _nfes)
                {
                    // Protocolo.Chave is chNFe with an NFe prefix, so it compares directly with
                    // InfNFe.Chave, which is read from the infNFe Id attribute; notes without a
                    // matching protocol keep their Protocolo unchanged.
                    var prot = _protocolos.Where(p => p.Chave == nfe.InfNFe.Chave).FirstOrDefault();
                    if(prot != null)
                    {
                        nfe.InfNFe.Protocolo = prot.Numero;
                    }
                }
            }
        }

        private void parseInut()
        {
            Inutilizacao = new Inutilizacao(Document.DocumentElement.OuterXml);
        }

        private void parseDist()
        {
            Distribuicao = new Distribuicao(Document.DocumentElement.OuterXml);
        }

        private void parseEvento()
        {
            // At most one of these paths can match a single root; the Length check keeps Evento
            // null when none matches.
            var nfeEventos = getAll(new[] { "/nfe:retEnvEvento", "/nfe:procEventoNFe", "/nfe4:nfeResultMsg/nfe:retEnvEvento" });
            if (nfeEventos != null && nfeEventos.Length == 1)
            {
                Evento = new Evento(nfeEventos[0].OuterXml);
            }
        }

        private void parseCons()
        {
            var consulta = Document.SelectSingleNode("/nfe:retConsReciNFe", NamespaceManager);
            if (consulta != null)
            {
                Consulta = new Consulta(consulta.OuterXml);
            }
        }

        private void parseProts()
        {
            // Every protNFe is read, so a reply listing several protocols gives one per note.
            var prots = Document.SelectNodes("/nfe:retConsReciNFe/nfe:protNFe | /nfe:nfeProc/nfe:protNFe", NamespaceManager);
            foreach (XmlNode prot in prots)
            {
                _protocolos.Add(new Protocolo(prot.OuterXml));
            }
        }

        private void parseRecs()
        {
            // Only the document root can match, so this yields zero or one receipt.
            var recs = getAll(new[] { "/nfe:retEnviNFe" });
            foreach (var rec in recs)
            {
                _recibos.Add(new Recibo(rec.OuterXml));
            }
        }

        private void parseNFes()
        {
            // Every NFe is read, so a batch (enviNFe) with several notes gives all of them.
            var nfes = Document.SelectNodes("/nfe:NFe | /nfe:enviNFe/nfe:NFe | /nfe:nfeProc/nfe:NFe", NamespaceManager);
            foreach(XmlNode nfe in nfes)
            {
                _nfes.Add(new NFe(nfe.OuterXml));
            }
        }
    }


    [Flags]
    public enum eTipoDocumentoFiscal
    {
        Vazio = 0x00,
        Nota = 0x01,
        Lote = 0x02,
        Recibo = 0x04,
        RetornoConsulta = 0x08,
        NotaAutorizada = 0x10,
        Custom = 0x20,
        Evento = 0x40,
        Distribuicao = 0x80,
        Inutilizacao = 0x100,
        NFCe = 0x200
    }
}
