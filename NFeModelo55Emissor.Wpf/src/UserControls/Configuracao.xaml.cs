/*
 * A WPF settings screen for issuer configurations. It lists them from a SQLite repository, edits
 * one entity at a time through the form, and validates and saves it. It also reads and writes a
 * shared e-mail configuration through a WCF service client. The entity being edited lives in
 * _config, which is replaced on list selection, on New and after every reload. Password boxes and
 * the environment and compression checkboxes are copied into the form by setFormConfig and back
 * out by getFormConfig, so saving must call getFormConfig first. Save, delete and reset each
 * reload the list and refresh the CNPJ combos elsewhere in the app.
 */
namespace NFeModelo55Emissor.Wpf.UserControls
{
    using System;
    using System.Configuration;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Entities = ClientData.Entities;

    using SQLiteRepository;
    using SQLiteRepository.Repositories;

    using Utils = Classes.Utils;

    /// <summary>
    /// Interaction logic for Configuracao.xaml
    /// </summary>
    public partial class Configuracao : UserControl
    {
        /// <summary>
        /// One repository instance shared by listing and saving; deleting one entry uses its own
        /// new instance.
        /// </summary>
        private SqLiteConfiguracaoRepository _repo = new SqLiteConfiguracaoRepository();
        /// <summary>
        /// Accepts a comma-separated list ending in a single digit, e.g. "1,2,3" matches while
        /// "1,2," fails because a digit must follow the last comma.
        /// </summary>
        private Regex _rxseries = new Regex(@"^(\d{1,3},)*(\d)$");
        /// <summary>
        /// The configuration the form is editing. It is either an item picked from the list or a
        /// fresh blank entity, and it is what gets saved.
        /// </summary>
        private Entities.Configuracao _config;
        /// <summary>
        /// Whether the application runs in homologation mode, read from the Homolog app setting; it
        /// stays false when the setting is missing or unparsable.
        /// </summary>
        private bool _homologacao;

        public Configuracao()
        {
            try
            {
                // TryParse leaves false on bad input. The catch guards the settings read itself,
                // so the control still builds when it fails.
                bool.TryParse(ConfigurationManager.AppSettings["Homolog"], out _homologacao);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
            }

            this.InitializeComponent();

            try
            {
                this.bindConfigList();
                this.setFormEmail();
                // Only a homologation-mode install lets the user tick the homologation option
                // directly.
                this.chkHomologacao.IsEnabled = this._homologacao;
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
            }
        }

        /// <summary>
        /// Starts a blank entity and reloads the list from the repository, so after a save or
        /// delete the form is empty and nothing is selected.
        /// </summary>
        private void bindConfigList()
        {
            this._config = new Entities.Configuracao();
            this.setFormConfig();
            // With no item added, lstConfigs_SelectionChanged ignores this change, so the blank
            // _config is not replaced.
            this.lstConfigs.SelectedIndex = -1;
            // Clearing the source first makes the list rebind even when GetAll returns equal
            // contents.
            this.lstConfigs.ItemsSource = null;
            this.lstConfigs.ItemsSource = this._repo.GetAll();
        }

        /// <summary>
        /// Used in pairs: the first call disables the button and shows the wait cursor, and the
        /// second restores both.
        /// </summary>
        private void toggleButton(object sender)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                btn.IsEnabled = !btn.IsEnabled;
                Cursor = btn.IsEnabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        /// <summary>
        /// Writes the chosen path into the text box and returns it. On cancel the box is cleared
        /// and the returned FileName is an empty string, so callers can test for empty.
        /// </summary>
        private string procurarArquivo(TextBox txtBox, string defaultExt = null, string filter = null)
        {
            Microsoft.Win32.OpenFileDialog opf = new Microsoft.Win32.OpenFileDialog();
            opf.DefaultExt = defaultExt;
            opf.Filter = filter;
            txtBox.Text = (bool)opf.ShowDialog() ? opf.FileName : "";

            return opf.FileName;
        }

        private void setFormConfig()
        {
            // Resetting to null first forces every binding to re-read even when the same instance
            // is assigned again.
            this.DataContext = null;
            this.DataContext = this._config;
            // Password boxes do not take bindings here, so the stored passwords are copied in by
            // hand.
            this.tbSenhaSistema.Password = this._config.GetSenha();
            this.tbSenhaCertif.Password = this._config.GetSenhaCertificado();
            this.chkProducao.IsChecked = this._config.Producao;
            // The two checkboxes always show opposite states of the single Producao flag.
            this.chkHomologacao.IsChecked = !this._config.Producao;
            this.chkCompactar.IsChecked = this._config.Compactar;
            // Set after the assignments above so the form starts in the unchanged state with Save
            // and Refresh off.
            this.btnRefresh.IsEnabled = this.btnSalvar.IsEnabled = false;
        }

        /// <summary>
        /// Copies the fields that are not bound back into _config. It must run before isValid and
        /// before saving.
        /// </summary>
        private void getFormConfig()
        {
            this._config.SetSenha(this.tbSenhaSistema.Password);
            this._config.SetSenhaCertificado(this.tbSenhaCertif.Password);
            this._config.Producao = this.chkProducao.IsChecked.Value;
            this._config.Compactar = this.chkCompactar.IsChecked.Value;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows its own message and, for
        /// the CNPJ, moves focus. An empty series filter is allowed; a non-empty one must match
        /// _rxseries.
        /// </summary>
        private bool isValid(Entities.Configuracao config)
        {
            if (!string.IsNullOrEmpty(config.FiltroSeries) ? !this._rxseries.IsMatch(config.FiltroSeries) : false)
            {
                MessageBox.Show("Dados de configuração inválidos! Verifique os dados informados.");
                return false;
            }

            // A CNPJ made only of mask or punctuation characters counts as empty.
            if (string.IsNullOrEmpty(Utils.SomenteNumeros(this.tbCnpj.Text)))
            {
                MessageBox.Show("Preencha o campo de Cnpj", "Exceção",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                this.tbCnpj.Focus();

                return false;
            }

            if (!Utils.Obrigatorio(this.tbDiretorioSaida, "Preencha o campo de Diretório de Saída!") ||
                !Utils.TestaDiretorio(this.tbDiretorioSaida))
                return false;

            if (!Utils.Obrigatorio(this.tbUsuario, "Preencha o campo de Usuário!"))
                return false;

            if (!Utils.Obrigatorio(this.tbSenhaSistema, "Preencha o campo de Senha do Usuário!"))
                return false;

            if (!Utils.Obrigatorio(this.tbUf, "Preencha a UF!"))
                return false;

            return true;
        }

        /// <summary>
        /// Runs after getFormConfig, so it sets _config.Producao itself when the user agrees. When
        /// the chosen environment differs from the install's mode, the user is asked to switch it.
        /// Answering No keeps the choice as entered.
        /// </summary>
        private void verificarAmbiente()
        {
            if (!this._homologacao && this.chkHomologacao.IsChecked.Value)
            {
                if (MessageBox.Show("Este cadastro está configurado para emitir nota em HOMOLOGAÇÃO! Deseja alterar para PRODUÇÃO?",
                    "Atenção", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    this.chkHomologacao.IsChecked = false;
                    this.chkProducao.IsChecked = true;
                    this._config.Producao = true;
                }

                return;
            }

            if (this._homologacao && this.chkProducao.IsChecked.Value)
            {
                if (MessageBox.Show("Este cadastro está configurado para emitir nota em PRODUÇÃO! Deseja alterar para HOMOLOGAÇÃO?",
                    "Atenção", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    this.chkHomologacao.IsChecked = true;
                    this.chkProducao.IsChecked = false;
                    this._config.Producao = false;
                }
            }
        }

        #region Eventos da Configuração
        private void DadosAlterados(object sender, RoutedEventArgs e)
        {
            // These handlers can fire while InitializeComponent is still building the tree, before
            // the button fields are assigned.
            if (this.btnRefresh != null && this.btnSalvar != null)
            {
                this.btnRefresh.IsEnabled = this.btnSalvar.IsEnabled = true;
            }
        }

        private void FiltroSeries_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Filters each typed chunk of text; pasted text goes through a different path.
            e.Handled = !Regex.IsMatch(e.Text, @"[\d+,?]");
        }

        private void btnNomeCertificado_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.AppStarting;
            Dialogs.Certificados dialog = new Dialogs.Certificados();
            dialog.ShowDialog();

            // Choosing a stored certificate by name clears the file path and its password, because
            // only one certificate source is kept. A cancelled dialog leaves the name empty and
            // clears nothing.
            this._config.NomeCertificado = this.tbNomeCertificado.Text = dialog.Certificado;

            if (!string.IsNullOrEmpty(this._config.NomeCertificado))
            {
                this._config.CaminhoCertificado = this.tbCaminhoCertificado.Text = "";
                this._config.SetSenhaCertificado("");
                this.tbSenhaCertif.Password = "";
            }

            this.Cursor = Cursors.Arrow;
        }

        private void btnCaminhoCertificado_Click(object sender, RoutedEventArgs e)
        {
            this._config.CaminhoCertificado = this.procurarArquivo(
                this.tbCaminhoCertificado,
                defaultExt: ".pfx", filter: "Certificado|*.pfx");

            // The reverse of btnNomeCertificado_Click: picking a .pfx file clears the
            // stored-certificate name.
            if (!string.IsNullOrEmpty(this._config.CaminhoCertificado))
            {
                this._config.NomeCertificado = this.tbNomeCertificado.Text = "";
            }
        }

        private void btnLogotipo_Click(object sender, RoutedEventArgs e)
        {
            this._config.Logotipo = this.procurarArquivo(
                this.tbLogotipo,
                defaultExt: ".png", filter: "PNG|*.png|JPEG|*.jpg|Bitmap|*.bmp");
        }

        private void btnDirSaida_Click(object sender, RoutedEventArgs e)
        {
            Utils.ProcurarDiretorio(this.tbDiretorioSaida);
            // Copied after the picker because the directory text box is filled outside the binding
            // path.
            this._config.Diretorio = this.tbDiretorioSaida.Text;
        }

        /// <summary>
        /// Steps in order: read unbound fields, validate, confirm the environment, normalise the
        /// CNPJ, persist, then reload. bindConfigList swaps in a blank entity, so the saved one
        /// leaves the form.
        /// </summary>
        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            this.getFormConfig();

            if (this.isValid(this._config))
            {
                this.verificarAmbiente();
                this._config.Cnpj = Utils.FormataCnpj(this._config.Cnpj);
                this._repo.Set(this._config);
                this.btnRefresh.IsEnabled = this.btnSalvar.IsEnabled = false;
                this.bindConfigList();
                Utils.RefreshCombosCnpj();
            }
        }

        /// <summary>
        /// Restores the password boxes and checkboxes from _config; those values reach the entity
        /// only on save.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.setFormConfig();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Deseja apagar todas as configurações?", "Atenção",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                try
                {
                    // A failed clear is only logged; the list and combos still reload and show
                    // what remains.
                    SqLiteBaseRepository.Clear();
                }
                catch (Exception ex)
                {
                    Utils.Log(ex);
                }

                Utils.RefreshCombosCnpj();
                // Reloading the list also replaces _config with a fresh blank entity, so the
                // deleted values are neither listed nor saved again.
                this.bindConfigList();
            }
        }

        #endregion Eventos da Configuração

        #region Eventos do Email

        /// <summary>
        /// Restores the built-in default e-mail settings. The empty port later becomes 0 in
        /// getFormEmail.
        /// </summary>
        private void resetFormEmail()
        {
            this.tbEmailServidor.Text = "smtp-mail.outlook.com";
            this.tbEmailPorta.Text = "";
            this.tbEmailUsuario.Text = "remetente@empresa.example";
            this.tbEmailSenha.Password = "<SENHA_DO_EMAIL>";
            this.tbEmailRemetente.Text = "remetente@empresa.example";
            this.tbEmailAssunto.Text = "Envio de Anexos NF-e";
            this.tbEmailMensagem.Text = "O arquivo está anexo.";
        }

        /// <summary>
        /// Loads the shared e-mail settings from the WCF service. A port of 0 means unset and shows
        /// as an empty box. When the service is unreachable, only a log entry is written and the
        /// boxes keep their current text.
        /// </summary>
        private void setFormEmail()
        {
            try
            {
                SvcTecno.TecnospeedClient tecno = new SvcTecno.TecnospeedClient();
                SvcTecno.EmailDataContract emailConfig = tecno.GetEmailConfig();
                this.tbEmailServidor.Text = emailConfig.ServidorSmtp;
                this.tbEmailPorta.Text = emailConfig.Porta == 0 ? "" : emailConfig.Porta.ToString();
                this.tbEmailUsuario.Text = emailConfig.Usuario;
                this.tbEmailSenha.Password = emailConfig.Senha;
                this.tbEmailRemetente.Text = emailConfig.EmailRemetente;
                this.tbEmailAssunto.Text = emailConfig.Assunto;
                this.tbEmailMensagem.Text = emailConfig.Mensagem;
            }
            catch
            {
                Utils.Log("Servidor WCF inacessível! Não foi possível carregar os dados de configuração");
            }
        }

        /// <summary>
        /// The reverse of setFormEmail: an empty port becomes 0. A non-numeric port makes int.Parse
        /// throw, which callers catch and report as a port or service problem.
        /// </summary>
        private SvcTecno.EmailDataContract getFormEmail()
        {
            return new SvcTecno.EmailDataContract
            {
                ServidorSmtp = this.tbEmailServidor.Text,
                Porta = (string.IsNullOrEmpty(this.tbEmailPorta.Text)) ? 0 : int.Parse(this.tbEmailPorta.Text),
                Usuario = this.tbEmailUsuario.Text,
                Senha = this.tbEmailSenha.Password,
                EmailRemetente = this.tbEmailRemetente.Text,
                Assunto = this.tbEmailAssunto.Text,
                Mensagem = this.tbEmailMensagem.Text
            };
        }

        private void DadosAlteradosEmail(object sender, RoutedEventArgs e)
        {
            if (this.btnEmailCancelar != null && this.btnEmailSalvar != null)
            {
                this.btnEmailCancelar.IsEnabled = this.btnEmailSalvar.IsEnabled = true;
            }
        }

        /// <summary>
        /// The button stays disabled while the test runs, and each path re-enables it: the early
        /// return after declining, and the final call after try/catch. Unsaved edits are saved
        /// first because the test uses the server-side settings, sent to the address in the sender
        /// box.
        /// </summary>
        private void btnEmailTeste_Click(object sender, RoutedEventArgs e)
        {
            this.toggleButton(sender);

            try
            {
                SvcTecno.TecnospeedClient tecno = new SvcTecno.TecnospeedClient();

                if (this.btnEmailSalvar.IsEnabled)
                {
                    if (MessageBox.Show("Antes de testar a configuração de e-mail os dados serão salvos! Deseja continuar?", "Atenção", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        this.toggleButton(sender);
                        return;
                    }

                    tecno.SetEmailConfig(this.getFormEmail());
                    this.btnEmailCancelar.IsEnabled = this.btnEmailSalvar.IsEnabled = false;
                }

                string retorno = tecno.TestarEmailConfig(this.tbEmailRemetente.Text);

                // An empty reply from the service means the test passed.
                if (string.IsNullOrEmpty(retorno))
                {
                    retorno = "Conta de E-mail configurada com sucesso!";
                }

                MessageBox.Show(retorno);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                MessageBox.Show("Não foi possível testar a configuração de e-mail! Verifique a porta informada e o acesso ao servidor WCF.", "Exceção",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            this.toggleButton(sender);
        }

        private void btnEmailReset_Click(object sender, RoutedEventArgs e)
        {
            // The defaults are saved at once, so the buttons are off before the form is refilled.
            this.btnEmailCancelar.IsEnabled = this.btnEmailSalvar.IsEnabled = false;
            this.resetFormEmail();

            try
            {
                SvcTecno.TecnospeedClient tecno = new SvcTecno.TecnospeedClient();
                tecno.SetEmailConfig(this.getFormEmail());
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                MessageBox.Show("Não foi possível salvar a configuração de e-mail! Verifique o acesso ao servidor WCF.", "Exceção",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Discards edits by reloading from the service. If the service fails, setFormEmail keeps
        /// the edited text but the buttons still turn off.
        /// </summary>
        private void btnEmailCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.setFormEmail();
            this.btnEmailCancelar.IsEnabled = this.btnEmailSalvar.IsEnabled = false;
        }

        private void btnEmailSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SvcTecno.TecnospeedClient tecno = new SvcTecno.TecnospeedClient();
                tecno.SetEmailConfig(this.getFormEmail());
                // The buttons turn off only after a successful save, so a failed save can be
                // retried.
                this.btnEmailCancelar.IsEnabled = this.btnEmailSalvar.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                MessageBox.Show("Não foi possível salvar a configuração de e-mail! Verifique a porta informada e o acesso ao servidor WCF.", "Exceção",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion Eventos do Email


        #region CRUD Configuração

        /// <summary>
        /// Only a newly selected item replaces _config. A deselect, such as the one in
        /// bindConfigList, leaves the current entity in place.
        /// </summary>
        private void lstConfigs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                this._config = e.AddedItems[0] as Entities.Configuracao;
                this.setFormConfig();
            }
        }

        private void btnNovo_Click(object sender, RoutedEventArgs e)
        {
            this._config = new Entities.Configuracao();
            this.setFormConfig();
            this.tbCnpj.Focus();
        }

        private void btnExcluirConfig_Click(object sender, RoutedEventArgs e)
        {
            // The delete button sits in a list row, so its DataContext is that row's
            // configuration, not necessarily the one being edited.
            var config = (e.Source as Button).DataContext as Entities.Configuracao;

            if (MessageBox.Show($"Deseja apagar a configuração {config.Cnpj}?", "Atenção",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                try
                {
                    new SqLiteConfiguracaoRepository().Delete(config);
                }
                catch (Exception ex)
                {
                    Utils.Log(ex);
                }

                Utils.RefreshCombosCnpj();
                // Reloading also discards whatever entity was being edited, even if it was not the
                // one deleted.
                bindConfigList();
            }
        }

        /// <summary>
        /// Formats the CNPJ as soon as the box loses focus and writes it to _config.
        /// btnSalvar_Click formats it again before saving.
        /// </summary>
        private void tbCnpj_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(tbCnpj.Text))
            {
                this.tbCnpj.Text = Utils.FormataCnpj(this.tbCnpj.Text);
                this._config.Cnpj = this.tbCnpj.Text;
            }
        }
        #endregion CRUD Configuração
    }
}
