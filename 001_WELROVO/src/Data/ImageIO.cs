using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WELROVO.Data
{
    public static class ImageIO
    {
        /// <summary>
        /// Saves the image turned by the angle (a multiple of 90 degrees), as BMP when the path
        /// ends in .bmp and as PNG otherwise.
        /// </summary>
        public static void RotateAndSaveImage(string path, WriteableBitmap image, int angle)
        {
            BitmapEncoder encoder = Path.GetExtension(path).ToLowerInvariant() == ".bmp" ? new BmpBitmapEncoder() : (BitmapEncoder)new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(new TransformedBitmap(image, new RotateTransform(angle))));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }

        public static void SaveSnapshot(string path, WriteableBitmap image)
        {
            RotateAndSaveImage(path, image, 0);
        }

        /// <summary>
        /// Reads the whole image, so the file is not kept open; null when there is no file.
        /// </summary>
        public static BitmapSource LoadImage(string path)
        {
            if (!File.Exists(path)) return null;
            using (var stream = File.OpenRead(path))
            {
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
