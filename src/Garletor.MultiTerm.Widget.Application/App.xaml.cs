using System.Windows;

namespace Garletor.MultiTerm.Widget.Application
{
    /// <summary>
    /// The widget program: one instance per user, whose main window is the widget. It keeps running
    /// while the widget is hidden and ends when the widget closes.
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SingleInstance.Initialize();
            MainWindow = new WidgetWindow();
            MainWindow.Show();
        }
    }
}
