using System.Windows;
using CalvoMex.DRM;
using WELROVO.ViewModels;

namespace WELROVO
{
    /// <summary>
    /// Shows the splash screen while the licence is checked and the main window is built.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var splash = new Window
            {
                Content = new Views.DXSplashScreen.SplashScreen(),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            splash.Show();
            // The capture screen casts the main window to MainWindow, so the splash must not be it.
            MainWindow = null;
            new MainWindow(new MainViewModel(new ProductChecker())).Show();
            splash.Close();
        }
    }
}
