using System;

namespace CalvoMex.Legacy.Media
{
    /// <summary>
    /// An 8-bit grayscale image in memory, rows packed without padding.
    /// </summary>
    public interface IBitmapImage
    {
        IntPtr Data { get; }
        int Width { get; }
        int Height { get; }
    }
}
