/*
 * Loads per-CNPJ emitter settings from the SQLite repository and converts them into the data
 * contract sent to the Sefaz service. It also keeps one shared SefazClient, writes error and debug
 * lines to a dated log folder, normalizes CNPJ and access-key strings, and keeps CNPJ combo boxes
 * in step. GetCnpjsConfiguracao caches the CNPJ list in _cnpjs, and RefreshCombosCnpj clears that
 * cache and repopulates every combo registered through PreencherCnpjs. Each GetSefazClient call
 * closes and discards the previous client before creating a new one.
 */
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.SQLiteRepository.Repositories;
using NFeModelo55Emissor.Wpf.SvcSefaz;
using NFeModelo55Emissor.WebApiClient.Commands;
using NFeModelo55Emissor.Xml.Parse;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace NFeModelo55Emissor.Wpf.Classes
{
    static class Utils
    {
        static bool debugOn = false;
        static object _configLock = new object();
        /// <summary>
        /// Cached CNPJ list; null means not loaded yet, and RefreshCombosCnpj resets it to null to
        /// force a reload.
        /// </summary>
        static List<string> _cnpjs = null;
        static object _seflock = new object();
        /// <summary>
        /// Current client, replaced under _seflock by GetSefazClient.
        /// </summary>
        static SefazClient _sefaz;
        static object _locker = new object();
        static Regex _nan = new Regex(@"\D");
        /// <summary>
        /// Splits a 14-digit run into 2-3-3-4-2 groups for FormataCnpj.
        /// </summary>
        static Regex _cnpjrx = new Regex(@"(\d{2})(\d{3})(\d{3})(\d{4})(\d{2})");
        /// <summary>
        /// Registered combos keyed by the Guid stored in each combo's Tag. Entries are added but
        /// never removed.
        /// </summary>
        static Dictionary<Guid, ComboBox> _combos = new Dictionary<Guid, ComboBox>();

        static Utils()
        {
            // A missing or unparsable "LogDebug" setting leaves debugOn false, so Debug writes
            // nothing.
            bool.TryParse(ConfigurationManager.AppSettings["LogDebug"], out debugOn);
        }

        public static IReadOnlyCollection<string> GetCnpjsConfiguracao()
        {
            if (_cnpjs == null)
            {
                var repo = new SqLiteConfiguracaoRepository();
                _cnpjs = repo.GetAll().Select(c => c.Cnpj).ToList();
            }
            // Callers get a read-only wrapper, and a refresh assigns a new list instead of
            // changing the old one.
            return new ReadOnlyCollection<string>(_cnpjs);
        }

        public static Configuracao GetConfiguracao(string cnpj)
        {
            // Serialized by _configLock, so concurrent lookups run one at a time.
            lock (_configLock)
            {
                if (string.IsNullOrEmpty(cnpj))
                {
                    throw new ArgumentException("Erro ao carregar os dados do emitente! Cnpj inválido.");
                }

                // The lookup uses the punctuated form, e.g. "12345678000199" becomes
                // "12.345.678/0001-99".
                cnpj = cnpj.FormataCnpj();
                var repo = new SqLiteConfiguracaoRepository();
                var configuracao = repo.Get(cnpj);
                if (configuracao == null)
                {
                    // An unknown CNPJ yields a blank Configuracao rather than null or an
                    // exception.
                    return new Configuracao();
                }

                if (!string.IsNullOrEmpty(configuracao.Uf))
                {
                    configuracao.Uf = configuracao.Uf.ToUpper();
                }

                // At least one of certificate path or certificate name must be set, otherwise the
                // configuration is rejected.
                if (string.IsNullOrEmpty(configuracao.CaminhoCertificado) && string.IsNullOrEmpty(configuracao.NomeCertificado))
                {
                    throw new ArgumentException(string.Format("Configuração inválida! Cnpj: {0}.", cnpj));
                }

                string[] imageExtensions = new string[] { ".jpg", ".png", ".bmp" };
                // The extension check ignores case, so a ".PNG" logo is kept.
                if (!string.IsNullOrEmpty(configuracao.Logotipo)
                 && !imageExtensions.Contains(Path.GetExtension(configuracao.Logotipo).ToLowerInvariant()))
                {
                    // A logo with any other extension is blanked, not rejected.
                    configuracao.Logotipo = "";
                }

                return configuracao;
            }
        }

        public static ConfiguracaoDataContract GetConfiguracaoDataContract(string cnpj)
        {
            Debug($"Tentando recuperar as configurações do cnpj [{cnpj}]");
            var configuracao = GetConfiguracao(cnpj);
            Debug($"Carregou configuração do cnpj {configuracao.Cnpj}");
            // Both output directory fields take the same Diretorio value, and the password comes
            // from GetSenhaCertificado.
            return new ConfiguracaoDataContract
            {
                Cnpj = configuracao.Cnpj,
                Uf = configuracao.Uf,
                DiretorioSaida = configuracao.Diretorio,
                DiretorioTecno = configuracao.Diretorio,
                NomeCertificado = configuracao.NomeCertificado,
                CaminhoCertificado = configuracao.CaminhoCertificado,
                SenhaCertificado = configuracao.GetSenhaCertificado(),
                Logotipo = configuracao.Logotipo,
                Producao = configuracao.Producao,
                CompactarArquivos = configuracao.Compactar,
                EmailsCC = configuracao.Emails
            };
        }

        /// <summary>
        /// Non-digits are stripped from the key, e.g. Cancelada with "12-34" gives "Canc1234.xml".
        /// An empty key or any other status gives "NFe.xml".
        /// </summary>
        public static string NomeArquivo(this eStatusNota status, string chave = null)
        {
            var rx = new Regex(@"\D");
            if (string.IsNullOrEmpty(chave))
            {
                return "NFe.xml";
            }
            chave = rx.Replace(chave, "");
            switch (status)
            {
                case eStatusNota.Aceita: return $"NFe{chave}.xml";
                case eStatusNota.Cancelada: return $"Canc{chave}.xml";
                case eStatusNota.Recusada: return $"Rej{chave}.xml";
                case eStatusNota.ErroLote: return $"Err{chave}.xml";
                default: return "NFe.xml";
            }
        }

        public static bool EventoHomologado(this InfEvento evento)
        {
            var codes = new string[] { "101", "135", "151", "155" };
            // Exact string match against the four codes, so a null status or one with spaces gives
            // false.
            return Array.IndexOf(codes, evento.Status) >= 0;
        }

        /// <summary>
        /// A failure while closing the old client or creating the new one is logged and rethrown.
        /// </summary>
        public static SefazClient GetSefazClient()
        {
            try
            {
                lock (_seflock)
                {
                    ResetSefazClient();
                    _sefaz = new SefazClient();
                    return _sefaz;
                }
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                throw;
            }
        }

        public static void ResetSefazClient()
        {
            try
            {
                // Close is attempted only on an opened channel. The finally block drops the
                // reference even if Close throws, and the exception still propagates.
                if (_sefaz != null && _sefaz.State == CommunicationState.Opened)
                {
                    _sefaz.Close();
                }
            }
            finally
            {
                _sefaz = null;
            }
        }

        public static void Log(string msg)
        {
            // The file lands in <exe folder>/LogErro/<yyyy-MM-dd>/wpf.log, so a new folder starts
            // each day. Creating the folder happens outside the lock, which is harmless when it
            // already exists.
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), @"LogErro", DateTime.Today.ToString("yyyy-MM-dd"));
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            lock (_locker)
            {
                File.AppendAllText(Path.Combine(path, "wpf.log"), string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} - {1}{2}", DateTime.Now, msg, Environment.NewLine));
            }
        }

        public static void Log(Exception e)
        {
            // Message and stack trace are written as two separate timestamped lines. Inner
            // exceptions are not written.
            Log(e.Message);
            Log(e.StackTrace);
        }

        public static void Debug(string msg)
        {
            if (!debugOn) return;
            Log($" DEBUG - {msg}");
        }

        public static void Debug(WebApiQuery query)
        {
            // Each Debug call checks debugOn on its own, so with debug off nothing is written.
            Debug(query.Url);
            foreach (var key in query.Parameters.Keys)
            {
                Debug($"Parâmetro {key}: {query.Parameters[key]}");
            }
        }

        public static string SomenteNumeros(this string texto)
        {
            // A null string makes Regex.Replace throw ArgumentNullException.
            return _nan.Replace(texto, "");
        }

        public static string CnpjDaChave(this string chave)
        {
            chave = SomenteNumeros(chave);
            // A 44-digit key holds the CNPJ at digits 7 to 20 (index 6, length 14). Any other
            // length gives "".
            if (chave.Length == 44)
            {
                return chave.Substring(6, 14);
            }
            return "";
        }

        public static string FormataCnpj(this string texto)
        {
            texto = SomenteNumeros(texto);
            // Each run of 14 digits is punctuated. With fewer than 14 digits, the input comes back
            // stripped but unformatted.
            return _cnpjrx.Replace(texto, "$1.$2.$3/$4-$5");
        }

        public static void PreencherCnpjs(this ComboBox combo)
        {
            try
            {
                var cnpjs = Utils.GetCnpjsConfiguracao();
                combo.ItemsSource = cnpjs;
                // A null Tag marks a combo not yet registered, so repeated calls don't add the
                // handler twice. Code that sets Tag beforehand prevents registration.
                if (combo.Tag == null)
                {
                    var guid = Guid.NewGuid();
                    combo.Tag = guid;
                    combo.SelectionChanged += Combo_SelectionChanged;
                    _combos.Add(guid, combo);
                }

                // With a single CNPJ, it is preselected and the combo is locked.
                if (cnpjs.Count == 1)
                {
                    combo.SelectedIndex = 0;
                    combo.IsReadOnly = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, which leaves the combo possibly unfilled.
                Utils.Log(ex);
            }
        }

        public static void RefreshCombosCnpj()
        {
            try
            {
                _cnpjs = null;
                var cnpjs = Utils.GetCnpjsConfiguracao();
                foreach (var combo in _combos.Values)
                {
                    combo.ItemsSource = cnpjs;
                    if (cnpjs.Count == 1)
                    {
                        combo.SelectedIndex = 0;
                        combo.IsReadOnly = true;
                    }
                    else
                    {
                        // With several CNPJs, the selection is cleared so the user must choose
                        // again.
                        combo.SelectedIndex = -1;
                        combo.IsReadOnly = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
            }
        }

        /// <summary>
        /// Copies the selected index to every other registered combo, which works because all share
        /// the same list. Setting their index raises their own SelectionChanged and re-enters here,
        /// but an unchanged index raises no event, so the chain stops.
        /// </summary>
        public static void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = e.Source as ComboBox;
            foreach (var k in _combos.Keys)
            {
                if (k == (Guid)combo.Tag) continue;
                _combos[k].SelectedIndex = combo.SelectedIndex;
            }
        }

        public static void ProcurarDiretorio(this TextBox txtbox)
        {
            var browser = new System.Windows.Forms.FolderBrowserDialog();
            // Cancelling the dialog keeps the text and skips the folder test.
            if (browser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtbox.Text = browser.SelectedPath;
                TestaDiretorio(txtbox);
            }
        }

        /// <summary>
        /// Offers to create a missing folder, then proves write access by writing and deleting a
        /// timestamp-named file. If the user declines creation, the write fails and the error path
        /// runs. Any failure clears the box and returns false.
        /// </summary>
        public static bool TestaDiretorio(this TextBox txtbox)
        {
            if (!Directory.Exists(txtbox.Text))
            {
                if (MessageBox.Show($"O diretório {txtbox.Text} não existe! Gostaria de criá-lo?",
                    "Atenção", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    try
                    {
                        Directory.CreateDirectory(txtbox.Text);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Ocorreu um erro ao criar o diretório! Verifique as permissões de acesso e tente novamente.",
                            "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
                        txtbox.Text = "";
                        return false;
                    }
                }
            }
            try
            {
                // The name is built to the second, e.g. "20240131153045.txt".
                var testFile = Path.Combine(txtbox.Text, $"{DateTime.Now:yyyyMMddHHmmss}.txt");
                File.WriteAllText(testFile, "Teste de acesso");
                File.Delete(testFile);

                return true;
            }
            catch (Exception)
            {
                MessageBox.Show("Ocorreu um erro ao acessar o diretório! Verifique as permissões de acesso e tente novamente.",
                    "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
                txtbox.Text = "";
                txtbox.Focus();
            }

            return false;
        }

        public static bool Obrigatorio(this TextBox txtbox, string msg)
        {
            // Only null or empty counts as missing, so whitespace passes.
            if (string.IsNullOrEmpty(txtbox.Text))
            {
                MessageBox.Show(msg,
                    "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
                txtbox.Focus();
                return false;
            }
            return true;
        }

        public static bool Obrigatorio(this PasswordBox txtbox, string msg)
        {
            if (string.IsNullOrEmpty(txtbox.Password))
            {
                MessageBox.Show(msg,
                    "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
                txtbox.Focus();
                return false;
            }
            return true;
        }

        public static ulong RecuperarNumeroVersao(string label)
        {
            var rx = new Regex(@"(?<p1>\d+)\.(?<p2>\d+)\.(?<p3>\d+)\.(?<p4>\d+)");
            var match = rx.Match(label);
            return
                (ulong.Parse(match.Groups["p1"].Value) << 48) |
                (ulong.Parse(match.Groups["p2"].Value) << 32) |
                (ulong.Parse(match.Groups["p3"].Value) << 16) |
                (ulong.Parse(match.Groups["p4"].Value) << 0);
        }
    }
}
