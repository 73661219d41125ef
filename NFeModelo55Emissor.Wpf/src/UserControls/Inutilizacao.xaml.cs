/*
 * Sends an Inutilizacao request to the SEFAZ service for a range of note numbers of the selected
 * CNPJ and series, and lists earlier Inutilizacao replies saved as XML files. Choosing a CNPJ
 * enables the request button and loads that CNPJ's history. A successful request shows the
 * returned status and reason, reloads the history and clears the form. All messages go to one text
 * block, red for errors and black for success.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.Wpf.Classes;
using NFeModelo55Emissor.Wpf.SvcSefaz;

namespace NFeModelo55Emissor.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for Inutilizacao.xaml
    /// </summary>
    public partial class Inutilizacao : UserControl
    {
        public Inutilizacao()
        {
            InitializeComponent();

            try
            {
                Utils.PreencherCnpjs(cbCnpj);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
            }
        }


        public void SetWindowHeight(double height)
        {
            // Keeps 125 units of the control's height for the form above the list.
            lstInutilizacoes.Height = height - 125;
        }

        ObservableCollection<NFeModelo55Emissor.Xml.Parse.Inutilizacao> _inutilizados = new ObservableCollection<NFeModelo55Emissor.Xml.Parse.Inutilizacao>();
        /// <summary>
        /// Splits the first 14 consecutive digits into groups of 2-3-3-4-2, so the replacement
        /// turns 12345678000195 into 12.345.678/0001-95.
        /// </summary>
        static Regex _rxcnpj = new Regex(@"(\d{2})(\d{3})(\d{3})(\d{4})(\d{2})");

        private void toggleButton(object sender)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                btn.IsEnabled = !btn.IsEnabled;
                this.Cursor = btn.IsEnabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        private void msgErro(string msg)
        {
            tbMensagem.Visibility = Visibility.Visible;
            tbMensagem.Text = msg;
            tbMensagem.Foreground = Brushes.Red;
        }

        private void msgSucesso(string msg)
        {
            tbMensagem.Visibility = Visibility.Visible;
            tbMensagem.Text = msg;
            tbMensagem.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Rebuilds the list from every .xml file in the Inutilizacao subfolder of the CNPJ's
        /// configured directory. Files of another document type, or without parsed Inutilizacao
        /// data, are skipped.
        /// </summary>
        private void getHistorico(string cnpj)
        {
            var configuracao = Utils.GetConfiguracao(cnpj);
            // The list is cleared before the directory checks, so a CNPJ with no directory or
            // folder shows an empty list rather than the previous CNPJ's history.
            lstInutilizacoes.Items.Clear();
            if (!string.IsNullOrEmpty(configuracao.Diretorio))
            {
                string diretorioProtocolos = Path.Combine(configuracao.Diretorio, "Inutilizacao");
                if (Directory.Exists(diretorioProtocolos))
                {
                    foreach (string arquivo in Directory.GetFiles(diretorioProtocolos, "*.xml"))
                    {
                        var documentoFiscal = new NFeModelo55Emissor.Xml.Parse.ParseDocumentoFiscal(File.ReadAllText(arquivo));
                        if (documentoFiscal.TipoDocFiscal == Xml.Parse.eTipoDocumentoFiscal.Inutilizacao)
                        {
                            if (documentoFiscal.Inutilizacao != null)
                            {
                                // The CNPJ is formatted only on the parsed copy used for display;
                                // the file on disk is not changed.
                                documentoFiscal.Inutilizacao.Cnpj = _rxcnpj.Replace(documentoFiscal.Inutilizacao.Cnpj, @"$1.$2.$3/$4-$5");
                                lstInutilizacoes.Items.Add(documentoFiscal.Inutilizacao);
                            }
                        }
                    }
                }
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops any typed text that contains a non-digit character.
            e.Handled = System.Text.RegularExpressions.Regex.IsMatch(e.Text, "[^0-9]+");
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            toggleButton(sender);

            try
            {
                // The justification must have at least 15 characters after trimming, and this is
                // checked before any service call.
                if (tbJustificativa.Text.Trim().Length < 15)
                    throw new ArgumentException("Erro ao inutilizar números! A justificativa deve conter ao menos 15 caracteres.");

                int inicio, fim;
                // Here both numbers only need to parse as integers; the series is passed on as
                // plain text.
                if (!int.TryParse(tbInicio.Text, out inicio) || !int.TryParse(tbFim.Text, out fim))
                    throw new ArgumentException("Erro ao inutilizar números! Informe os números inicial e final.");

                SefazClient sefazClient = new SefazClient();
                var data = sefazClient.Inutilizacao(Utils.GetConfiguracaoDataContract(cbCnpj.Text), tbSerie.Text, inicio, fim, tbJustificativa.Text);
                if (data.Sucesso)
                {
                    var documentoFiscal = new NFeModelo55Emissor.Xml.Parse.ParseDocumentoFiscal(data.Dados);
                    // The status line appears only when the reply parses as Inutilizacao, but the
                    // history reload and form clearing happen on every successful reply.
                    if (documentoFiscal.TipoDocFiscal == Xml.Parse.eTipoDocumentoFiscal.Inutilizacao)
                        msgSucesso(string.Format("{0} - {1}", documentoFiscal.Inutilizacao.Status, documentoFiscal.Inutilizacao.Motivo));

                    getHistorico(cbCnpj.Text);
                    tbSerie.Text = tbInicio.Text = tbFim.Text = tbJustificativa.Text = "";
                }
                else
                {
                    msgErro("Ocorreu uma exceção ao cancelar a nota! Tente novamente ou entre em contato com nosso suporte.");
                }
            }
            catch (ArgumentException aex)
            {
                // These are the validation messages thrown above, shown unchanged in red.
                msgErro(aex.Message);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                msgErro("Ocorreu uma exceção ao inutilizar os números! Não foi possível acessar o serviço de inutilização.");
            }

            toggleButton(sender);
        }

        private void cbCnpj_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The button works only while a CNPJ is selected, and the first added item's text is
            // the CNPJ used to load the history.
            bool enabled = e.AddedItems.Count > 0;
            btnCancelar.IsEnabled = enabled;

            if (enabled)
                getHistorico(e.AddedItems[0].ToString());
        }
    }
}
