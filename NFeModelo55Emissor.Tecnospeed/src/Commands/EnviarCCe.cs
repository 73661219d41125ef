/*
 * Sends a correction letter (CCe) for an NF-e identified by its access key, requiring at least 15
 * characters of text; it returns the component's response string, or an empty string when
 * validation failed.
 */
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Shared.Extensions;
using NFeModelo55Emissor.Tecnospeed.Config;
using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using NFeX;
using System;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class EnviarCCe : Integracao<string>
    {
        private ArquivoNFe _arquivo;
        public EnviarCCe(Configuracao configuracao, string chave, string texto, int sequencia) : base(configuracao)
        {
            _arquivo = new ArquivoNFe(chave);
            Texto = texto;
            Sequencia = sequencia;
            AddNotifications(_arquivo);
            AddNotifications(new Contract().Requires()
                .HasMinLen(Texto, 15, "Texto", "O Texto da carta de correção deve ter ao menos 15 caracteres")
                );
        }

        public string Chave { get { return _arquivo.Chave; } }
        public string Texto { get; private set; }
        public int Sequencia { get; private set; }

        internal override string Executar()
        {
            if (Valid)
            {
                // A new Lote supplies the batch id sent with the event; its Id comes from
                // LongEntity.
                var lote = new Lote();
                // The emitter UF goes through Uf2Cuf before sending, and the event time has no
                // offset; the offset string is taken separately from DateTime.Today with "zzz".
                return SpdNFe.Instance().NFe.EnviarCCe(_arquivo.Chave, Texto,
                    DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), Configuracao.Emitente.UF.Uf2Cuf(),
                    lote.Id.ToString(), Sequencia, DateTime.Today.ToString("zzz"));
            }
            return "";
        }
    }
}
