// Stand-in for the MahApps.Metro progress bar (MahApps is not available here).
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
    }
}
