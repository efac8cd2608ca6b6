/*
 * Puts the main view model behind the window and routes the capture control's button events to it;
 * callers outside drive the loading panel through ToggleLoadingPanel.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using WELROVO.ViewModels;
using WELROVO.Views;

namespace WELROVO
{
    /// <summary>
    /// The main window: the capture screen, its Session and Gallery buttons, and the loading
    /// panel.
    /// </summary>
    public partial class MainWindow : DXWindow
    {
        private readonly MainViewModel _mainVM;

        public MainWindow(MainViewModel mainVM)
        {
            InitializeComponent();
            DataContext = _mainVM = mainVM;
            CaptureUserControl.SessionButtonClicked += (s, e) => _mainVM.SessionVM.CreateSession();
            CaptureUserControl.GalleryButtonClicked += (s, e) => ShowGallery();
            // The capture control's own loading state starts switched off.
            CaptureUserControl.ToggleLoading(false);
        }

        public void ToggleLoadingPanel(bool loading, string message)
        {
            MainProgressText.Text = message;
            MainProgressPanel.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowGallery()
        {
            // Images are loaded before the modal gallery opens, so it shows current files;
            // ShowDialog blocks until the gallery is closed.
            _mainVM.GalleryVM.LoadImages();
            new GalleryWindow { DataContext = _mainVM.GalleryVM, Owner = this }.ShowDialog();
        }
    }
}
