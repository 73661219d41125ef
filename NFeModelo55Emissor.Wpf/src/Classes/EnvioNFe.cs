/*
 * Sends one NF-e XML through the service client and turns the batch reply into StatusNota, Status,
 * Motivo, Chave and XmlRecebido. On a usable reply it forwards the returned XML through
 * IntegracaoNFe. A rejected batch becomes ErroLote. Status "539" on the first note starts
 * duplicate recovery: it first looks for a saved XML named after the key, and otherwise queries
 * the receipt using a metadata file and a log file, then applies that reply without the duplicate
 * check. Exceptions and notification replies set Status "999".
 */
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.Wpf.SvcSefaz;
using NFeModelo55Emissor.WebApiClient.Commands;
using NFeModelo55Emissor.WebApiClient.ValueObjects;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NFeModelo55Emissor.Wpf.Classes
{
    public class EnvioNFe
    {
        /// <summary>
        /// Static, so sends from every instance go through the client one at a time.
        /// </summary>
        private static object _locker = new object();
        public EnvioNFe(string cnpj, Guid pedidoId, string xml) {
            Cnpj = cnpj;
            PedidoId = pedidoId;
            XmlEnviado = xml;
            // Stays NaoEnviada unless setNFe or duplicate recovery runs.
            StatusNota = eStatusNota.NaoEnviada;
        }

        public string Cnpj { get; private set; }

        public Guid PedidoId { get; private set; }

        public string XmlEnviado { get; private set; }

        public string XmlRecebido { get; private set; }

        public eStatusNota StatusNota { get; private set; }

        public string Chave { get; private set; }

        public string Status { get; private set; }

        public string Motivo { get; private set; }

        public void Enviar() {
            try {
                var retorno = envio(XmlEnviado);

                if (retorno.Sucesso && retorno.Dados.Notas.Length > 0) {
                    setNFe(retorno);

                    var integracao = new IntegracaoNFe(PedidoId, Chave, XmlRecebido);

                    // An accepted note is uploaded as RespostaNFe; Recusada or ErroLote is
                    // uploaded as Rejeicao.
                    integracao.EnviarXmlNFe(Utils.NomeArquivo(StatusNota, Chave), StatusNota == eStatusNota.Aceita ? eAcao.RespostaNFe : eAcao.Rejeicao);
                }
                else if (retorno.Notificacoes != null && retorno.Notificacoes.Count() > 0) {
                    var notif = new StringBuilder();
                    // All notifications are logged one per line as "key - value", but Motivo keeps
                    // only the first value in enumeration order.
                    foreach (var key in retorno.Notificacoes.Keys) {
                        notif.AppendLine($"{key} - {retorno.Notificacoes[key]}");
                    }
                    Utils.Log(notif.ToString());

                    Status = "999";
                    Motivo = retorno.Notificacoes.Values.First();
                }
            }
            catch (Exception ex) {
                Utils.Log(ex);

                Status = "999";
                // This message also covers the null-client and empty-XML checks thrown from envio.
                Motivo = "Falha de comunicação com o Sefaz! Tente novamente.";
            }
        }

        private RetornoDataContractOfLoteDataContractbCotQJJ9 envio(string xml) {
            // The configuration is read outside the lock; only getting and calling the client are
            // serialized.
            var config = Utils.GetConfiguracaoDataContract(Cnpj);

            lock (_locker) {
                var sefaz = Utils.GetSefazClient();

                if (sefaz == null)
                    throw new Exception("Falha ao conectar o serviço de emissão de NF-e!");

                if (string.IsNullOrEmpty(xml))
                    throw new ArgumentException("Xml vazio!");

                Utils.Debug("Objeto de comunicação WCF válido!");

                return sefaz.EnvioNFe(config, xml);
            }
        }

        private void setNFe(RetornoDataContractOfLoteDataContractbCotQJJ9 retorno, bool verificaDuplicidade = true) {

            var nota = retorno.Dados.Notas.First();

            // Falls back to the batch XML when the note carries none.
            XmlRecebido = string.IsNullOrEmpty(nota.Xml) ? retorno.Dados.Xml : nota.Xml;

            // Strips "NFe" from the key: "NFe3519…" becomes "3519…".
            Chave = nota.Chave.Replace("NFe", "");

            if (retorno.Dados.StatusLote == StatusLote.Rejeitado) {
                StatusNota = eStatusNota.ErroLote;
                Status = retorno.Dados.StatusLote.ToString();
                Motivo = retorno.Dados.Motivo;
            }
            else if (verificaDuplicidade && nota.Status == "539") {
                StatusNota = eStatusNota.Recusada;
                Status = nota.Status;
                Motivo = nota.Motivo;
                trataDuplicidade(nota.Motivo);
            }
            else {
                // Only "100" counts as Aceita; every other code is Recusada.
                StatusNota = nota.Status == "100" ? eStatusNota.Aceita : eStatusNota.Recusada;
                Status = nota.Status;
                Motivo = nota.Motivo;
            }
        }

        /// <summary>
        /// Trata o tipo de retorno duplicidade que pode vir na resposta de um envio
        /// </summary>
        /// <param name="motivo"></param>
        private void trataDuplicidade(string motivo) {
            Utils.Debug($"Recuperando nota a partir de duplicidade de chaves {motivo}");

            var config = Utils.GetConfiguracao(Cnpj);

            // Without a match or a configuration nothing changes, and the note stays Recusada with
            // "539" as setNFe left it.
            var match = _rxdup.Match(motivo);

            if (config != null && match.Success) {
                Utils.Debug($"Recuperando chaves {match.Groups["chave"].Value}");

                var nomeArquivo = Path.Combine(config.Diretorio, "Tecnospeed", "XmlDestinatario", $"{match.Groups["chave"].Value}-nfe.xml");

                // A saved destination XML for the key overrides the reply and marks the note
                // accepted.
                if (File.Exists(nomeArquivo)) {
                    XmlRecebido = File.ReadAllText(nomeArquivo);
                    Chave = match.Groups["chave"].Value;
                    Status = "100";
                    Motivo = "Autorizado o uso da NF-e";
                    StatusNota = eStatusNota.Aceita;
                }
                else {
                    consultaRecibo(config, match);
                }
            }
        }

        /// <summary>
        /// The reason must hold "[chNFe:" plus 44 digits, then "[nRec:" plus 15 digits; only word
        /// characters may sit between the two brackets.
        /// </summary>
        static Regex _rxdup = new Regex(@"\[chNFe:(?<chave>\d{44})\]\w*\[nRec:(?<rec>\d{15})\]");

        private void consultaRecibo(Configuracao config, Match dup) {
            var metaData = Path.Combine(config.Diretorio, "Tecnospeed", "XmlDestinatario", dup.Groups["chave"].Value);

            Utils.Debug($"Arquivo de metadados {metaData}");

            if (File.Exists(metaData)) {
                var xmlMetadata = File.ReadAllText(metaData);

                // Keeps the text after the first "=", trimmed; with no "=", IndexOf gives -1 and
                // the whole text is kept.
                xmlMetadata = xmlMetadata.Substring(xmlMetadata.IndexOf("=") + 1).Trim();

                var log = Path.Combine(config.Diretorio, "Tecnospeed", "Log", xmlMetadata);

                Utils.Debug($"Arquivo de metadados {log}");

                if (File.Exists(log)) {
                    Utils.Debug($"Consultando o recibo {dup.Groups["rec"].Value}");

                    var xml = File.ReadAllText(log);

                    // The log file's content is sent as the XML together with the receipt number
                    // captured by the regex.
                    var retorno = Utils.GetSefazClient().ConsultaRecibo(Utils.GetConfiguracaoDataContract(Cnpj), xml, dup.Groups["rec"].Value);

                    if (retorno.Sucesso && retorno.Dados.Notas.Length > 0) {
                        // false here keeps the receipt reply from entering duplicate handling
                        // again.
                        setNFe(retorno, false);
                    }
                }
            }
        }
    }
}
