/*
 * Starts the application by running the base startup and then showing a new main window.
 */
using System.Windows;

namespace NFeModelo55Emissor.Wpf
{
    /// <summary>
    /// Lógica interna para App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            new MainWindow().Show();
        }
    }
}
