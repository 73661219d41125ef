/*
 * Sends the recipient's manifestation event for an NF-e key, with the type from 1 to 4 and a
 * justification, returning the component's reply. The key's notifications from ArquivoNFe and the
 * command's contract are merged, and an invalid command returns an empty string.
 */
using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Tecnospeed.ValueObjects;
using Flunt.Notifications;
using Flunt.Validations;
using System;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class EnviarManifestacaoNFe : Integracao<string>
    {
        private ArquivoNFe _arquivo;

        public EnviarManifestacaoNFe(Configuracao configuracao, string chave,
            int tipo, string justificativa)
            : base(configuracao)
        {
            _arquivo = new ArquivoNFe(chave);
            Tipo = tipo;
            Justificativa = justificativa;

            AddNotifications(_arquivo);
            AddNotifications(new Contract()
                .Requires()
                .IsBetween(Tipo, 1, 4, "Tipo", "Tipo de manifestação inválida (1: Confirmação da operação. 2: Ciência da operação. 3: Desconhecimento da operação. 4: Operação não Realizada)")
                .HasMinLen(Justificativa, 15, "Justificativa", "A justificativa deve conter mais que 15 caracteres"));
        }

        public int Tipo { get; private set; }

        /// <summary>
        /// Exposes the key as held by ArquivoNFe.
        /// </summary>
        public string Chave
        {
            get { return _arquivo.Chave; }
        }

        public string Justificativa { get; private set; }

        internal override string Executar()
        {
            if (Valid)
            {
                // A new batch only supplies an id for the event; it is kept within the int range
                // the call takes, so it never turns negative.
                var lote = new Lote();

                // The event time is local, as in "2024-05-10T14:30:05", and "zzz" on
                // DateTime.Today gives the local offset such as "-03:00"; a batch id of 2147483650
                // becomes 3 after the modulo.
                return SpdNFe.Instance().NFe.EnviarManifestacaoDestinatario(Tipo, _arquivo.Chave, Configuracao.Emitente.CNPJ,
                    Justificativa, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), (int)(lote.Id % int.MaxValue), DateTime.Today.ToString("zzz"), "91");
            }
            return "";
        }
    }
}
