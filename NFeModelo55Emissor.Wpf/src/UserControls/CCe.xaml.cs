/*
 * Shows one correction letter bound through DataContext as a CCeInfo and lets the user act on it
 * once it has a status. When the DataContext changes, the status code decides which action buttons
 * appear. The buttons open the received XML in an editor, send the letter by e-mail through the
 * Sefaz client, or open its PDF, generating it first when no file exists. Each long action
 * brackets its work with two toggleButton calls.
 */
using NFeModelo55Emissor.Wpf.Classes;
using NFeModelo55Emissor.Wpf.Dialogs;
using NFeModelo55Emissor.Wpf.Windows;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NFeModelo55Emissor.Wpf.UserControls
{
    public partial class CCe : UserControl
    {
        public CCe()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Flips the button's enabled state and sets the cursor to match, so the first call in a
        /// handler disables it with a wait cursor and the second restores it; calls must come in
        /// pairs.
        /// </summary>
        private void toggleButton(object sender)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                btn.IsEnabled = !btn.IsEnabled;
                this.Cursor = btn.IsEnabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        static string getPdfName(CCeInfo cce)
        {
            // The sequence uses format 0#, so sequence 3 gives CCe{chave}.03.pdf under the
            // configured directory's CartaCorrecao folder.
            string filename = System.IO.Path.Combine(Utils.GetConfiguracao(Utils.CnpjDaChave(cce.Chave)).Diretorio, "CartaCorrecao",
                string.Format("CCe{0}.{1:0#}.pdf", cce.Chave, cce.Sequencia));

            // With no file on disk, the Sefaz client builds the PDF and its Dados is returned; on
            // failure an empty string is returned, which the caller's File.Exists check rejects.
            if (!File.Exists(filename))
            {
                var cfg = Utils.GetConfiguracaoDataContract(Utils.CnpjDaChave(cce.Chave));
                var ret = Utils.GetSefazClient().GeraPdfCCe(cfg, cce.XmlRecebido);
                return ret.Sucesso ? ret.Dados : "";
            }
            return filename;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var cce = e.NewValue as CCeInfo;
            // Runs only for letters that already have a status; with an empty status nothing here
            // is changed.
            if ((cce != null) && (!String.IsNullOrEmpty(cce.Status)))
            {
                this.chkEnvio.IsEnabled = false;
                this.Foreground = Brushes.DarkGray;
                // Status 135 shows in black and enables the PDF button; any other status shows red
                // and hides it.
                this.tbMotivo.Foreground = this.tbStatus.Foreground = (cce.Status == "135") ? Brushes.Black : Brushes.Red;
                btDanfe.Visibility = (cce.Status == "135") ? Visibility.Visible : Visibility.Collapsed;
                // The e-mail button also needs EmailEnviado false, so an already-sent letter
                // cannot be sent again from here.
                btEmail.Visibility = ((cce.Status == "135") && (!cce.EmailEnviado)) ? Visibility.Visible : Visibility.Collapsed;
                btXml.Visibility = Visibility.Visible;
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops any typed text that contains a non-digit.
            e.Handled = Regex.IsMatch(e.Text, "[^0-9]+");
        }

        private void btXml_Click(object sender, RoutedEventArgs e)
        {
            var cce = this.DataContext as CCeInfo;
            // Does nothing until a received XML exists.
            if ((cce != null) && (!String.IsNullOrEmpty(cce.XmlRecebido)))
            {
                string texto = cce.XmlRecebido;
                var dlg = new XmlEditor();
                dlg.SetXml(texto);
                dlg.ShowDialog();
            }
        }

        private void btEmail_Click(object sender, RoutedEventArgs e)
        {
            toggleButton(sender);
            var cce = this.DataContext as CCeInfo;
            if (cce != null)
            {
                try
                {
                    var cfg = Utils.GetConfiguracaoDataContract(Utils.CnpjDaChave(cce.Chave));
                    var ret = Utils.GetSefazClient().EnvioEmailCCe(cfg, cce.Chave, cce.Email);
                    // Dados flags the send itself; once sent, the e-mail button is hidden.
                    if (ret.Sucesso && ret.Dados)
                    {
                        cce.EmailEnviado = true;
                        btEmail.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        MessageBox.Show("Falha ao enviar o e-mail! Por favor, verifique suas configurações de envio de e-mail.");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions show the same message as a failed send but are also logged.
                    Utils.Log(ex);
                    MessageBox.Show("Falha ao enviar o e-mail! Por favor, verifique suas configurações de envio de e-mail.");
                }
            }
            toggleButton(sender);
        }

        private void btDanfe_Click(object sender, RoutedEventArgs e)
        {
            toggleButton(sender);
            var cce = this.DataContext as CCeInfo;
            if (cce != null)
            {
                try
                {
                    var filename = getPdfName(cce);
                    // Opens the PDF with its default program only if the file exists.
                    if (System.IO.File.Exists(filename))
                        System.Diagnostics.Process.Start(filename);
                }
                catch (Exception ex)
                {
                    Utils.Log(ex);
                    MessageBox.Show("Ocorreu um erro ao gerar o PDF! Tente novamente.", "Exceção", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            toggleButton(sender);
        }
    }
}
