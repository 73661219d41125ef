/*
 * Voids a range of NF-e numbers in one series for the configured issuer, using the current
 * two-digit year and the fixed model code "55", and returns the component's reply. The constructor
 * validates the range and the justification, and an invalid command returns an empty string.
 */
using System;
using Flunt.Notifications;
using Flunt.Validations;
using NFeModelo55Emissor.Tecnospeed.Entities;
using NFeModelo55Emissor.Tecnospeed.Config;

namespace NFeModelo55Emissor.Tecnospeed.Commands
{
    public class InutilizarNFe : Integracao<string>
    {
        public InutilizarNFe(ValueObjects.Configuracao configuracao, string serie, int inicio, int fim, string justificativa) : base(configuracao)
        {
            Serie = serie;
            Inicio = inicio;
            Fim = fim;
            Justificativa = justificativa;

            AddNotifications(new Contract()
                           .Requires()
                           .IsGreaterThan(Inicio, 0, "Inicio", "O número inicial deve ser maior que zero")
                           .IsGreaterOrEqualsThan(Fim, Inicio, "Fim", "O número final deve ser maior que o inicial")
                           .HasMinLen(Justificativa, 15, "Justificativa", "A justificativa deve conter 15 ou mais caracteres"));
        }

        public string Serie { get; private set; }

        public int Inicio { get; private set; }

        public int Fim { get; private set; }

        public string Justificativa { get; private set; }

        internal override string Executar()
        {
            if (Valid)
            {
                // Numbers are sent as plain decimal strings without padding; Serie is never
                // validated.
                return SpdNFe.Instance().NFe.InutilizarNF("", DateTime.Today.ToString("yy"), Configuracao.Emitente.CNPJ, "55",
                     Serie, Inicio.ToString(), Fim.ToString(), Justificativa);
            } 
            return "";
        }
    }
}
