/*
 * Records one order's fiscal document. It stores the order id and date, then parses the XML. Parse
 * errors are logged and turned into status "999" with an invalid-format reason instead of being
 * thrown. The unset properties are left for other code to fill.
 */
using System;
using NFeModelo55Emissor.Xml.Parse;

namespace NFeModelo55Emissor.Wpf.Classes
{
    /// <summary>
    /// Parses the order XML on construction. Number, series and NFe are set only for a single-NFe
    /// document.
    /// </summary>
    internal class NotaFiscalInfo
    {
        ParseDocumentoFiscal _parse;
        public NotaFiscalInfo(Guid pedidoId, DateTime data, string xml) {

            PedidoId = pedidoId;
            Data  = data;
            
            try {
                _parse = new ParseDocumentoFiscal(xml);

                if (_parse.TipoDocFiscal == eTipoDocumentoFiscal.Nota && _parse.NFes.Count == 1) {
                    NFe = _parse.NFes[0];
                    Numero = NFe.InfNFe.Numero;
                    Serie = NFe.InfNFe.Serie;
                }
            }
            catch(Exception ex) {
                Utils.Log(ex);
                // The exception log alone does not say which order failed, so the order id and
                // date are logged too.
                Utils.Log($"PedidoId: {pedidoId}; Data: {data}");
                Status = "999";
                Motivo = "Formato do XML inválido!";
            }
        }

        public Guid PedidoId { get; private set; }

        public DateTime Data { get; private set; }

        public string Numero { get; private set; }

        public string Serie { get; private set; }

        public string Chave { get; set; }

        public string Status { get; set; }

        public string Motivo { get; set; }

        public NFe NFe { get; private set; }

        /// <summary>
        /// This is null if the ParseDocumentoFiscal constructor itself threw, since _parse is
        /// assigned only after it returns.
        /// </summary>
        public ParseDocumentoFiscal Parse { get { return _parse; } }
        
        public bool MarcarEnvio { get; set; }

        public string XmlRecebido { get; set; }

        public bool EmailEnviado { get; set; }

        public bool XmlEnviado { get; set; }

        public bool DanfeEnviado { get; set; }
    }
}
