/*
 * Runs the update executable end to end under mono against a ServidorNotas that serves installers
 * from a versoes/7/2 folder, then inspects the JSON manifest the run leaves behind. Atualizar
 * copies the updater and its JSON library into a fresh app folder, writes a config whose ApiId and
 * ApiTipo match that folder path, runs the process there and returns the manifest text. One test
 * expects the newest installer to be downloaded, run and recorded. The other expects an up-to-date
 * manifest to stay byte for byte the same.
 */
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NFeModelo55.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// The updater's manifest file in its working folder: one test writes it before the run,
        /// and every run reads it back afterwards.
        /// </summary>
        const string Manifesto = "manifestoVersao.json";

        /// <summary>
        /// Runs NFeModelo55Update.exe under mono as its own process, in its own folder, with an
        /// App.config pointing at the stand-in server.
        /// </summary>
        static string Atualizar(ServidorNotas s, string pasta)
        {
            foreach (var dll in new[] { "NFeModelo55Update.exe", "Newtonsoft.Json.dll" })
            {
                // Overwrite is allowed, so a rerun into the same folder does not fail on an
                // existing copy.
                File.Copy(ServidorNotas.Exe(dll), Path.Combine(pasta, dll), true);
            }
            File.WriteAllText(Path.Combine(pasta, "NFeModelo55Update.exe.config"),
                $"<configuration><appSettings><add key=\"ApiUrl\" value=\"{s.Url}\" /><add key=\"ApiId\" value=\"7\" />" +
                "<add key=\"ApiTipo\" value=\"2\" /><add key=\"ExeRef\" value=\"nao-instalado.exe\" /></appSettings></configuration>");
            using (var p = Process.Start(new ProcessStartInfo("mono", "NFeModelo55Update.exe") { WorkingDirectory = pasta, UseShellExecute = false }))
            {
                // Waits at most 60 000 ms, then kills a hung updater so the test fails with a
                // TimeoutException instead of blocking the test run.
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    throw new TimeoutException("NFeModelo55Update não terminou");
                }
            }
            // ReadAllText throws if no manifest was written, so every run is also expected to
            // leave one.
            return File.ReadAllText(Path.Combine(pasta, Manifesto));
        }

        /// <summary>
        /// Creates the versoes/7/2 folder under the server's data folder, or reuses it if it
        /// exists; the 7 and 2 are the ApiId and ApiTipo written into the config.
        /// </summary>
        static string Versoes(string dados) => Directory.CreateDirectory(Path.Combine(dados, "versoes", "7", "2")).FullName;

        [Fact]
        public void Updater_installs_a_newer_version()
        {
            using (var s = new ServidorNotas(p =>
            {
                // The compiled installer writes instalado.txt to its current folder and exits with
                // 0, so the file appearing in the app folder shows that it ran there.
                var fonte = "class Setup { static int Main() { System.IO.File.WriteAllText(\"instalado.txt\", \"ok\"); return 0; } }";
                var r = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters
                    { GenerateExecutable = true, OutputAssembly = Path.Combine(Versoes(p), "Setup_2.1.0.3.exe") }, fonte);
                Assert.Empty(r.Errors);
                // An older entry that is not an executable and must not be chosen over 2.1.0.3.
                File.WriteAllText(Path.Combine(Versoes(p), "Setup_1.9.0.0.exe"), "antigo");
            }))
            {
                var pasta = Directory.CreateDirectory(Path.Combine(s.Pasta, "app")).FullName;
                var manifesto = Atualizar(s, pasta);

                Assert.True(File.Exists(Path.Combine(pasta, "instalado.txt")));
                // Expects the version packed 16 bits per part: 2<<48 | 1<<32 | 3 = 562954248388611
                // for 2.1.0.3.
                Assert.Contains($"\"Numero\":{2UL << 48 | 1UL << 32 | 3}", manifesto);
                Assert.Contains("\"Nome\":\"Setup_2.1.0.3.exe\"", manifesto);
                // GetFiles throws if Downloads is missing, so this also requires the folder to
                // exist and to be empty after the install.
                Assert.Empty(Directory.GetFiles(Path.Combine(pasta, "Downloads")));
            }
        }

        [Fact]
        public void Updater_with_nothing_newer_keeps_the_manifest()
        {
            using (var s = new ServidorNotas(p => File.WriteAllText(Path.Combine(Versoes(p), "Setup_2.1.0.3.exe"), "instalador")))
            {
                var pasta = Directory.CreateDirectory(Path.Combine(s.Pasta, "app")).FullName;
                // A manifest that already names the only installer on the server, with its packed
                // version number.
                var manifesto = $"{{\"Id\":\"7\",\"Tipo\":\"2\",\"Nome\":\"Setup_2.1.0.3.exe\",\"Numero\":{2UL << 48 | 1UL << 32 | 3},\"Data\":\"2020-03-07T00:00:00\"}}";
                File.WriteAllText(Path.Combine(pasta, Manifesto), manifesto);

                Assert.Equal(manifesto, Atualizar(s, pasta));
                Assert.Empty(Directory.GetFiles(Path.Combine(pasta, "Downloads")));
            }
        }
    }
}
