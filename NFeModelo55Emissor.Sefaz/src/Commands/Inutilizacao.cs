/*
 * Asks for a range of invoice numbers in a series to be voided. Executar adds the InutilizarNFe
 * command's notifications to the configuration ones and sends it only when all are clear, saving
 * the reply in the Inutilizacao folder; otherwise it returns an empty string.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Sefaz.ValueObjects;
using NFeModelo55Emissor.Tecnospeed.Commands;

namespace NFeModelo55Emissor.Sefaz.Commands {
    public class Inutilizacao : Sefaz<string> {

        public Inutilizacao(SefazConfig sefazConfig, string serie, int inicio, int fim, string justificativa) : base(sefazConfig) {
            Serie = serie;
            Inicio = inicio;
            Fim = fim;
            Justificativa = justificativa;
        }

        public string Serie { get; private set; }
        public int Inicio { get; private set; }
        public int Fim { get; private set; }
        public string Justificativa { get; private set; }

        protected override string GetDirName() => "Inutilizacao";

        internal override string Executar() {

            var inutCmd = new InutilizarNFe(Configuracao, Serie, Inicio, Fim, Justificativa);
            AddNotifications(inutCmd);
            if (Valid) {
                string retorno = _tecnohandler.Handle(inutCmd).Result;
                // For series "1" and numbers 10 to 15 the file is Inut.1.10.15.xml.
                SalvarXml($"Inut.{Serie}.{Inicio}.{Fim}.xml", retorno);
                return retorno;
            }
            return "";
        }
    }
}
