/*
 * Checks one note through the handler's batch validation: the first NFe in the XML is prepared,
 * keyed and signed, replacing Xml, and is then sent with a new Lote to ValidarLote.
 */
using Flunt.Validations;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Shared.Entities;
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Xml.Parse;
using System.Linq;

namespace NFeModelo55Emissor.Sefaz.Commands {
    public enum eTipoDocumento { CNPJ, CPF, IE }
    public class ValidaLote : Sefaz<string> {
        public string Xml { get; private set; }

        public ValidaLote(SefazConfig sefazConfig, string xml) : base(sefazConfig) {
            Xml = xml;
        }
        protected override string GetDirName() => "GuardaNFe";

        internal override string Executar() {
            Lote lote = new Lote();
            assinarNota();
            string retorno = _tecnohandler.Handle(new ValidarLote(Configuracao, Xml, lote)).Result;
            // A reply starting with <enviNFe is turned into an empty string; any other reply is
            // returned as is.
            return !retorno.StartsWith(@"<enviNFe") ? retorno : "";
        }

        private void assinarNota() {
            // Only the first NFe is validated; First throws if the XML holds none.
            var nota = new ParseDocumentoFiscal(Xml).NFes.First();
            // Environment and issue time are set before the key is built, as in EnvioNFe, since
            // the key carries the issue month.
            nota.AlterarAmbiente(SefazConfig.Producao);
            nota.AlterarEmissao(System.DateTime.Now);
            var chave = criarChave(nota.InfNFe);
            nota.AlterarChave(chave);
            var assinarCmnd = new AssinarNFe(Configuracao, nota.Xml);
            // Xml now holds the signed note, which Executar submits.
            Xml = _tecnohandler.Handle(assinarCmnd).Result;
        }

        private string criarChave(InfNFe nfe) {
            var cmndChave = new ChaveNFe(Configuracao, "", nfe);
            var result = _tecnohandler.Handle(cmndChave).Result;
            AddNotifications(cmndChave, _tecnohandler);
            return result;
        }
    }
}
