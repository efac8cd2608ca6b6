using System.Windows.Media.Imaging;

namespace WELROVO.Interfaces
{
    /// <summary>
    /// Draws what was found on an image, turned by the given angle.
    /// </summary>
    public interface IImageFormatter
    {
        WriteableBitmap Image { get; set; }
        BitmapSource Format(int angle);
    }
}
