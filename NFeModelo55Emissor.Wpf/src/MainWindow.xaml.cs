/*
 * Main window that reads the Homolog and Zalvivo flags from the app settings and, outside homolog,
 * offers to switch each stored configuration to production and normalizes its CNPJ. It then builds
 * the UI and starts a background loop that calls IntegracaoNFe.EnviarPendenciasSalvas every
 * minute. After that it updates the version manifest file and sets the title and visible tabs for
 * the chosen edition. The homolog and zalvivo fields are written once at startup and only read
 * afterwards. The _stop and _integracaoAsync fields link the background loop to Window_Closing.
 */
using Newtonsoft.Json;
using NFeModelo55Emissor.SQLiteRepository;
using NFeModelo55Emissor.Wpf.Classes;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace NFeModelo55Emissor.Wpf
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the background send loop so Window_Closing can check whether it is still running
        /// and wait for it.
        /// </summary>
        private Task _integracaoAsync;
        /// <summary>
        /// Set only by Window_Closing; the loop checks it before each cycle and after each
        /// one-second sleep.
        /// </summary>
        private bool _stop;
        /// <summary>
        /// Both flags stay false when a setting is missing or unparsable, because bool.TryParse
        /// writes false on failure.
        /// </summary>
        private bool homolog = false;
        private bool zalvivo = false;
        /// <summary>
        /// Relative path, so the manifest is read and written in the process's current working
        /// directory.
        /// </summary>
        private const string MANIFESTO = "manifestoVersao.json";

        public MainWindow()
        {
            Utils.Log($"Arquivo SQLite: {SqLiteBaseRepository.DbFile}");

            // This must run before the window is built, because it sets homolog and zalvivo,
            // which verificaVersao and configurarDistribuicao read afterwards. Any prompts it
            // shows appear before the main window exists.
            carregarVerificarDistribuicao();

            // Any exception here is logged and the remaining steps are skipped, so a failure in
            // InitializeComponent also leaves the loop unstarted.
            try
            {
                InitializeComponent();

                iniciarIntegracaoAsync();

                verificaVersao();
                configurarDistribuicao();
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
            }
        }

        private void verificaVersao()
        {
            Utils.Debug("Função 'verificaVersao'");

            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            ulong numeroVersao = Utils.RecuperarNumeroVersao(fileVersionInfo.FileVersion);

            Utils.Log($"Versão: {fileVersionInfo.FileVersion}");

            string versao = $"EmissorNF-e4";

            // The executable name gets one of four suffixes. For example, a zalvivo build in
            // homolog gives "EmissorNF-e4Hui", and a plain production build gives
            // "EmissorNF-e4Pu".
            if (zalvivo)
            {
                versao = homolog ? $"{versao}Hui" : $"{versao}Pui";
            }
            else
            {
                versao = homolog ? $"{versao}Hu" : $"{versao}Pu";
            }

            Versao manifesto;

            if (File.Exists(MANIFESTO))
            {
                manifesto = JsonConvert.DeserializeObject<Versao>(File.ReadAllText(MANIFESTO));
            }
            else
            {
                manifesto = new Versao()
                {
                    Data = DateTime.Now,
                    Id = "",
                    Nome = "",
                    Numero = 0,
                    Tipo = homolog ? "3" : "2"
                };
            }

            if (manifesto.Numero < numeroVersao)
            {
                File.Delete(MANIFESTO);
                File.WriteAllText(MANIFESTO, JsonConvert.SerializeObject(new Versao()
                {
                    Data = DateTime.Now,
                    Id = zalvivo ? "ZalvivoNFe" : "EmissorNFe4",
                    Nome = $"{versao}_{fileVersionInfo.FileVersion}.exe",
                    Numero = numeroVersao,
                    Tipo = homolog ? "3" : "2"
                }));
            }

            // This suffix is added before configurarDistribuicao appends its own text, which fixes
            // the order of the title parts.
            Title += $" Versão: {fileVersionInfo.FileVersion}";

        }

        private void carregarVerificarDistribuicao()
        {
            Utils.Debug("Função 'carregarVerificarDistribuicao'");

            try
            {
                bool.TryParse(ConfigurationManager.AppSettings["Homolog"], out homolog);
                bool.TryParse(ConfigurationManager.AppSettings["Zalvivo"], out zalvivo);

                // Stored configurations are checked only in production builds.
                if (!homolog)
                {
                    var repository = new SQLiteRepository.Repositories.SqLiteConfiguracaoRepository();
                    foreach (var configuracao in repository.GetAll())
                    {
                        if (!configuracao.Producao)
                        {
                            // The prompt defaults to No, so a configuration is switched to
                            // production and saved only after the user explicitly confirms.
                            if (MessageBox.Show($"O Cnpj {configuracao.Cnpj} está configurado para emitir nota em HOMOLOGAÇÃO! Deseja alterar para PRODUÇÃO?", "Atenção", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                configuracao.Producao = true;
                                repository.Set(configuracao);
                            }
                        }

                        // If formatting changes the stored value, the record is renamed from the
                        // old CNPJ to the formatted one. This runs after any Set above.
                        var cnpj = Utils.FormataCnpj(configuracao.Cnpj);
                        if (cnpj != configuracao.Cnpj)
                        {
                            repository.AlterarCnpj(configuracao.Cnpj, cnpj);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // One failure ends the loop, so later configurations are neither prompted nor
                // reformatted.
                Utils.Log(ex);
            }
        }

        private void iniciarIntegracaoAsync()
        {
            Utils.Debug("Função 'iniciarIntegracaoAsync'");

            // Runs on a thread-pool thread; each exception from a send cycle is logged so the loop
            // continues.
            _integracaoAsync = Task.Factory.StartNew(() =>
            {

                while (!_stop)
                {
                    try
                    {
                        Classes.IntegracaoNFe.EnviarPendenciasSalvas();
                    }
                    catch (Exception ex)
                    {
                        Utils.Log(ex);
                    }

                    // The one-minute pause is split into 60 one-second sleeps, so a stop request
                    // is noticed within about a second.
                    for (int i = 0; (i < 60) && !_stop; ++i)
                    {
                        Thread.Sleep(1000);
                    }
                }
            });
        }

        private void configurarDistribuicao()
        {
            Utils.Debug("Função 'configurarDistribuicao'");

            tiZalvivo.Visibility = Visibility.Hidden;

            if (homolog)
            {
                Title += " (VERSÃO DE HOMOLOGAÇÃO - Distribuição proibida)";
            }

            if (zalvivo)
            {
                Title += " Zalvivo Distribuidora Exemplo";
            }

            tiZalvivo.Visibility = (zalvivo) ? Visibility.Visible : Visibility.Collapsed;
            // A chained assignment gives tiNotas and tiCCe the same visibility, the opposite of
            // tiZalvivo.
            tiNotas.Visibility = tiCCe.Visibility = (zalvivo) ? Visibility.Collapsed : Visibility.Visible;
            // Indexes follow the XAML tab order: 0 is tiNotas and 1 is tiZalvivo. Each edition
            // opens on its own tab.
            tabControl.SelectedIndex = zalvivo ? 1 : 0;
        }

        /// <summary>
        /// Forwards the new window height to the three child controls.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ucEnvioNotasFiscais.SetWindowHeight(e.NewSize.Height);
            ucEnvioCCe.SetWindowHeight(e.NewSize.Height);
            ucInutilizacao.SetWindowHeight(e.NewSize.Height);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing waits at most 500 ms and then continues, whether or not the loop has
            // finished its current sleep.
            if (_integracaoAsync != null && _integracaoAsync.Status == TaskStatus.Running)
            {
                _stop = true;
                _integracaoAsync.Wait(500);
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Shape of the JSON manifest; Newtonsoft serializes these property names unchanged.
        /// </summary>
        private class Versao
        {
            public string Id { get; set; }
            public string Tipo { get; set; }
            public string Nome { get; set; }
            public ulong Numero { get; set; }
            public DateTime Data { get; set; }
        }
    }
}
