/*
 * Looks up one issued note and asks for its cancellation. A search starts in btnBuscar_Click,
 * which uses the static _zalvivo setting to choose either the local SQLite repository
 * (buscaZalvivoRepositorio) or the remote search (buscarNFeServico). Either path fills the
 * read-only fields, and it enables the cancel button and justification only when the note can
 * still be cancelled. btnCancelar_Click sends the request through SefazClient; on success,
 * informarCancelamento reads the returned event, e-mails the recipient, uploads the XML when an
 * order is known and updates the local record. _pedido carries the order id from a search to the
 * cancellation that follows.
 */
using NFeModelo55Emissor.ClientData.Entities;
using NFeModelo55Emissor.Shared.Entities;
using NFeModelo55Emissor.SQLiteRepository.Repositories;
using NFeModelo55Emissor.Wpf.Classes;
using NFeModelo55Emissor.Wpf.SvcSefaz;
using NFeModelo55Emissor.Xml.Parse;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using NFeModelo55Emissor.WebApiClient.Commands;

namespace NFeModelo55Emissor.Wpf.UserControls
{
    public partial class CancelamentoNFe : UserControl
    {
        private static string _url;
        /// <summary>
        /// Read once in the static constructor and checked on every search; true searches the local
        /// repository, false calls the search service.
        /// </summary>
        private static bool _zalvivo;
        /// <summary>
        /// Both searches test the key before the number/series pair, so a filled-in key wins even
        /// when number and series are also valid.
        /// </summary>
        private static readonly Regex _rxchave;
        private static readonly Regex _rxnum;
        private static readonly Regex _rxemail;
        /// <summary>
        /// A struct field, so its default already has PedidoId equal to Guid.Empty. Only the
        /// service search sets it, so after a repository search the cancellation skips the XML
        /// upload.
        /// </summary>
        private Pedido _pedido;

        static CancelamentoNFe()
        {
            _url = ConfigurationManager.AppSettings["UrlGerenciadorNotas"];
            // Only the number pattern is anchored, and at nine digits it always fits an int; the
            // others match when the text merely contains a matching run, e.g. any 44 consecutive digits.
            _rxchave = new Regex(@"\d{44}");
            _rxnum = new Regex(@"^\d{1,9}$");
            _rxemail = new Regex(@"([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})");
            // Missing or unparsable setting leaves _zalvivo false, which selects the service
            // search.
            bool.TryParse(ConfigurationManager.AppSettings["Zalvivo"], out _zalvivo);
        }

        public CancelamentoNFe()
        {
            InitializeComponent();
            // The CNPJ box is filled before any search because the number/series search and the
            // cancel call both read its text.
            Utils.PreencherCnpjs(cbCnpj);
        }

        private string procurarArquivo(TextBox txtBox, string defaultExt = null, string filter = null)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            if (cbCnpj.SelectedIndex >= 0)
            {
                NFeModelo55Emissor.ClientData.Entities.Configuracao cfg = Utils.GetConfiguracao(cbCnpj.Text);
                dialog.InitialDirectory = System.IO.Path.Combine(cfg.Diretorio, "GuardaNFe");
            }
            dialog.DefaultExt = defaultExt;
            dialog.Filter = filter;
            txtBox.Text = dialog.ShowDialog().Value ? dialog.FileName : "";
            return dialog.FileName;
        }

        /// <summary>
        /// Unlike btnBuscar_Click, also empties the search inputs and the message and deselects the
        /// CNPJ, so the next cancel can no longer take a CNPJ from the box.
        /// </summary>
        private void limparForm()
        {
            _pedido.Clear();
            tbChave.Text = tbNumero.Text = tbSerie.Text = tbDestinatario.Text = tbProtocolo.Text = tbxNumero.Text = tbxSerie.Text = tbxChave.Text = tbEmail.Text = tbMensagem.Text = "";
            btnCancelar.IsEnabled = tbJustificativa.IsEnabled = false;
            cbCnpj.SelectedIndex = -1;
            tbChave.Focus();
        }

        private void preencherForm(NotaFiscalInfo nota)
        {
            // The overload below clears _pedido first, so the order must be set afterwards or
            // Clear would wipe it.
            preencherForm(nota.Parse);

            _pedido = new Pedido
            {
                PedidoId = nota.PedidoId,
                Data = nota.Data
            };
        }

        private void preencherForm(ParseDocumentoFiscal parse)
        {
            _pedido.Clear();

            // Other document types leave every field empty and cancelling disabled.
            if (parse.TipoDocFiscal == eTipoDocumentoFiscal.NotaAutorizada || parse.TipoDocFiscal == eTipoDocumentoFiscal.NFCe)
            {
                // Only the first parsed note is shown.
                InfNFe nfe = parse.NFes[0].InfNFe;

                tbChave.Text = nfe.Chave;
                tbNumero.Text = nfe.Numero;
                tbSerie.Text = nfe.Serie;
                tbDestinatario.Text = nfe.Destinatario.Nome;
                tbEmail.Text = nfe.Destinatario.Email;
                // For NotaAutorizada the data is shown but cancelling stays disabled and no
                // protocol is filled in.
                btnCancelar.IsEnabled = tbJustificativa.IsEnabled = parse.TipoDocFiscal == eTipoDocumentoFiscal.NFCe;

                if (parse.TipoDocFiscal == eTipoDocumentoFiscal.NFCe)
                {
                    tbProtocolo.Text = nfe.Protocolo;
                }
            }
        }

        /// <summary>
        /// Handlers call this in pairs around their work, so the button and cursor return to their
        /// first state; any sender that isn't a Button is ignored.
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

        private void buscarNFeServico()
        {
            BuscaNFe busca = null;

            if (_rxchave.IsMatch(tbxChave.Text))
            {
                tbxNumero.Text = tbxSerie.Text = "";
                // The CNPJ taken from the key is selected in the box, so the cancel call later
                // reads it from cbCnpj.Text.
                cbCnpj.SelectedValue = Utils.FormataCnpj(Utils.CnpjDaChave(tbxChave.Text));
                busca = new BuscaNFe(Utils.CnpjDaChave(tbxChave.Text), new[] { tbxChave.Text }, null, null, null);
            }
            else if (_rxnum.IsMatch(tbxNumero.Text) && _rxnum.IsMatch(tbxSerie.Text))
            {
                tbxChave.Text = "";
                // Both inputs have at most nine digits, so int.Parse cannot overflow; the CNPJ
                // comes from whatever the box shows.
                busca = new BuscaNFe(cbCnpj.Text, null, null, new[] { int.Parse(tbxSerie.Text) }, new[] { int.Parse(tbxNumero.Text) });
            }

            if (busca == null)
            {
                limparForm();
                MessageBox.Show(@"Preencha os dados corretamente para realizar a busca!", @"Atenção", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                List<NotaFiscalInfo> notas = busca.Executar();

                // Zero results and several results both give the not-found message, so the form
                // fills only when the match is unique.
                if (notas.Count == 1)
                {
                    preencherForm(notas.First());
                }
                else
                {
                    MessageBox.Show(@"NF-e não encontrada! Altere os parâmetros da busca e tente novamente.", @"Busca por NF-e", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void buscaZalvivoRepositorio()
        {
            SqLiteIZalvivoNFeRepository repo = new SqLiteIZalvivoNFeRepository();
            NFeModelo55Emissor.ClientData.Entities.ZalvivoNFe nota = null;

            if (_rxchave.IsMatch(tbxChave.Text))
            {
                tbxNumero.Text = tbxSerie.Text = "";
                // With no CNPJ selected, the cancel call falls back to the CNPJ held in the key.
                cbCnpj.SelectedIndex = -1;
                nota = repo.Get(tbxChave.Text);
            }
            else if (_rxnum.IsMatch(tbxNumero.Text) && _rxnum.IsMatch(tbxSerie.Text))
            {
                tbxChave.Text = "";
                // The box text is reduced to digits for the lookup; number goes before series
                // here, unlike the service search.
                nota = repo.Get(Utils.SomenteNumeros(cbCnpj.Text), int.Parse(tbxNumero.Text), int.Parse(tbxSerie.Text));
            }

            if (nota == null)
            {
                // A well-formed query that finds no record also lands here, so the form is cleared
                // and the same input warning is shown.
                limparForm();
                MessageBox.Show(@"Preencha os dados corretamente para realizar a busca!", @"Atenção", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                tbChave.Text = nota.Chave;
                tbNumero.Text = nota.Numero.ToString();
                tbSerie.Text = nota.Serie.ToString();

                Match match = _rxemail.Match(nota.Destinatario);

                if (match.Success)
                {
                    tbDestinatario.Text = nota.Destinatario.Replace(match.Value, "");
                    tbEmail.Text = match.Value;
                }
                else
                {
                    tbDestinatario.Text = nota.Destinatario;
                    tbEmail.Text = "";
                }
                
                // Cancelling needs an authorization protocol and no recorded cancellation date.
                btnCancelar.IsEnabled = tbJustificativa.IsEnabled = !string.IsNullOrEmpty(nota.Protocolo) && !nota.Cancelamento.HasValue;

                if (!string.IsNullOrEmpty(nota.Protocolo))
                {
                    tbProtocolo.Text = nota.Protocolo;
                }

                if (nota.Cancelamento.HasValue)
                {
                    // An already cancelled note is shown in red with its date and cancellation
                    // protocol, and the button stays disabled.
                    msgErro($@"Nota cancelada em {nota.Cancelamento:dd/MM/yyyy HH:mm} com o número de protocolo {nota.ProtocoloCancelamento}");
                }
            }
        }

        private void informarCancelamento(ConfiguracaoDataContract config, RetornoDataContractOfstring evento)
        {
            SefazClient clientSefaz = new SefazClient();
            // The returned data is parsed again; if it is not an event, nothing is shown and no
            // record changes.
            ParseDocumentoFiscal parseEvento = new ParseDocumentoFiscal(evento.Dados);

            if (parseEvento.TipoDocFiscal == eTipoDocumentoFiscal.Evento)
            {
                InfEvento retEvento = parseEvento.Evento.Retorno;

                if (Utils.EventoHomologado(retEvento))
                {
                    try
                    {
                        // A failed e-mail is logged and reported, so the upload and the local
                        // record update below still run for the accepted cancellation.
                        clientSefaz.EnvioEmailCancelamento(config, tbChave.Text, tbEmail.Text);
                    }
                    catch (Exception ex)
                    {
                        Utils.Log(ex);
                        MessageBox.Show("Falha ao enviar o e-mail! Por favor, verifique suas configurações de envio de e-mail.");
                    }

                    // An order id exists only after a service search, so the XML is uploaded only
                    // on that path.
                    if (_pedido.PedidoId != Guid.Empty)
                    {
                        IntegracaoNFe integracao = new IntegracaoNFe(_pedido.PedidoId, tbChave.Text, evento.Dados);
                        integracao.EnviarXmlNFe(Utils.NomeArquivo(eStatusNota.Cancelada, tbChave.Text), eAcao.Cancelamento);
                    }

                    SqLiteIZalvivoNFeRepository repo = new SqLiteIZalvivoNFeRepository();
                    // The note is read again by key so the local record can keep the event's time,
                    // status, reason and protocol; a later repository search then shows it as
                    // cancelled.
                    NFeModelo55Emissor.ClientData.Entities.ZalvivoNFe nota = repo.Get(tbChave.Text);

                    if (nota != null)
                    {
                        nota.Cancelamento = retEvento.RegistroEvento;
                        nota.StatusCancelamento = retEvento.Status;
                        nota.MotivoCancelamento = retEvento.Motivo;
                        nota.ProtocoloCancelamento = retEvento.Protocolo;

                        repo.Set(nota);
                    }
                    msgSucesso($@"{parseEvento.Evento.Retorno.Status} - {parseEvento.Evento.Retorno.Motivo}");
                }
                else
                {
                    msgErro($@"{parseEvento.Evento.Retorno.Status} - {parseEvento.Evento.Retorno.Motivo}");
                }
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Blocks any typed text that contains a non-digit character.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // No is the default answer, so pressing Enter does not send the request.
            MessageBoxResult confirma = MessageBox.Show("Verifique os dados digitados antes de prosseguir! Confirma a solicitação de cancelamento?",
                @"Atenção", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (confirma == MessageBoxResult.Yes)
            {
                // The button is disabled before the justification check, and the toggle below
                // turns it back on on every path.
                toggleButton(sender);

                // Leading and trailing spaces don't count toward the 15 characters.
                if (tbJustificativa.Text.Trim().Length < 15)
                {
                    msgErro("O campo justificativa deve conter ao menos 15 caracteres");
                }
                else
                {
                    try
                    {
                        // An empty CNPJ box, as after a repository search by key, makes the CNPJ
                        // come from the key.
                        ConfiguracaoDataContract config = string.IsNullOrEmpty(cbCnpj.Text) ? Utils.GetConfiguracaoDataContract(Utils.CnpjDaChave(tbChave.Text)) : Utils.GetConfiguracaoDataContract(cbCnpj.Text);
                        SefazClient clientSefaz = new SefazClient();

                        try
                        {
                            RetornoDataContractOfstring ret = clientSefaz.CancelaNFe(config, tbChave.Text, tbProtocolo.Text, tbJustificativa.Text, 1);

                            // A failed result gets a generic message; only a successful one is
                            // passed on to be parsed and recorded.
                            if (ret.Sucesso)
                            {
                                informarCancelamento(config, ret);
                            }
                            else
                            {
                                msgErro("Ocorreu uma exceção ao cancelar a nota! Tente novamente ou entre em contato com nosso suporte.");
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        msgErro(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Utils.Log(ex);
                        msgErro("Ocorreu uma exceção ao cancelar a nota! Não foi possível acessar o serviço de envio do cancelamento.");
                    }
                }

                // Every exception is caught above, so this always runs and turns the button back
                // on.
                toggleButton(sender);
            }
        }

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            limparForm();
        }

        private void btnBuscar_Click(object sender, RoutedEventArgs e)
        {
            toggleButton(sender);

            // Only the result fields are cleared, so the search inputs and the CNPJ choice stay in
            // place for the query.
            tbChave.Text = tbNumero.Text = tbSerie.Text = tbDestinatario.Text = tbProtocolo.Text = tbEmail.Text = tbMensagem.Text = "";
            btnCancelar.IsEnabled = tbJustificativa.IsEnabled = false;
            _pedido.Clear();

            if (_zalvivo)
            {
                buscaZalvivoRepositorio();
            }
            else
            {
                buscarNFeServico();
            }

            toggleButton(sender);
        }

        /// <summary>
        /// Because _pedido is a mutable struct held in a field, calling Clear on it changes the
        /// field itself.
        /// </summary>
        private struct Pedido
        {
            public Guid PedidoId { get; set; }

            public DateTime Data { get; set; }

            public void Clear()
            {
                // Guid.Empty means no order, and informarCancelamento checks for it before the
                // upload.
                PedidoId = Guid.Empty;
                Data = DateTime.MinValue;
            }
        }
    }
}
