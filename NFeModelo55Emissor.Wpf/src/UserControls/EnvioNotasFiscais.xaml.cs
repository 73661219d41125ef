/*
 * Loads the notes still marked as not sent for the CNPJ picked in the combo box and lets the user
 * tick which ones to process. It can then validate their XML with the SEFAZ service and send them
 * one by one. The download button fills the shared items collection, sorted by date, series and
 * number. The validate, send, toggle-all and row-selection handlers all read or change the
 * MarcarEnvio tick on those same items, then rebind the list so it redraws. Sending a ticked note
 * stores the returned key, status and reason on it, and an accepted note also gets its DANFE sent
 * and its recipient e-mailed.
 */
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.Wpf.Classes;
using NFeModelo55Emissor.Wpf.SvcSefaz;
using NFeModelo55Emissor.Wpf.Windows;
using NFeModelo55Emissor.WebApiClient.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using NFeModelo55Emissor.Xml.Parse;

namespace NFeModelo55Emissor.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for EnvioNotasFiscais.xaml
    /// </summary>
    public partial class EnvioNotasFiscais : UserControl
    {

        private static string _urlMidiaNFe;

        static EnvioNotasFiscais()
        {
            // Read once per process, when the type is first used, from the application settings.
            _urlMidiaNFe = ConfigurationManager.AppSettings["UrlMidiaNFe"];
        }


        public void SetWindowHeight(double height)
        {
            // Keeps 120 units of the control's height for the rest of its layout, so a height of
            // 500 gives the list 380.
            lstNotasFiscais.Height = height - 120;
        }

        public EnvioNotasFiscais()
        {
            InitializeComponent();

            try
            {
                // A failure while filling the CNPJ combo box is only logged, so the control still
                // opens.
                Utils.PreencherCnpjs(cbCnpj);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
            }
        }

        /// <summary>
        /// Shared by every handler: the notes from the last download, each with the MarcarEnvio
        /// tick that validate and send read.
        /// </summary>
        private ObservableCollection<NotaFiscalInfo> items = new ObservableCollection<NotaFiscalInfo>();

        public void Clear()
        {
            items.Clear();
            bindItems();
        }

        private void bindItems()
        {
            // Setting ItemsSource to null first makes the list rebuild its rows, so property
            // changes made on existing items become visible.
            lstNotasFiscais.ItemsSource = null;
            lstNotasFiscais.ItemsSource = items;
        }

        /// <summary>
        /// Turns a comma-separated series list into numbers and silently drops parts that are not
        /// integers, so "1,x,3" gives [1, 3]. A null or empty setting gives an empty array.
        /// </summary>
        private int[] getFiltro(string filtroSeries)
        {
            List<int> filtros = new List<int>();

            if (!string.IsNullOrEmpty(filtroSeries))
            {
                foreach (string s in filtroSeries.Split(','))
                {
                    int f;
                    if (int.TryParse(s, out f))
                        filtros.Add(f);
                }
            }

            return filtros.ToArray();
        }

        /// <summary>
        /// Handlers call this once before and once after their work, so the button stays disabled
        /// and the cursor shows wait while the work runs.
        /// </summary>
        private void toggleButton(object sender)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                btn.IsEnabled = !btn.IsEnabled;
                this.Cursor = btn.IsEnabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        private void btnBaixar_Click(object sender, RoutedEventArgs e)
        {
            toggleButton(sender);

            // The old list is cleared before the query, so an empty result leaves nothing to
            // validate or send.
            items.Clear();
            try
            {
                var config = Utils.GetConfiguracao(cbCnpj.Text);
                int[] filtros = getFiltro(config.FiltroSeries);

                // Asks only for this CNPJ's notes whose status is NaoEnviada, limited to the
                // configured series.
                BuscaNFe buscaNFe = new BuscaNFe(cbCnpj.Text, null, new int[] { (int)eStatusNota.NaoEnviada }, filtros, null);

                var notasFiscais = buscaNFe.Executar();
                if (notasFiscais.Count == 0)
                    MessageBox.Show("Não há nenhuma nota fiscal a ser enviada para o SEFAZ.");
                else
                {
                    // This order is kept in the collection, so the send loop later processes notes
                    // by date, then series, then number.
                    foreach (var notaFiscal in notasFiscais.OrderBy(i => i.Data).ThenBy(i => i.Serie).ThenBy(i => i.Numero).ToList())
                        items.Add(notaFiscal);
                }

                bindItems();
            }
            catch (ArgumentException aex)
            {
                MessageBox.Show(aex.Message, "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            toggleButton(sender);
        }

        private void btnEnviar_Click(object sender, RoutedEventArgs e)
        {
            toggleButton(sender);

            try
            {
                var config = Utils.GetConfiguracaoDataContract(cbCnpj.Text);

                // Notes go out one at a time in list order, one request per ticked note.
                foreach (var notaFiscal in items.Where(i => i.MarcarEnvio))
                {
                    EnvioNFe enviarNFe = new EnvioNFe(cbCnpj.Text, notaFiscal.PedidoId, notaFiscal.NFe.Xml);
                    try
                    {
                        Utils.Debug($"Enviando nfe {Environment.NewLine}{notaFiscal.NFe.Xml}");
                        enviarNFe.Enviar();

                        // Unticking right after the call keeps a second click on send from
                        // resending this note.
                        notaFiscal.MarcarEnvio = false;
                        notaFiscal.Chave = enviarNFe.Chave;
                        notaFiscal.Status = enviarNFe.Status;
                        notaFiscal.Motivo = enviarNFe.Motivo;
                        notaFiscal.XmlRecebido = enviarNFe.XmlRecebido;
                        notaFiscal.XmlEnviado = true;

                        // A 999 status ends the loop, so any later ticked notes stay ticked and
                        // unsent until the next click.
                        if (notaFiscal.Status == "999") // rejeição
                            break;

                        // Only an accepted note gets its DANFE sent, and its recipient's e-mail
                        // address is taken from the note's own parsed XML.
                        if (enviarNFe.StatusNota == eStatusNota.Aceita)
                        {
                            IntegracaoNFe integracaoNFe = new IntegracaoNFe(enviarNFe.PedidoId, enviarNFe.Chave, enviarNFe.XmlRecebido);
                            integracaoNFe.EnviarDanfe();
                            notaFiscal.DanfeEnviado = true;
                        }

                        if (enviarNFe.StatusNota == eStatusNota.Aceita)
                        {
                            SefazClient client = Utils.GetSefazClient();
                            client.EnvioEmailNFe(config, enviarNFe.Chave, notaFiscal.NFe.InfNFe.Destinatario.Email);

                            notaFiscal.EmailEnviado = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one note is logged and the SEFAZ client held by Utils is
                        // reset. The exception then goes to the outer catch, so the remaining
                        // notes are not sent.
                        Utils.Log(ex);
                        Utils.ResetSefazClient();
                        throw ex;
                    }

                }

                bindItems();
            }
            catch (ArgumentException aex)
            {
                MessageBox.Show(aex.Message, "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro ao carregar as configurações de envio!\n\r{ex.Message}", "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
                Utils.Log(ex);
            }

            toggleButton(sender);
        }

        private void btnMarcar_Click(object sender, RoutedEventArgs e)
        {
            // Inverts each note's tick on its own, so a mix of ticked and unticked notes stays
            // mixed, just reversed.
            foreach (var ni in items)
                ni.MarcarEnvio = !ni.MarcarEnvio;

            bindItems();
        }

        private void btnValidar_Click(object sender, RoutedEventArgs e)
        {
            toggleButton(sender);

            try
            {
                var config = Utils.GetConfiguracaoDataContract(cbCnpj.Text);

                foreach (var notaFiscal in items.Where(i => i.MarcarEnvio))
                {
                    var retorno = Utils.GetSefazClient().ValidarLote(config, notaFiscal.NFe.Xml);

                    // An empty Dados means the XML passed validation. Otherwise Dados holds the
                    // error text, which is shown as the reason, and the note is unticked so send
                    // skips it.
                    notaFiscal.Motivo = string.IsNullOrEmpty(retorno.Dados) ? "Formato Válido para a NF-e! Clique no botão 'Enviar Selecionadas' para realizar a emissão." : retorno.Dados;
                    notaFiscal.MarcarEnvio = string.IsNullOrEmpty(retorno.Dados);
                }

                bindItems();
            }
            catch (ArgumentException aex)
            {
                MessageBox.Show(aex.Message, "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro ao carregar as configurações de envio!\n\r{ex.Message}", "Exceção", MessageBoxButton.OK, MessageBoxImage.Error);
                Utils.Log(ex);
            }

            toggleButton(sender);
        }

        private void lstNotasFiscais_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                foreach (NotaFiscalInfo ni in e.AddedItems.Cast<NotaFiscalInfo>())
                {
                    // Rows that already carry a status from a send are not toggled by clicking, so
                    // a sent note cannot be ticked again this way.
                    if (!string.IsNullOrEmpty(ni.Status))
                        continue;

                    ni.MarcarEnvio = !ni.MarcarEnvio;
                }

                bindItems();
            }
        }

    }
}
