using Flunt.Notifications;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Commands;
using NFeModelo55Emissor.Xml.Parse;
using System.IO;
using System.Linq;

namespace NFeModelo55Emissor.Sefaz.Commands {
    /// <summary>
    /// Returns the invoice PDF path for a NotaAutorizada; the file is named by the first invoice's key.
    /// </summary>
    public class GeraPdfNFe : Envio<string> {

        public GeraPdfNFe(SefazConfig sefazConfig, string xml) : base(sefazConfig, xml) { }

        internal override string Executar() {
            if (_docfiscal.TipoDocFiscal == eTipoDocumentoFiscal.NotaAutorizada) {
                var caminho = Path.Combine(SefazConfig.DiretorioSaida, "Danfe", $"{_docfiscal.NFes.First().InfNFe.Chave}.pdf");
                // An existing PDF is reused without printing again.
                if (File.Exists(caminho) || _tecnohandler.Handle(new ImprimirDanfe(Configuracao, Xml, caminho)).Result) {
                    return caminho;
                }
            }
            return "";
        }
    }
}
