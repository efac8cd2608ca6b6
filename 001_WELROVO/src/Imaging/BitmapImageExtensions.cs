using System.Drawing;
using System.Windows.Media.Imaging;
using CalvoMex.Legacy.Media;
using WELROVO.CustomDialogs;

namespace CalvoMex.Windows.Media.Imaging
{
    public static class BitmapImageExtensions
    {
        /// <summary>
        /// Copies a camera image into a frozen grayscale WriteableBitmap.
        /// </summary>
        public static WriteableBitmap ToWriteableBitmap(this IBitmapImage image)
        {
            return ImageUtiliies.PtrToWriteableBitmap(image.Data, new Rectangle(0, 0, image.Width, image.Height), image.Width);
        }
    }
}
