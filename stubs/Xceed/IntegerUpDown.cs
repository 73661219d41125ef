// Stand-in for Xceed's Extended WPF Toolkit (Xceed.Wpf.Toolkit), not served by NuGet here. It holds
// only the IntegerUpDown that 011 CancelamentoNFe.xaml uses (xmlns
// http://schemas.xceed.com/wpf/xaml/toolkit): a text box with a Minimum, the only members 011 uses
// besides the text. It neither steps the number with the Up/Down keys nor clamps it to Minimum.
using System.Windows;
using System.Windows.Controls;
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
    }
}
