using System.Collections.Generic;

namespace NFeModelo55Emissor.Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Keys must stay two upper-case letters, because the lookup upper-cases its input before
        /// searching.
        /// </summary>
        private static readonly Dictionary<string, string> _cuf = new Dictionary<string, string>
        {
            { "RO", "11" }, { "AC", "12" }, { "AM", "13" }, { "RR", "14" }, { "PA", "15" }, { "AP", "16" }, { "TO", "17" },
            { "MA", "21" }, { "PI", "22" }, { "CE", "23" }, { "RN", "24" }, { "PB", "25" }, { "PE", "26" }, { "AL", "27" },
            { "SE", "28" }, { "BA", "29" }, { "MG", "31" }, { "ES", "32" }, { "RJ", "33" }, { "SP", "35" }, { "PR", "41" },
            { "SC", "42" }, { "RS", "43" }, { "MS", "50" }, { "MT", "51" }, { "GO", "52" }, { "DF", "53" }
        };

        /// <summary>
        /// The state's IBGE code for a UF (e.g. "SP" gives "35"); an unknown UF gives "".
        /// </summary>
        public static string Uf2Cuf(this string uf)
        {
            // Input is trimmed and upper-cased first, so " sp " also gives "35"; null gives ""
            // just as an unknown UF does.
            return uf != null && _cuf.TryGetValue(uf.Trim().ToUpperInvariant(), out var cuf) ? cuf : "";
        }
    }
}
