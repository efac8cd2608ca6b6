using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using CalvoMex.MVVM;

namespace WELROVO.ViewModels
{
    /// <summary>
    /// The images of the current session's cycles, each with its location and cycle name.
    /// </summary>
    public class GalleryViewModel : BindableBase
    {
        private readonly MainViewModel _mainVM;
        private List<KeyValuePair<string, BitmapImage>> _images;

        public GalleryViewModel(MainViewModel mainVM)
        {
            _mainVM = mainVM;
        }

        public List<KeyValuePair<string, BitmapImage>> Images
        {
            get => _images;
            private set => SetValue(ref _images, value);
        }

        /// <summary>
        /// Loads the image of every cycle that has been taken.
        /// </summary>
        public void LoadImages()
        {
            var session = _mainVM.CaptureVM.CurrentSession;
            Images = session == null ? new List<KeyValuePair<string, BitmapImage>>() : session.GetCycles()
                .Select(c => new KeyValuePair<string, BitmapImage>(c.Location.Name + " - " + c.Name, c.LoadImageFromFile()))
                .Where(i => i.Value != null).ToList();
        }
    }
}
