/*
 * Writes a dBASE III table for the import tests. The file holds a 32-byte header, one 32-byte
 * descriptor per field, a 0x0D terminator, fixed-width records each led by a deletion flag, and a
 * 0x1A end marker. Column types and widths come from the first row, with any deletion marker
 * removed, while each value in every row is formatted by its own runtime type.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace NFeModelo55.Tests
{
    /// <summary>
    /// Test helper: writes a dBASE III file. Field types follow the first row's values (string C,
    /// int N 0 dec., decimal N 2 dec., DateTime D; MinValue is a blank date). A row starting with
    /// "*" is written as deleted.
    /// </summary>
    static class DbfEscritor
    {
        public static void Escrever(string arquivo, string[] campos, params object[][] linhas)
        {
            var enc = Encoding.GetEncoding(1252);
            // With no rows, modelo is null and every field becomes a 40-character C column.
            var modelo = linhas.Select(l => l[0] as string == "*" ? l.Skip(1).ToArray() : l).FirstOrDefault();
            char[] tipos = campos.Select((c, i) => modelo == null || modelo[i] is string ? 'C' : modelo[i] is DateTime ? 'D' : 'N').ToArray();
            int[] tam = tipos.Select(t => t == 'C' ? 40 : t == 'D' ? 8 : 12).ToArray();
            using (var w = new BinaryWriter(File.Create(arquivo)))
            {
                // Version byte 3, followed by the three last-update date bytes.
                w.Write(new byte[] { 3, 120, 1, 1 });
                w.Write(linhas.Length);
                // Header length is 32 header bytes, 32 per field and 1 terminator, so two fields
                // give 97.
                w.Write((short)(33 + 32 * campos.Length));
                // Record length is one flag byte plus the widths, so a C field and an N field give
                // 1 + 40 + 12 = 53.
                w.Write((short)(1 + tam.Sum()));
                // Pads the header to 32 bytes after the 4 + 4 + 2 + 2 bytes already written.
                w.Write(new byte[20]);
                for (int i = 0; i < campos.Length; i++)
                {
                    var d = new byte[32];
                    // The name goes at offset 0, the type at 11, the width at 16 and the decimal
                    // count at 17.
                    Encoding.ASCII.GetBytes(campos[i]).CopyTo(d, 0);
                    d[11] = (byte)tipos[i];
                    d[16] = (byte)tam[i];
                    d[17] = (byte)(modelo != null && modelo[i] is decimal ? 2 : 0);
                    w.Write(d);
                }
                w.Write((byte)0x0D);
                foreach (var linha in linhas)
                {
                    bool apagado = linha[0] as string == "*";
                    var valores = apagado ? linha.Skip(1).ToArray() : linha;
                    w.Write((byte)(apagado ? '*' : ' '));
                    for (int i = 0; i < campos.Length; i++)
                    {
                        object v = valores[i];
                        // Numbers are right-aligned and strings left-aligned: 10.5M becomes 7
                        // spaces followed by 10.50, and a MinValue date becomes 8 spaces.
                        string s = v is DateTime dt ? (dt == DateTime.MinValue ? "" : dt.ToString("yyyyMMdd"))
                            : v is decimal m ? m.ToString("F2", CultureInfo.InvariantCulture).PadLeft(tam[i])
                            : v is int n ? n.ToString().PadLeft(tam[i]) : (string)v;
                        // Code page 1252 uses one byte per character, so an accented name like
                        // JOÃO fills exactly the width its length suggests.
                        w.Write(enc.GetBytes(s.PadRight(tam[i])));
                    }
                }
                w.Write((byte)0x1A);
            }
        }
    }
}
