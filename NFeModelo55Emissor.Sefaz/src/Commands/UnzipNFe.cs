/*
 * Decompresses a GZip byte array and returns it as UTF-8 text, or an empty string when the command
 * has notifications; it reads and writes no files.
 */
using Flunt.Notifications;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace NFeModelo55Emissor.Sefaz.Commands {
    public class UnzipNFe : Sefaz<string> {
        public UnzipNFe(ValueObjects.SefazConfig sefazConfig, byte[] zip) : base(sefazConfig) {
            Zip = zip;
        }
        public byte[] Zip { get; private set; }
        protected override string GetDirName() => "GuardaNFe";

        internal override string Executar() {
            if (Valid) {
                using (var requestStream = new MemoryStream(Zip)) {
                    using (var zipStream = new GZipStream(requestStream, CompressionMode.Decompress)) {
                        using (var outStream = new MemoryStream()) {
                            // The whole stream is buffered first, then decoded in one pass.
                            zipStream.CopyTo(outStream);
                            return Encoding.UTF8.GetString(outStream.ToArray());
                        }
                    }
                }
            }
            return "";
        }
    }
}
