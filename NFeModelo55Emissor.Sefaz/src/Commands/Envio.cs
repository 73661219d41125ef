/*
 * Base for commands that act on one fiscal XML: each constructor stores the XML, parses it into
 * _docfiscal and then calls Validar, which subclasses extend with their own rules. The XML is
 * given either directly or by resuming a saved send, whose status also names the working folder
 * through GetDirName.
 */
using Flunt.Validations;
using Newtonsoft.Json;
using NFeModelo55Emissor.Sefaz.Entities;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Xml.Parse;
using System.IO;
using System.Xml;

namespace NFeModelo55Emissor.Sefaz.Commands {
    public abstract class Envio<T> : Sefaz<T> {

        protected ParseDocumentoFiscal _docfiscal;

        public string Xml { get; private set; }

        internal EnvioEntity EnvioStatus {
            get;
            private set;
        } = new EnvioEntity();

        /// <summary>
        /// Chains first, so the parse and Validar run on the fresh status before the given one
        /// replaces it.
        /// </summary>
        internal Envio(EnvioEntity envioStatus, string xml)
            : this(envioStatus.SefazConfig, xml) {
            EnvioStatus = envioStatus;
        }

        public Envio(SefazConfig sefazConfig, string xml) : base(sefazConfig) {
            EnvioStatus.SefazConfig = sefazConfig;
            Xml = xml;
            _docfiscal = new ParseDocumentoFiscal(Xml);
            Validar();
        }

        /// <summary>
        /// Resumes from a saved JSON status; the XML comes from Evento.xml in that status's folder
        /// and is parsed into _docfiscal before Validar, as in the other constructor.
        /// </summary>
        public Envio(SefazConfig sefazConfig, FileInfo arquivoevento) : base(sefazConfig) {
            using (StreamReader sr = arquivoevento.OpenText()) {
                // The status must be loaded before Carregar, because the file path comes from
                // GetDirName, which reads EnvioStatus.Id.
                EnvioStatus = JsonConvert.DeserializeObject<EnvioEntity>(sr.ReadToEnd());
            }
            Xml = Carregar("Evento.xml");
            _docfiscal = new ParseDocumentoFiscal(Xml);
            Validar();
        }

        /// <summary>
        /// The folder name is Envio_ followed by the status Id in year.month.day_hour.minute.second
        /// form, giving one folder per send.
        /// </summary>
        protected override string GetDirName() => $"Envio_{EnvioStatus.Id.ToString("yyyy.MM.dd_HH.mm.ss")}";

        protected virtual void Validar() {
            AddNotifications(new Contract()
                .Requires()
                .IsNotNullOrEmpty(Xml, "Xml", "O Xml não pode ser vazio!"));
        }

        protected override string Compactar(string source) => base.Compactar(source);
    }
}
