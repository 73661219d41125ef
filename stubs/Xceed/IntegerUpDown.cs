// Stand-in for Xceed's Extended WPF Toolkit (Xceed.Wpf.Toolkit), not served by NuGet here. It holds
// only the IntegerUpDown that 011 CancelamentoNFe.xaml uses (xmlns
// http://schemas.xceed.com/wpf/xaml/toolkit): a text box for a whole number with a Minimum, whose
// Up/Down keys step the number by one without going below Minimum.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int?), typeof(IntegerUpDown), new PropertyMetadata(null));

        public int? Minimum
        {
            get { return (int?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                int valor;
                if (!int.TryParse(Text, out valor))
                {
                    valor = Minimum ?? 0;
                }
                else
                {
                    valor += e.Key == Key.Up ? 1 : -1;
                }
                if (Minimum.HasValue && valor < Minimum.Value)
                {
                    valor = Minimum.Value;
                }
                Text = valor.ToString();
                CaretIndex = Text.Length;
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            int valor;
            if (Minimum.HasValue && int.TryParse(Text, out valor) && valor < Minimum.Value)
            {
                Text = Minimum.Value.ToString();
            }
            base.OnLostFocus(e);
        }
    }
}
