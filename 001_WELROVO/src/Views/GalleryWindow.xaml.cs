using System.Windows;

namespace WELROVO.Views
{
    /// <summary>
    /// The images of the current session's cycles.
    /// </summary>
    public partial class GalleryWindow : Window
    {
        public GalleryWindow()
        {
            InitializeComponent();
        }
    }
}
