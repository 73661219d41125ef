/*
 * Imports notes from a chosen directory into an ImportacaoNFe, lists them in lstNotas with their
 * items in lstItens, and sends one note at a time. tbImportar_Click saves the directory in the
 * key-value store, then builds the importer with the fixed issuer data that matches the selected
 * CNPJ and runs it. The result is kept in _importacao, which the selection, send and binding code
 * all read, so an import must run first. bindNotas rebuilds the Nota rows from _importacao,
 * filling the key and status from the SQLite repository for notes that have no key yet.
 * btEnviar_Click generates and sends the XML and copies the result onto the imported note. For
 * accepted notes it also stores a record and emails the recipient.
 */
namespace NFeModelo55Emissor.Wpf.UserControls
{
    using NFeModelo55Emissor.ClientData.Entities;
    using NFeModelo55Emissor.Zalvivo;
    using NFeModelo55Emissor.ZalroRen;
    using NFeModelo55Emissor.SQLiteRepository;
    using NFeModelo55Emissor.SQLiteRepository.Repositories;
    using NFeModelo55Emissor.Wpf.Classes;
    using NFeModelo55Emissor.Wpf.SvcSefaz;
    using NFeModelo55Emissor.Xml.Parse;
    using Forms = System.Windows.Forms;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Interaction logic for ZalvivoNFe.xaml
    /// </summary>
    public partial class ZalvivoNFe : UserControl
    {
        /// <summary>
        /// Null until tbImportar_Click assigns it; bindNotas, lstNotas_SelectionChanged and
        /// btEnviar_Click all dereference it.
        /// </summary>
        private NFeModelo55Emissor.Zalvivo.ImportacaoNFe _importacao;
        /// <summary>
        /// View rows for lstNotas and lstItens; each is cleared and refilled in place on every
        /// rebind.
        /// </summary>
        ObservableCollection<Nota> _notas = new ObservableCollection<Nota>();
        ObservableCollection<Item> _itens = new ObservableCollection<Item>();

        public ZalvivoNFe()
        {
            this.InitializeComponent();
            try
            {
                Utils.PreencherCnpjs(this.cbCnpj);
                // Restores the directory saved by the last import, under the same key that
                // tbImportar_Click writes.
                this.tbDiretorio.Text = SqlLiteChaveValorRepository.Instance().Get("ZalvivoNFe.tbDiretorio.Text");
            }
            catch (Exception e)
            {
                // A failure while loading CNPJs or the saved directory is only logged, so the
                // control still opens.
                Utils.Log(e);
            }
        }

        private void toggleButton(object sender)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                btn.IsEnabled = !btn.IsEnabled;
                this.Cursor = btn.IsEnabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        private String procurarDiretorio(TextBox txtBox)
        {
            var dlg = new Forms.FolderBrowserDialog();
            if (!String.IsNullOrEmpty(txtBox.Text) && System.IO.Directory.Exists(txtBox.Text))
                dlg.SelectedPath = txtBox.Text;

            // Cancelling the dialog clears the text box. The returned SelectedPath does not depend
            // on the dialog result, and tbSelecionar_Click ignores it.
            txtBox.Text = dlg.ShowDialog() == Forms.DialogResult.OK ? dlg.SelectedPath : "";

            return dlg.SelectedPath;
        }

        private void bindNotas()
        {
            this.lstNotas.ItemsSource = null;
            this._notas.Clear();
            var repo = new SqLiteIZalvivoNFeRepository();
            // Notes without a key are first looked up in the repository, so a note sent in an
            // earlier session shows its key and status again.
            _importacao.Notas.ToList().ForEach(nota =>
            {
                if (String.IsNullOrEmpty(nota.Chave))
                    bindRepo(nota, repo);
                // New Nota objects are created on every call, so each row gets a new Id after a
                // rebind.
                this._notas.Add(new Nota
                {
                    Cliente = nota.Destinatario.RazaoSocial,
                    CliCnpj = nota.Destinatario.CNPJ,
                    Numero = nota.Identificacao.Numero,
                    Serie = nota.Identificacao.Serie,
                    Data = nota.Identificacao.Emissao,
                    Status = nota.Status,
                    Motivo = nota.Motivo,
                    Chave = nota.Chave
                });
            });
            this.lstNotas.ItemsSource = this._notas;
        }

        private static void bindRepo(InfoNFe nota, SqLiteIZalvivoNFeRepository repo)
        {
            // The lookup uses the issuer CNPJ reduced to digits, plus number and series. When
            // nothing is found, the note is left unchanged.
            var result = repo.Get(Utils.SomenteNumeros(nota.Emitente.CNPJ), nota.Identificacao.Numero, nota.Identificacao.Serie);
            if (result != null)
            {
                nota.Chave = result.Chave;
                // A stored record without a cancellation status is shown as 100 with a fixed
                // motive; otherwise the stored cancellation status and motive are shown.
                if (String.IsNullOrEmpty(result.StatusCancelamento))
                {
                    nota.Status = "100";
                    nota.Motivo = "Autorizado o uso da NF-e";
                }
                else
                {
                    nota.Status = result.StatusCancelamento;
                    nota.Motivo = result.MotivoCancelamento;
                }
            }
        }

        /// <summary>
        /// Sends only when the service reports the note as Aceita. Errors are reported here and
        /// never reach the caller.
        /// </summary>
        private void enviarEmail(EnvioNFe envio, InfoNFe nfe)
        {
            if (envio.StatusNota == WebApiClient.Commands.eStatusNota.Aceita)
            {
                try
                {
                    var configdc = Utils.GetConfiguracaoDataContract(this.cbCnpj.Text);
                    // The key comes from the send result and the address from the imported note's
                    // recipient.
                    Utils.GetSefazClient().EnvioEmailNFe(configdc, envio.Chave, nfe.Destinatario.Email);

                }
                catch (ArgumentException ex)
                {
                    MessageBox.Show(ex.Message, "Exceção", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Falha ao enviar o e-mail! Por favor, verifique suas configurações de envio de e-mail.");
                    Utils.Log(ex);
                }
            }
        }

        /// <summary>
        /// Persists only notes whose StatusNota is Aceita. The key and protocol come from the first
        /// NFe parsed from the returned XML, and the other fields come from the imported note.
        /// Errors are only logged, so the on-screen result of the send is not affected.
        /// </summary>
        private void salvarNFe(EnvioNFe envio, InfoNFe nfe)
        {
            if (envio.StatusNota == WebApiClient.Commands.eStatusNota.Aceita)
            {
                try
                {
                    var parse = new ParseDocumentoFiscal(envio.XmlRecebido);
                    var repo = new SqLiteIZalvivoNFeRepository();
                    repo.Set(new NFeModelo55Emissor.ClientData.Entities.ZalvivoNFe
                    {
                        Ambiente = nfe.Identificacao.Ambiente,
                        Cnpj = nfe.Emitente.CNPJ,
                        Destinatario = String.Format("{0} - {1}", nfe.Destinatario.RazaoSocial, nfe.Destinatario.Email),
                        Emissao = nfe.Identificacao.Emissao,
                        Numero = nfe.Identificacao.Numero,
                        Serie = nfe.Identificacao.Serie,
                        Chave = parse.NFes.First().InfNFe.Chave,
                        Protocolo = parse.NFes.First().InfNFe.Protocolo
                    });
                }
                catch (Exception e)
                {
                    Utils.Log(e);
                }
            }
        }

        private NFeModelo55Emissor.Zalvivo.ImportacaoNFe importacaoMatriz()
        {
            // The two builders differ only in the CNPJ, the second number, the street number, the
            // complement and the phone; all other arguments are the same.
            return new NFeModelo55Emissor.Zalvivo.ImportacaoNFe(this.tbDiretorio.Text, 0, "12345678000195", "111111111111", "EMPRESA EXEMPLO LTDA",
            "RUA EXEMPLO", "100A", "", "CENTRO", "00000000", "(00)0000-0000", 3556206, "Valinhos", 0, "SP", "4.00", 2);
        }

        private NFeModelo55Emissor.Zalvivo.ImportacaoNFe importacaoFilial()
        {
            return new NFeModelo55Emissor.Zalvivo.ImportacaoNFe(this.tbDiretorio.Text, 0, "12345678000276", "222222222222", "EMPRESA EXEMPLO LTDA",
            "RUA EXEMPLO", "100", "SALA 1", "CENTRO", "00000000", "(00)0000-0001", 3556206, "Valinhos", 0, "SP", "4.00", 2);
        }

        private void tbSelecionar_Click(object sender, RoutedEventArgs e)
        {
            procurarDiretorio(this.tbDiretorio);
        }

        private void tbImportar_Click(object sender, RoutedEventArgs e)
        {
            this.toggleButton(sender);

            try
            {
                // The directory is saved before the import, whatever its outcome. A save failure
                // is logged together with the SQLite file path and does not stop the import.
                SqlLiteChaveValorRepository.Instance().Set("ZalvivoNFe.tbDiretorio.Text", this.tbDiretorio.Text);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                Utils.Log(String.Format("Arquivo SQLite: {0}", SqLiteBaseRepository.DbFile));
            }

            try
            {
                // Combo text containing "0001" selects importacaoMatriz; any other text selects
                // importacaoFilial.
                this._importacao = this.cbCnpj.Text.Contains("0001") ? this.importacaoMatriz() : this.importacaoFilial();
                // Compares against the selected CNPJ reduced to digits. A mismatch throws an
                // ArgumentException, which is caught below, so the import runs only when the
                // selected CNPJ equals the one built into the importer.
                if (this._importacao.Cnpj != this.cbCnpj.Text.SomenteNumeros())
                    throw new ArgumentException("Cnpj Inválido para esta operação!");
                this._importacao.Importar();
                this.bindNotas();
            }
            catch (ArgumentException ex)
            {
                Utils.Log(ex);
                MessageBox.Show(ex.Message, "Exceção", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                Utils.Log(ex);
                MessageBox.Show(ex.Message, "Exceção", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            this.toggleButton(sender);
        }

        private void lstNotas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.toggleButton(sender);
            this.lstItens.ItemsSource = null;
            if (e.AddedItems.Count > 0)
            {
                var lbItem = e.AddedItems[0] as Nota;
                this._itens.Clear();
                // Matches the row back to its imported note by recipient CNPJ, number and series;
                // First throws if no note matches.
                var nota = this._importacao.Notas.Where(i => i.Destinatario.CNPJ == lbItem.CliCnpj && i.Identificacao.Numero == lbItem.Numero &&
                                            i.Identificacao.Serie == lbItem.Serie).First();
                nota.Itens.ForEach(i =>
                {
                    // Total is Quantidade times ValorUnitario, for example 3 × 2.50 = 7.50; the
                    // lot, date and aggregation fields keep their defaults.
                    this._itens.Add(new Item
                        {
                            CFOP = i.Produto.CFOP,
                            Codigo = i.Produto.Codigo,
                            Descricao = i.Produto.Descricao,
                            NCM = i.Produto.NCM,
                            Quantidade = i.Produto.Quantidade,
                            ValorUnitario = i.Produto.ValorUnitario,
                            Total = i.Produto.Quantidade * i.Produto.ValorUnitario
                        });
                });
                this.lstItens.ItemsSource = this._itens;
            }
            this.toggleButton(sender);
        }

        private void btEnviar_Click(object sender, RoutedEventArgs e)
        {
            this.toggleButton(sender);
            // The note to send is the Nota bound to the DataContext of the button that raised the
            // event.
            var lbNota = ((Button)e.Source).DataContext as Nota;
            var nfe = this._importacao.Notas.Where(i => i.Destinatario.CNPJ == lbNota.CliCnpj && i.Identificacao.Numero == lbNota.Numero &&
                                        i.Identificacao.Serie == lbNota.Serie).First();
            try
            {
                var gerarXml = new GerarXml(nfe);
                // lbNota.Id is passed along, and it changes whenever bindNotas recreates the rows.
                var envio = new EnvioNFe(nfe.Emitente.CNPJ, lbNota.Id, gerarXml.GetXml().OuterXml);
                envio.Enviar();
                nfe.Chave = envio.Chave;
                nfe.Status = envio.Status;
                nfe.Motivo = envio.Motivo;
                nfe.Xml = envio.XmlRecebido;
                // The record is saved before the email is sent; both methods act only when
                // StatusNota is Aceita.
                this.salvarNFe(envio, nfe);
                enviarEmail(envio, nfe);
            }
            catch (Exception ex)
            {
                // Any failure while generating or sending marks the imported note 999 with the
                // exception message, which appears after the rebind below.
                nfe.Status = "999";
                nfe.Motivo = ex.Message;
                Utils.Log(ex);
            }
            // Rebuilding from _importacao is what makes the status copied onto nfe appear in the
            // list.
            this.bindNotas();
            this.toggleButton(sender);
        }

        /// <summary>
        /// Display row for lstNotas, copied from an imported note by bindNotas; rows are matched
        /// back to their notes by CliCnpj, Numero and Serie.
        /// </summary>
        private class Nota
        {
            public Nota() {}
            /// <summary>
            /// Generated once per object, so it stays the same only until the next bindNotas.
            /// </summary>
            public Guid Id { get; private set; } = Guid.NewGuid();
            public int Numero { get; set; }
            public int Serie { get; set; }
            public String Cliente { get; set; }
            public String CliCnpj { get; set; }
            public DateTime Data { get; set; }
            public String Status { get; set; }
            public String Motivo { get; set; }
            public String Chave { get; set; }
            public String Xml { get; set; }
        }

        /// <summary>
        /// Display row for lstItens, filled from a note's products when a note is selected.
        /// </summary>
        private class Item
        {
            public String NCM { get; set; }
            public String CFOP { get; set; }
            public String Codigo { get; set; }
            public String Descricao { get; set; }
            public Decimal Quantidade { get; set; }
            public Decimal ValorUnitario { get; set; }
            public Decimal Total { get; set; }
            public String Lote { get; set; }
            public Decimal QuantidadeLote { get; set; }
            public DateTime Fabricacao { get; set; }
            public DateTime Validade { get; set; }
            public String CodigoAgregacao { get; set; }
        }
    }
}
