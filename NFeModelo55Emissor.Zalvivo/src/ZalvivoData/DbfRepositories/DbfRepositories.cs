using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using NFeModelo55Emissor.ZalvivoData.Entities;

namespace NFeModelo55Emissor.ZalvivoData.DbfRepositories
{
    /// <summary>
    /// Reads every record of a dBASE (.DBF) file into T. Each field fills the property with the
    /// same name (case ignored); fields without a property are skipped, and so are deleted records.
    /// Character (C), numeric (N, F) and date (D) fields are read; blank values leave
    /// the property at its default.
    /// </summary>
    public class DbfRepositories<T>
    {
        /// <summary>
        /// Nothing is opened here. If arquivo is a rooted path, Path.Combine drops diretorio.
        /// </summary>
        public DbfRepositories(string diretorio, string arquivo)
        {
            Arquivo = Path.Combine(diretorio, arquivo);
        }

        public string Arquivo { get; private set; }

        /// <summary>
        /// Opens and reads the whole file on every call. A missing file throws from File.OpenRead,
        /// and a value that fails to parse aborts the whole read.
        /// </summary>
        public IEnumerable<T> GetAll()
        {
            var lista = new List<T>();
            using (var reader = new BinaryReader(File.OpenRead(Arquivo)))
            {
                // Header: record count at 4, header length at 8, record length at 10, language
                // driver at 29; the field descriptors (32 bytes each) follow from byte 32 up to 0x0D.
                byte[] header = reader.ReadBytes(32);
                int registros = BitConverter.ToInt32(header, 4);
                int tamanhoHeader = BitConverter.ToInt16(header, 8);
                int tamanhoRegistro = BitConverter.ToInt16(header, 10);
                // Code pages 437 and 850 need CodePagesEncodingProvider registered on .NET Core;
                // anything but 0x01 or 0x02 falls back to 1252.
                Encoding encoding = Encoding.GetEncoding(header[29] == 0x01 ? 437 : header[29] == 0x02 ? 850 : 1252);

                var campos = new List<Campo>();
                int posicao = 1; // byte 0 of each record is the deletion flag
                // Stops at the 0x0D terminator, or at the header length if the terminator is
                // missing, so record bytes are never read as descriptors.
                while (reader.BaseStream.Position + 32 <= tamanhoHeader)
                {
                    byte[] descritor = reader.ReadBytes(32);
                    if (descritor[0] == 0x0D)
                        break;
                    var campo = new Campo
                    {
                        Nome = Encoding.ASCII.GetString(descritor, 0, 11).Split('\0')[0].Trim(),
                        Tipo = (char)descritor[11],
                        Posicao = posicao,
                        Tamanho = descritor[16]
                    };
                    campo.Propriedade = typeof(T).GetProperty(campo.Nome, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    // Offsets accumulate in file order: fields of 10 and 8 bytes start at 1 and
                    // 11.
                    posicao += campo.Tamanho;
                    campos.Add(campo);
                }

                // Jumps past the terminator and any padding to the first record.
                reader.BaseStream.Position = tamanhoHeader;
                for (int i = 0; i < registros; i++)
                {
                    byte[] registro = reader.ReadBytes(tamanhoRegistro);
                    // A truncated last record ends the read instead of throwing.
                    if (registro.Length < tamanhoRegistro)
                        break;
                    if (registro[0] == '*')
                        continue;

                    T item = Activator.CreateInstance<T>();
                    foreach (var campo in campos)
                    {
                        if (campo.Propriedade == null || !campo.Propriedade.CanWrite)
                            continue;
                        string texto = encoding.GetString(registro, campo.Posicao, campo.Tamanho).Trim();
                        object valor = converter(campo.Tipo, texto);
                        if (valor == null)
                            continue;
                        Type tipo = campo.Propriedade.PropertyType;
                        // String properties get the trimmed text whatever the field type. Others
                        // go through ChangeType, which rounds decimals into int properties (12.5
                        // gives 12) and throws for N into DateTime.
                        campo.Propriedade.SetValue(item, tipo == typeof(string) ? texto : Convert.ChangeType(valor, tipo, CultureInfo.InvariantCulture));
                    }
                    lista.Add(item);
                }
            }
            return lista;
        }

        private static object converter(char tipo, string texto)
        {
            // Blank gives null, so the property keeps its default; logical, memo and other types
            // are skipped the same way.
            if (texto.Length == 0)
                return null;
            switch (tipo)
            {
                case 'N':
                case 'F':
                    // Float style allows a sign, a decimal point and an exponent, but no thousands
                    // separator.
                    return decimal.Parse(texto, NumberStyles.Float, CultureInfo.InvariantCulture);
                case 'D':
                    // Exactly eight digits, year-month-day; anything else throws FormatException.
                    return DateTime.ParseExact(texto, "yyyyMMdd", CultureInfo.InvariantCulture);
                case 'C':
                    return texto;
                default:
                    return null;
            }
        }

        private class Campo
        {
            public string Nome { get; set; }
            public char Tipo { get; set; }
            public int Posicao { get; set; }
            public int Tamanho { get; set; }
            public PropertyInfo Propriedade { get; set; }
        }
    }

    public class ARQ_CLIRepository : DbfRepositories<ARQ_CLI>
    {
        public ARQ_CLIRepository(string diretorio) : base(diretorio, "ARQ_CLI.DBF") { }
    }

    public class ARQ_PRORepository : DbfRepositories<ARQ_PRO>
    {
        public ARQ_PRORepository(string diretorio) : base(diretorio, "ARQ_PRO.DBF") { }
    }

    public class ARQ_TOTRepository : DbfRepositories<ARQ_TOT>
    {
        public ARQ_TOTRepository(string diretorio) : base(diretorio, "ARQ_TOT.DBF") { }
    }
}
