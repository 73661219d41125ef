/*
 * Holds one process-wide spdNFeX component. Instance() creates it lazily under a lock, registers
 * the software house and loads Config/nfeConfig.ini; Reset() drops it so the next Instance()
 * rebuilds it from that file; Save() writes its current settings back. Every path here is fixed
 * from the working directory when the type initializes.
 */
using System;
using System.IO;
using NFeX;
using NFeModelo55Emissor.Compression.Compression;

namespace NFeModelo55Emissor.Tecnospeed.Config
{
    internal class SpdNFe
    {
        private static string _configdir = Path.Combine(Environment.CurrentDirectory, "Config");
        private static string _templatesfiles = Path.Combine(Environment.CurrentDirectory, "Config", "templates.7z");
        private static string _esquemasfiles = Path.Combine(Environment.CurrentDirectory, "Config", "esquemas.7z");
        private static string _templatesdir = Path.Combine(Environment.CurrentDirectory,"Config", "templates");
        private static string _esquemasdir = Path.Combine(Environment.CurrentDirectory, "Config", "Esquemas");
        private static SpdNFe _spdNFe;
        private static object _locker = new object();

        /// <summary>
        /// Extracts the archive into the Config folder only when the target directory is missing,
        /// and throws FileNotFoundException when both the directory and the archive are absent.
        /// </summary>
        private static void unzip(string dir, string zipfile)
        {
            if (!Directory.Exists(dir))
            {
                if (File.Exists(zipfile))
                {
                    SevenZip.Decompress(zipfile, _configdir);
                }
                else
                {
                    throw new FileNotFoundException($"Arquivo de configuração de '{zipfile}' não encontrado!");
                }
            }
        }

        public static SpdNFe Instance()
        {
            if (_spdNFe == null)
            {
                // The null check is repeated inside the lock, so two threads that both saw null
                // build and configure one instance.
                lock (_locker)
                {
                    if (_spdNFe != null) return _spdNFe;
                    _spdNFe = new SpdNFe();
                    _spdNFe.NFe.ConfigurarSoftwareHouse("00000000000000", "");
                    _spdNFe.NFe.LoadConfig(Path.Combine(_configdir, "nfeConfig.ini"));
                }
            }
            return _spdNFe;
        }
        /// <summary>
        /// Settings applied in memory but not saved are lost after Reset, because the next
        /// Instance() reloads the ini file.
        /// </summary>
        public static void Reset() => _spdNFe = null;

        /// <summary>
        /// Instance() must have run first; with no component this throws NullReferenceException.
        /// </summary>
        public static void Save()
        {
            lock (_locker)
            {
                _spdNFe.NFe.SaveConfig(Path.Combine(_configdir, "nfeConfig.ini"));
            }
        }

        private SpdNFe()
        {
            NFe = new spdNFeX();
        }

        public spdNFeX NFe { get; private set; }
    }
}
