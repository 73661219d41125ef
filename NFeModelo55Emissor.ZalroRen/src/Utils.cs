using NFeModelo55Emissor.Shared.Extensions;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace NFeModelo55Emissor.ZalroRen
{
    /// <summary>
    /// Helpers for GerarXml. Numbers and dates are written in the invariant culture, so decimals
    /// always use '.' as separator.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Keeps only the digits; null stays null.
        /// </summary>
        public static string OnlyNumbers(string value)
        {
            if (value == null)
                return null;
            return new string(value.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// Appends the element only when the value is not null or empty.
        /// </summary>
        public static void InsertIfNotEmpty(XmlDocument doc, XmlNode node, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                InsertXmlElement(doc, node, name, value);
        }

        /// <summary>
        /// Appends the element always, even with an empty value.
        /// </summary>
        public static void InsertXmlElement(XmlDocument doc, XmlNode node, string name, string value)
        {
            XmlElement element = doc.CreateElement(name);
            element.InnerText = value ?? "";
            node.AppendChild(element);
        }

        /// <summary>
        /// Writes the value with two decimals, e.g. 10.5 becomes 10.50.
        /// </summary>
        public static void InsertXmlElement(XmlDocument doc, XmlNode node, string name, decimal value)
        {
            InsertXmlElement(doc, node, name, dec2str(value));
        }

        /// <summary>
        /// UF to the state's IBGE code, e.g. SP gives 35.
        /// </summary>
        public static string uf2codIBGE(string uf)
        {
            return uf.Uf2Cuf();
        }

        /// <summary>
        /// Left-pads with zeros to the given digits, e.g. (1, 3) gives 001.
        /// </summary>
        public static string int2str(int value, int digitos)
        {
            return value.ToString(new string('0', digitos), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds to the given decimals with '.' as separator. fixo keeps the trailing zeros
        /// (3 gives 3.00); without it they are dropped (3 gives 3).
        /// </summary>
        public static string dec2str(decimal value, int casas = 2, bool fixo = true)
        {
            string formato = "0." + new string(fixo ? '0' : '#', casas);
            return Math.Round(value, casas, MidpointRounding.AwayFromZero).ToString(formato, CultureInfo.InvariantCulture);
        }

        public static string date2str(DateTime value)
        {
            return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
