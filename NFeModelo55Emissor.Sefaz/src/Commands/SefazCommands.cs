/*
 * Builds the commands sent to SEFAZ: download, cancellation, correction letter, registry lookup,
 * batch and receipt queries, and the three e-mail sends. Each command stores its inputs when it is
 * constructed and collects Flunt notifications, some from the Tecnospeed command it builds. In
 * Executar it passes that command to _tecnohandler only while Valid, and reads the reply through
 * Result. String replies are saved with SalvarXml under names built from the key, and GetDirName
 * gives each command its folder name. The batch and receipt queries fill the EnvioStatus entity
 * instead, and the handler polls it and passes it on.
 */
using Flunt.Notifications;
using Flunt.Validations;

using NFeModelo55Emissor.Sefaz.Entities;
using NFeModelo55Emissor.Tecnospeed.Commands;

using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Xml.Parse;

using System.Linq;

namespace NFeModelo55Emissor.Sefaz.Commands
{
    /// <summary>
    /// Downloads a note by its access key. Salvar lets the handler later replace the saved raw
    /// reply with unzipped content.
    /// </summary>
    public class BaixaNFe : Sefaz<string>
    {
        public BaixaNFe(SefazConfig sefazConfig, string chave) : base(sefazConfig) => Chave = chave;

        public string Chave { get; private set; }

        protected override string GetDirName() => "GuardaNFe";

        internal override string Executar()
        {
            if (Valid)
            {
                string retorno = _tecnohandler.Handle(new BaixarNFe(Configuracao, Chave)).Result;

                SalvarXml($"NFe{Chave}.Download.xml", retorno);

                return retorno;
            }

            // An invalid command returns an empty string without calling the service or writing
            // any file.
            return "";
        }

        /// <summary>
        /// Writes under the same name Executar uses, so the unzipped download overwrites the raw
        /// reply, and returns what SalvarXml returns.
        /// </summary>
        internal string Salvar(string xml)
        {
            return SalvarXml($"NFe{Chave}.Download.xml", xml);
        }
    }
    public class CancelaNFe : Sefaz<string>
    {
        public CancelaNFe(SefazConfig sefazConfig, string chave, string protocolo, string justificativa, int sequencia) : base(sefazConfig)
        {
            Chave = chave;
            Protocolo = protocolo;
            Justificativa = justificativa;
            Sequencia = sequencia;
        }

        public string Chave { get; private set; }
        public string Protocolo { get; private set; }
        public string Justificativa { get; private set; }
        public int Sequencia { get; private set; }

        protected override string GetDirName() => "Cancelamento";

        internal override string Executar()
        {
            // The Tecnospeed command is built before the Valid check so that its own validation
            // notifications are merged in and can block the call.
            CancelarNFe cancelar = new CancelarNFe(Configuracao, Chave, Protocolo, Justificativa, Sequencia);
            AddNotifications(cancelar);

            if (Valid)
            {
                string retorno = _tecnohandler.Handle(cancelar).Result;

                SalvarXml($"Canc{Chave}.xml", retorno);

                return retorno;
            }

            return "";
        }
    }
    public class CartaCorrecao : Sefaz<string>
    {
        public CartaCorrecao(SefazConfig sefazConfig, string chave, string texto, int sequencia) : base(sefazConfig)
        {
            Chave = chave;
            Texto = texto;
            Sequencia = sequencia;
        }

        public string Chave { get; private set; }
        public string Texto { get; private set; }
        public int Sequencia { get; private set; }

        protected override string GetDirName() => "CartaCorrecao";

        internal override string Executar()
        {
            // As in CancelaNFe, the inner command is created first so that its notifications count
            // toward Valid.
            EnviarCCe cce = new EnviarCCe(Configuracao, Chave, Texto, Sequencia);
            AddNotifications(cce);

            if (Valid)
            {
                string retorno = _tecnohandler.Handle(cce).Result;

                ParseDocumentoFiscal parse = new ParseDocumentoFiscal(retorno);
                // Only a parsed event whose return status starts with "1" is saved: a status such
                // as 135 passes, while 573 skips the save and the raw reply is still returned.
                if (parse.TipoDocFiscal == eTipoDocumentoFiscal.Evento && parse.Evento.Retorno.Status.StartsWith("1"))
                {
                    // If a file for this key exists under DiretorioTecno/XmlDestinatario, its
                    // content replaces the service reply as both the saved file and the return
                    // value.
                    string cceDestinatario = System.IO.Path.Combine(Configuracao.DiretorioTecno, "XmlDestinatario", $"{Chave}-cce.xml");
                    if( System.IO.File.Exists( cceDestinatario))
                    {
                        retorno = System.IO.File.ReadAllText(cceDestinatario);
                    }

                    // Sequencia is part of the name, so each correction to the same key keeps its
                    // own file, e.g. CCe{key}.2.xml for the second one.
                    SalvarXml($"CCe{Chave}.{Sequencia}.xml", retorno);
                }

                return retorno;
            }

            return "";
        }
    }
    public class ConsultaCadastro : Sefaz<string>
    {
        public ConsultaCadastro(SefazConfig sefazConfig, string documento, eTipoDocumento tipo, string uf) : base(sefazConfig)
        {
            Documento = documento;
            Tipo = tipo;
            UF = uf;
        }

        public string Documento { get; private set; }
        public eTipoDocumento Tipo { get; private set; }
        public string UF { get; private set; }

        protected override string GetDirName() => "ConsultaCadastro";

        internal override string Executar()
        {
            if (Valid)
            {
                // The enum member's name, not its numeric value, is sent as the document type.
                string retorno = _tecnohandler.Handle(new ConsultarCadastro(Configuracao, Documento, Tipo.ToString(), UF)).Result;

                // A repeated lookup of the same document and UF overwrites the earlier file.
                SalvarXml($"{Documento}.{UF}.xml", retorno);

                return retorno;
            }

            return "";
        }
    }
    /// <summary>
    /// Queries the receipts of a batch that was already sent and writes the outcome into its
    /// EnvioStatus. The handler calls Executar again on each polling pass.
    /// </summary>
    public class ConsultaLote : Envio<EnvioEntity>
    {
        internal ConsultaLote(EnvioEntity evento) : base(evento, evento.Xml) { }

        /// <summary>
        /// Adds the receipt-or-authorized-note check on top of the base validation.
        /// </summary>
        protected override void Validar()
        {
            base.Validar();

            AddNotifications(new Contract().Requires()
                                           .IsTrue(xmlvalido(), "Xml", "Não existe nenhum recibo no XML ou o tipo é inválido"));
        }

        internal override EnvioEntity Executar()
        {
            if (Valid)
            {
                // When Recibos is empty, which the authorized-note case allows, the loop does
                // nothing and EnvioStatus keeps its current status.
                foreach (Recibo rec in _docfiscal.Recibos)
                {
                    consultarRecibo(rec);
                }
            }

            // Returned even when invalid, carrying whatever status it already had.
            return EnvioStatus;
        }

        private bool xmlvalido()
        {
            // This is a bitwise flag test, so any type including the NotaAutorizada flag counts as valid.
            bool isValid = (_docfiscal.TipoDocFiscal & eTipoDocumentoFiscal.NotaAutorizada) > 0;
            // Unlike the flag test above, this is an exact type match, and it also needs at least
            // one receipt.
            bool isLote = _docfiscal.TipoDocFiscal == eTipoDocumentoFiscal.Recibo && _docfiscal.Recibos.Count > 0;

            return isValid || isLote;
        }

        private void consultarRecibo(Recibo rec)
        {
            // Only the first receipt whose status is still Enviado is queried. Once a status is set,
            // the remaining receipts in the same pass are skipped.
            if (EnvioStatus.StatusLote == eStatusLote.Enviado)
            {
                Consulta consulta = new Consulta(_tecnohandler.Handle(new ConsultarReciboNFe(Configuracao, rec.Numero)).Result);

                switch (consulta.Status)
                {
                    // 104 maps to Processado and 105 to Processando; every other value, null
                    // included, becomes Rejeitado.
                    case "104": EnvioStatus.StatusLote = eStatusLote.Processado; break;
                    case "105": EnvioStatus.StatusLote = eStatusLote.Processando; break;
                    default: EnvioStatus.StatusLote = eStatusLote.Rejeitado; break;
                }

                // Motivo and Xml are overwritten by the latest reply.
                EnvioStatus.Motivo = consulta.Motivo;
                EnvioStatus.Xml = consulta.Xml;
            }
        }
    }
    /// <summary>
    /// Queries one known receipt number for a note or batch XML and records the result, adding one
    /// NotaInfo per NFe in that XML.
    /// </summary>
    public class ConsultaRecibo : Envio<EnvioEntity>
    {
        private string _recibo;

        public ConsultaRecibo(SefazConfig sefazConfig, string xml, string recibo) : base(sefazConfig, xml)
        {
            base.Validar();

            _recibo = recibo;

            // _recibo is assigned before the contract runs, so the IsNotNullOrEmpty check sees the
            // value passed in.
            AddNotifications(new Contract().Requires()
                                           .IsTrue(xmlvalido(), "Xml", $"Não há nota fiscal ou o tipo é inválido = {_docfiscal.TipoDocFiscal}")
                                           .IsNotNullOrEmpty(_recibo, "Recibo", "O número do recibo é obrigatório para esta consulta"));
        }

        private bool xmlvalido()
        {
            bool isValid = (_docfiscal.TipoDocFiscal & (eTipoDocumentoFiscal.Nota | eTipoDocumentoFiscal.NotaAutorizada)) > 0;
            // A Lote qualifies only if at least one of its NFes still has an empty Protocolo.
            bool isLote = _docfiscal.TipoDocFiscal == eTipoDocumentoFiscal.Lote && _docfiscal.NFes.Count(n => string.IsNullOrEmpty(n.InfNFe.Protocolo)) > 0;

            return isValid || isLote;
        }

        /// <summary>
        /// No Valid check is made here; the receipt is queried whatever notifications exist.
        /// </summary>
        internal override EnvioEntity Executar()
        {
            Consulta consulta = new Consulta(_tecnohandler.Handle(new ConsultarReciboNFe(Configuracao, _recibo)).Result);
            // Unlike ConsultaLote, 105 gets no case of its own: anything but 104 becomes
            // Rejeitado.
            EnvioStatus.StatusLote = consulta.Status == "104" ? eStatusLote.Processado : eStatusLote.Rejeitado;
            EnvioStatus.Motivo = consulta.Motivo;
            EnvioStatus.Xml = consulta.Xml;
            foreach (var nfe in _docfiscal.NFes)
            {
                // Destinatario.Email is read for every NFe, so each note in the XML needs a
                // Destinatario.
                EnvioStatus.Notas.Add(new NotaInfo() { Chave = nfe.InfNFe.Chave, Destinatario = nfe.InfNFe.Destinatario.Email });
            }

            return EnvioStatus;
        }
    }
    public class EnvioEmailCancelamento : Sefaz<bool>
    {
        private string _chave;
        private string _destinatario;

        public EnvioEmailCancelamento(SefazConfig config, string chave, string destinatario) : base(config)
        {
            _chave = chave;
            _destinatario = destinatario;
        }

        protected override string GetDirName() => "EnvioEmail";

        /// <summary>
        /// Returns false without calling the service when invalid.
        /// </summary>
        internal override bool Executar()
            => Valid ? _tecnohandler.Handle(new EnviarEmailCancelamento(Configuracao, _chave, _destinatario)).Result : false;
    }
    public class EnvioEmailCCe : Sefaz<bool>
    {
        private string _chave;
        private string _destinatario;

        public EnvioEmailCCe(SefazConfig sefazConfig, string chave, string destinatario) : base(sefazConfig)
        {
            _chave = chave;
            _destinatario = destinatario;
        }

        /// <summary>
        /// Shares the CartaCorrecao folder name with the correction-letter command.
        /// </summary>
        protected override string GetDirName() => "CartaCorrecao";

        internal override bool Executar()
            => Valid ? _tecnohandler.Handle(new EnviarEmailCCe(Configuracao, _chave, _destinatario)).Result : false;
    }
    /// <summary>
    /// Sends the NF-e e-mail. With an attachment path it sends the note file, the Danfe PDF and
    /// that attachment; without one it calls the service by key alone.
    /// </summary>
    public class EnvioEmailNFe : Sefaz<bool>
    {
        private ArquivoNFe _nfe;
        private string _chave;
        private string _destinatario;
        private string _anexo;
        private string _arquivopdf;
        private bool _pdftemporario;

        /// <summary>
        /// Passes a null attachment, so no note is loaded and no PDF is generated.
        /// </summary>
        public EnvioEmailNFe(SefazConfig config, string chave, string destinatario) : this(config, chave, destinatario, null) { }
        public EnvioEmailNFe(SefazConfig config, string chave, string destinatario, string anexo) : base(config)
        {
            _chave = chave;
            _destinatario = destinatario;
            _anexo = anexo;

            // Runs in the constructor, so the note load, PDF generation and file checks happen at
            // construction, before Executar.
            preparaAnexos();
        }

        private void preparaAnexos()
        {
            if (!string.IsNullOrEmpty(_anexo))
            {
                // A separate NFeHandler loads the note by key, apart from _tecnohandler.
                NFeModelo55Emissor.Tecnospeed.Handlers.NFeHandler nfeHandler = new Tecnospeed.Handlers.NFeHandler();
                _nfe = nfeHandler.Handle(new CarregarNFe(Configuracao, _chave)).Result;

                GeraPdfNFe gerarPdf = new GeraPdfNFe(SefazConfig, _nfe.Xml);
                // A Danfe already kept in the output folder is reused and stays there.
                _pdftemporario = !System.IO.File.Exists(System.IO.Path.Combine(SefazConfig.DiretorioSaida, "Danfe", $"NFe{_nfe.Chave}.pdf"));
                // _pdftemporario is set before this call because generation may create the file at
                // the checked path.
                _arquivopdf = gerarPdf.Executar();

                // All three paths must exist. A missing one makes Executar return false without
                // sending, and a PDF generated here is left on disk.
                AddNotifications(new Contract().Requires()
                                               .IsTrue(System.IO.File.Exists(_nfe.Arquivo), "NF-e", "Nota fiscal não encontrada")
                                               .IsTrue(System.IO.File.Exists(_arquivopdf), "PDF", "Danfe não encontrado")
                                               .IsTrue(System.IO.File.Exists(_anexo), "Anexo", "Arquivo de anexo não encontrado"));
            }
        }

        internal override bool Executar()
        {
            // An empty key also gives false, even when Valid.
            if (Valid && !string.IsNullOrEmpty(_chave))
            {
                if (string.IsNullOrEmpty(_anexo))
                {
                    return _tecnohandler.Handle(new EnviarEmailNFe(Configuracao, _chave, _destinatario)).Result;
                }
                else
                {
                    // This send takes file paths for the PDF, the note and the attachment rather
                    // than the key.
                    bool retorno = _tecnohandler.Handle(new EnviarEmailNFeAnexo(Configuracao, _arquivopdf, _nfe.Arquivo, _anexo, _destinatario)).Result;

                    // A PDF generated here is temporary and is removed after the send, whatever the
                    // result. An exception from the send leaves it on disk.
                    if (_pdftemporario)
                        System.IO.File.Delete(_arquivopdf);

                    return retorno;
                }
            }

            return false;
        }

        protected override string GetDirName() => "EnvioEmail";
    }
}
