/*
 * Fills a list box with certificate names from the SEFAZ client when the dialog is built, and
 * shows a message box if listing fails. After the window closes, the caller reads Certificado: the
 * selected text on OK, or an empty string on cancel.
 */
using System;
using System.Windows;
using NFeModelo55Emissor.Wpf.Classes;

namespace NFeModelo55Emissor.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for Certificados.xaml
    /// </summary>
    public partial class Certificados : Window
    {
        /// <summary>
        /// Stays null if the window is closed without either button, for example from the title
        /// bar.
        /// </summary>
        public string Certificado { get; private set; }

        public Certificados()
        {
            InitializeComponent();

            try
            {
                foreach (string item in Utils.GetSefazClient().ListaCertificado())
                {
                    lstCertificados.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Uma exceção ocorreu: {0}", ex.Message));
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Certificado = "";
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no item selected, the result is an empty string rather than null.
            Certificado = lstCertificados.SelectedItem?.ToString() ?? "";
            Close();
        }
    }
}
