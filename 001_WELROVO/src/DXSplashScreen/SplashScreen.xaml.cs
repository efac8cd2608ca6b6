using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Diagnostics;

namespace WELROVO.DXSplashScreen
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : UserControl
    {
        public SplashScreen()
        {
            InitializeComponent();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location);

            softwareText.Text = fileVersionInfo.ProductName;          
            // The version shown is the assembly version of the assembly holding this control, not
            // that of the entry assembly.
            versionText.Text = string.Format("Version {0}", Assembly.GetExecutingAssembly().GetName().Version);
            copyrightText.Text = string.Format("{0} {1}", fileVersionInfo.LegalCopyright,
                                                          fileVersionInfo.LegalTrademarks);
        }
    }
}
