/*
 * Lists the correction letters waiting to be sent for the CNPJ picked in cbCnpj, lets the user
 * mark them, and sends the marked ones through the Sefaz client. btnBaixar_Click fetches the
 * letters from the web API at _url and looks up each letter's order by its key. The resulting
 * CCeInfo rows are kept in items, which bindItems reattaches to lstCCe after every change.
 * btnEnviar_Click sends the marked rows in parallel and writes the parsed return onto each row.
 * For events judged homologated, it also uploads the XML, creates the PDF if it is missing, and
 * emails the recipient.
 */
namespace NFeModelo55Emissor.Wpf.UserControls
{
    using NFeModelo55Emissor.ClientData.Entities;
    using NFeModelo55Emissor.Zalvivo;
    using NFeModelo55Emissor.ZalroRen;
    using NFeModelo55Emissor.SQLiteRepository.Repositories;
    using NFeModelo55Emissor.Wpf.Classes;
    using NFeModelo55Emissor.Wpf.SvcSefaz;
    using NFeModelo55Emissor.Xml.Parse;
    using Forms = System.Windows.Forms;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Collections.ObjectModel;
    using NFeModelo55Emissor.WebApiClient.Handlers;
    using NFeModelo55Emissor.WebApiClient.Commands;
    using NFeModelo55Emissor.Compression;
    using NFeModelo55Emissor.Shared.Commands;
    using NFeModelo55Emissor.WebApiClient.ValueObjects;
    using System.Configuration;
    using System.IO;
    using Shared;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Interaction logic for EnvioCCe.xaml
    /// </summary>
    public partial class EnvioCCe : UserControl
    {
        /// <summary>
        /// Read once for the class; both listing commands in btnBaixar_Click use this base URL.
        /// </summary>
        private static string _url = ConfigurationManager.AppSettings["UrlGerenciadorNotas"];
        /// <summary>
        /// Static, so every instance of this control shares the same handler.
        /// </summary>
        private static WebApiHandler handler = new WebApiHandler();

        public void SetWindowHeight(double height)
        {
            // Keeps 120 units for the rest of the layout; for example, a height of 600 gives the
            // list 480.
            this.lstCCe.Height = height - 120;
        }

        /// <summary>
        /// Rows shown in lstCCe; cleared at each download and refilled in place.
        /// </summary>
        ObservableCollection<CCeInfo> items = new ObservableCollection<CCeInfo>();

        public EnvioCCe()
        {
            this.InitializeComponent();
            Utils.PreencherCnpjs(this.cbCnpj);
        }

        public void Clear()
        {
            this.items.Clear();
            this.bindItems();
        }

        private void bindItems()
        {
            // Clearing ItemsSource before assigning the same collection again makes the list
            // rebuild its rows, so edits to existing items, such as MarcarEnvio or Status, become
            // visible.
            lstCCe.ItemsSource = null;
            this.lstCCe.ItemsSource = this.items;
        }

        /// <summary>
        /// Meant to be called in pairs around a piece of work: the first call disables the button
        /// and shows the wait cursor, and the second restores both. A sender that is not a Button
        /// is ignored.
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

        private void btnBaixar_Click(object sender, RoutedEventArgs e)
        {
            this.toggleButton(sender);
            this.items.Clear();
            try
            {
                var cfg = Utils.GetConfiguracao(this.cbCnpj.Text);
                var cces = handler.Handle(new ListagemCCe(_url, cfg.Cnpj)).Result;
                if (cces == null || cces.Length == 0)
                    MessageBox.Show("Não há nenhuma carta de correção a ser enviada para o SEFAZ.");
                else
                    foreach (var cce in cces)
                    {
                        // Looks up the order for this letter's key, filtered by the CNPJ reduced
                        // to digits; the other three filters are left null.
                        var pedidos = handler.Handle(new ListagemNotas(_url, new string[] { cfg.Cnpj.SomenteNumeros() }, new string[] { cce.Chave }, null, null, null));
                        // An order is attached only when exactly one is found; otherwise a new
                        // Pedido is attached, and btnEnviar_Click skips the XML upload when
                        // PedidoId is Guid.Empty.
                        if (pedidos != null && pedidos.Result.Length == 1)
                            this.items.Add(new CCeInfo(pedidos.Result[0], cce.Chave, cce.Justificativa, cce.CondUso, cce.Sequencia));
                        else
                            this.items.Add(new CCeInfo(new Pedido(), cce.Chave, cce.Justificativa, cce.CondUso, cce.Sequencia));
                    }
                bindItems();
            }
            catch (ArgumentException ex)
            {
                // The message of an ArgumentException is shown as is; any other exception is
                // logged and replaced by a generic message.
                MessageBox.Show(ex.Message, "Exceção", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                MessageBox.Show("Ocorreu uma exceção ao listar as cartas de correção! Tente novamente ou entre em contato com nosso suporte.", "Exceção", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Reached after success or either catch, so the button is always re-enabled.
            this.toggleButton(sender);
        }

        private void btnMarcar_Click(object sender, RoutedEventArgs e)
        {
            // Each item's mark is inverted on its own, so a mixed selection stays mixed instead of
            // becoming all marked.
            foreach (var i in this.items)
                i.MarcarEnvio = !i.MarcarEnvio;
            bindItems();
        }

        private void btnEnviar_Click(object sender, RoutedEventArgs e)
        {
            this.toggleButton(sender);
            try
            {
                var configdc = Utils.GetConfiguracaoDataContract(this.cbCnpj.Text);

                // Items are processed concurrently. Each one clears its mark before sending, so a
                // later click does not resend it even if this attempt fails.
                Parallel.ForEach(this.items.Where(i => i.MarcarEnvio), item =>
                {
                    item.MarcarEnvio = false;
                    try
                    {
                        var ret = Utils.GetSefazClient().CartaCorrecao(configdc, item.Chave, item.Justificativa, item.Sequencia);
                        if (ret.Sucesso)
                        {
                            var parse = new ParseDocumentoFiscal(ret.Dados);
                            // Any other document type leaves the item unchanged apart from its
                            // cleared mark.
                            if (parse.TipoDocFiscal == eTipoDocumentoFiscal.Evento)
                            {
                                item.XmlRecebido = ret.Dados;
                                item.Status = parse.Evento.Retorno.Status;
                                item.Motivo = parse.Evento.Retorno.Motivo;
                                item.Email = parse.Evento.Retorno.EmailDestinatario;
                                // se o evento foi homologado pela Receita, então aplique as alterações no XML da NFe 
                                if (Utils.EventoHomologado(parse.Evento.Retorno))
                                {
                                    if (item.Pedido.PedidoId != Guid.Empty)
                                    {
                                        var integracao = new IntegracaoNFe(item.Pedido.PedidoId, item.Chave, item.XmlRecebido);
                                        // The two-digit format pads the sequence; for example,
                                        // sequence 3 gives CCe<key>.03.xml.
                                        integracao.EnviarXmlNFe(String.Format("CCe{0}.{1:0#}.xml", item.Chave, item.Sequencia), eAcao.CartaCorrecao);
                                    }

                                    // The PDF is generated only when a file with this name is not
                                    // already in the CartaCorrecao folder under DiretorioSaida.
                                    if (!File.Exists(Path.Combine(configdc.DiretorioSaida, "CartaCorrecao", String.Format("CCe{0}.{1:0#}.pdf", item.Chave, item.Sequencia))))
                                        Utils.GetSefazClient().GeraPdfCCe(configdc, item.XmlRecebido);

                                    // envie o e-mail ao cliente com a CC-e
                                    Utils.GetSefazClient().EnvioEmailCCe(configdc, item.Chave, item.Email);
                                    // Set only once the email call returns without throwing.
                                    item.EmailEnviado = true;
                                }
                            }
                        }
                        else
                        {
                            // A failed call shows status 999 with the first notification's
                            // message. An empty Notificacoes throws here and ends in the per-item
                            // catch.
                            item.Status = "999";
                            item.Motivo = ret.Notificacoes[ret.Notificacoes.Keys.First()];
                        }
                    }
                    catch (Exception err)
                    {
                        // Errors are only logged per item, so one failing letter does not stop the
                        // others.
                        Utils.Log(err);
                    }

                });
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(ex.Message, "Exceção", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Parallel.ForEach has returned by now, so rebinding shows every item's updated
            // fields.
            bindItems();
            this.toggleButton(sender);
        }

        private void lstCCe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only rows with no Status yet toggle their mark, so letters that already have a
                // return cannot be marked again by clicking.
                foreach (var cce in e.AddedItems.Cast<CCeInfo>().Where(i => String.IsNullOrEmpty(i.Status)))
                    cce.MarcarEnvio = !cce.MarcarEnvio;
                bindItems();
            }
        }
    }
}
