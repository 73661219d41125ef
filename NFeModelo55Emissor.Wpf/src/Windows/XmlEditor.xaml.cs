using System;
using System.Windows;
using System.Xml.Linq;

namespace NFeModelo55Emissor.Wpf.Windows
{
    /// <summary>
    /// Interaction logic for XmlEditor.xaml
    /// </summary>
    public partial class XmlEditor : Window
    {
        public XmlEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the XML indented; text that does not parse as XML is shown as it is.
        /// </summary>
        public void SetXml(string xml)
        {
            try
            {
                tbXml.Text = XDocument.Parse(xml).ToString();
            }
            catch (Exception)
            {
                tbXml.Text = xml;
            }
        }

        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
