/*
 * Holds the emitter's UF and CNPJ; the CNPJ keeps only its digits and null becomes empty, and
 * validation requires 2 UF characters and 14 CNPJ digits, so a CNPJ formatted with dots, slash and
 * dash passes.
 */
using Flunt.Notifications;
using Flunt.Validations;
using System.Text.RegularExpressions;
using static System.String;

namespace NFeModelo55Emissor.Tecnospeed.ValueObjects
{
    public class Emitente : Notifiable
    {
        private static Regex _rxnan = new Regex(@"\D");

        public Emitente(string uf, string cnpj)
        {
            UF = uf;
            CNPJ = IsNullOrEmpty(cnpj) ? string.Empty : _rxnan.Replace(cnpj, "");
            AddNotifications(new Contract()
                .Requires()
                .HasLen(UF, 2, "UF", "A UF deve ter 2 caracteres")
                .HasLen(CNPJ, 14, "CNPJ", "Tamanho do CNPJ inválido")
                );
        }
        public string UF { get; private set; }
        public string CNPJ { get; private set; }
    }
}
