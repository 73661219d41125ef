/*
 * Reads an event reply or a processed event: the root's own cStat and xMotivo, plus one infEvento
 * block for what was sent and one for what the authority returned. Both blocks go through
 * parseInfEvento into immutable InfEvento objects, where missing text becomes an empty string, a
 * missing date DateTime.MinValue and a missing sequence 0. Envio exists only in the procEventoNFe
 * layout, while Retorno is read from either layout.
 */
using System;
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public class Evento : Parse
    {
        public Evento(string xml) : base(xml) { }

        public string Status { get; private set; }
        public string Motivo { get; private set; }
        public InfEvento Retorno { get; private set; }
        public InfEvento Envio { get; private set; }

        protected override void parse()
        {
            // Status and Motivo come from direct children of the root, so they stay empty when the
            // root has no cStat or xMotivo of its own.
            Status = getInnerText(Document.DocumentElement, "./nfe:cStat");
            Motivo = getInnerText(Document.DocumentElement, "./nfe:xMotivo");
            var envioNode = Document.SelectSingleNode("/nfe:procEventoNFe/nfe:evento/nfe:infEvento", NamespaceManager);
            if (envioNode != null)
            {
                Envio = parseInfEvento(envioNode);
            }
            // The document has one root, so at most one of these paths can match; when
            // retEnvEvento holds several retEvento elements, SelectSingleNode keeps only the
            // first.
            var retNodes = getAll(new[] { "/nfe:retEnvEvento/nfe:retEvento/nfe:infEvento", "/nfe:procEventoNFe/nfe:retEvento/nfe:infEvento" });
            if (retNodes != null && retNodes.Length == 1)
            {
                Retorno = parseInfEvento(retNodes[0]);
            }
        }

        private InfEvento parseInfEvento(XmlNode infEvento)
        {
            // A missing Id attribute becomes an empty string rather than null.
            var id = infEvento.Attributes["Id"];
            return new InfEvento(id == null ? "" : id.Value,
                                 getInnerText(infEvento, "./nfe:cStat"),
                                 getInnerText(infEvento, "./nfe:xMotivo"),
                                 getInnerText(infEvento, "./nfe:chNFe"),
                                 getInnerText(infEvento, "./nfe:nProt"),
                                 getInnerText(infEvento, "./nfe:xEvento"),
                                 getInnerText(infEvento, "./nfe:tpEvento"),
                                 getInnerValue(infEvento, "./nfe:dhRegEvento", DateTime.MinValue),
                                 getInnerText(infEvento, "./nfe:emailDest"),
                                 getInnerValue(infEvento, "./nfe:nSeqEvento", 0));
        }
    }

    /// <summary>
    /// Read-only snapshot of one infEvento block, with every value fixed by the constructor.
    /// </summary>
    public class InfEvento
    {
        public InfEvento(string id, string status, string motivo, string chave, string protocolo, string evento, string tipoEvento, DateTime registroEvento, string emailDestinatario, int sequencia)
        {
            Id = id;
            Status = status;
            Motivo = motivo;
            Chave = chave;
            Protocolo = protocolo;
            Evento = evento;
            TipoEvento = tipoEvento;
            RegistroEvento = registroEvento;
            EmailDestinatario = emailDestinatario;
            Sequencia = sequencia;
        }

        public string Id { get; private set; }
        public string Status { get; private set; }
        public string Motivo { get; private set; }
        public string Chave { get; private set; }
        public string Protocolo { get; private set; }
        public string Evento { get; private set; }
        public string TipoEvento { get; private set; }
        public DateTime RegistroEvento { get; private set; }
        public string EmailDestinatario { get; private set; }
        public int Sequencia { get; private set; }
    }
}
