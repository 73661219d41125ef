using Flunt.Notifications;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeModelo55Emissor.Xml.Parse;
using System.IO;

namespace NFeModelo55Emissor.Sefaz.Commands {
    /// <summary>
    /// Returns the correction-letter PDF path, or an empty string if the input is not an Evento
    /// or printing fails.
    /// </summary>
    public class GeraPdfCCe : Envio<string> {

        public GeraPdfCCe(SefazConfig sefazConfig, string xml)
            : base(sefazConfig, xml) {
        }

        internal override string Executar() {
            if (_docfiscal.TipoDocFiscal == eTipoDocumentoFiscal.Evento) {
                var caminho = Path.Combine(SefazConfig.DiretorioSaida, "CartaCorrecao", $"CCe{_docfiscal.Evento.Retorno.Chave}.{_docfiscal.Evento.Retorno.Sequencia:0#}.pdf");
                // An existing PDF is reused without printing again.
                if (File.Exists(caminho) || _tecnohandler.Handle(new ImprimirCCe(Configuracao, Xml, caminho)).Result) {
                    return caminho;
                }
            }
            return "";
        }
    }
}
