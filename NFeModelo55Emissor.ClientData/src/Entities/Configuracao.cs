/*
 * Holds one company's settings, keyed by Cnpj, and keeps its two passwords, Senha and
 * SenhaCertificado, encrypted. Each Set method stores the AES ciphertext as Base64, and each Get
 * method decrypts it back to text. Both directions build a fresh provider with the same key and
 * mode. Because of that, a value saved by one instance can be read back by any other.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace NFeModelo55Emissor.ClientData.Entities
{
    public class Configuracao
    {
        public string Cnpj { get; set; }
        public string Uf { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public bool Producao { get; set; }
        public string NomeCertificado { get; set; }
        public string CaminhoCertificado { get; set; }
        public string SenhaCertificado { get; set; }
        public string Logotipo { get; set; }
        public string Diretorio { get; set; }
        public bool Compactar { get; set; }
        public string Emails { get; set; }
        public string Autorizacoes { get; set; }
        public string FiltroSeries { get; set; }

        /// <summary>
        /// A null or empty password is stored as an empty string, not encrypted.
        /// </summary>
        public void SetSenha(string senha)
        {
            Senha = aesEncrypt(senha);
        }

        /// <summary>
        /// Returns null while no password is stored, so callers can tell that it is unset.
        /// </summary>
        public string GetSenha()
        {
            if (!string.IsNullOrEmpty(Senha))
                return aesDecrypt(Senha);
            else
                return null;
        }

        public void SetSenhaCertificado(string senha)
        {
            SenhaCertificado = aesEncrypt(senha);
        }

        public string GetSenhaCertificado()
        {
            if (!string.IsNullOrEmpty(SenhaCertificado))
                return aesDecrypt(SenhaCertificado);
            else
                return null;
        }

        /// <summary>
        /// ECB mode uses no IV, so every provider built here encrypts and decrypts alike. Zero
        /// padding fills the last 16-byte block with zero bytes.
        /// </summary>
        private static AesCryptoServiceProvider aesServiceProvider()
        {
            return new AesCryptoServiceProvider
            {
                Mode = CipherMode.ECB,
                Padding = PaddingMode.Zeros,
                Key = Encoding.UTF8.GetBytes("REPLACE-WITH-32-BYTE-SECRET-KEY!"),
            };
        }

        private static byte[] aesDecrypt(byte[] data)
        {
            using (var provider = aesServiceProvider())
            {
                var result = provider.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
                provider.Clear();
                return result;
            }
        }

        /// <summary>
        /// Zero padding is not removed on decryption, so null characters are dropped here. For
        /// example, "abcde" encrypts to one 16-byte block, and decrypting it gives those 5 bytes
        /// plus 11 zeros, which this loop strips. Any null character inside the original text is
        /// dropped as well.
        /// </summary>
        private static string decodeString(byte[] byteArray)
        {
            // remove os caracteres nulos do array de bytes
            var chars = Encoding.UTF8.GetChars(byteArray);
            var result = new StringBuilder();
            foreach (var c in chars)
            {
                if (c != '\0')
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private static string aesDecrypt(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return "";

            // Throws FormatException if the stored value is not valid Base64.
            return decodeString(aesDecrypt(Convert.FromBase64String(msg)));
        }

        private static byte[] aesEncrypt(byte[] data)
        {
            using (var provider = aesServiceProvider())
            {
                var result = provider.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                provider.Clear();
                return result;
            }
        }

        private static string aesEncrypt(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return "";

            // Text goes to UTF-8 bytes, then AES, then Base64, and aesDecrypt reverses these
            // steps.
            return Convert.ToBase64String(aesEncrypt(Encoding.UTF8.GetBytes(msg)));
        }
    }
}
