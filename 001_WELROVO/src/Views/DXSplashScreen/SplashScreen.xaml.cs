using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace WELROVO.Views.DXSplashScreen
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : UserControl
    {
        /// <summary>
        /// Initialize the splash screen display
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();

            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            versionText.Text = "Version : " + version.Substring(0, version.LastIndexOf('.'));

            // File version info is read from the entry assembly, which may differ from the
            // executing assembly used for the version.
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            copyrightText.Text = versionInfo.CompanyName + " " + versionInfo.LegalCopyright;
        }
    }
}
