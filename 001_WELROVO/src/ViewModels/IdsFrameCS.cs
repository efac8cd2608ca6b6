/*
 * Wraps one captured image as a WriteableBitmap together with the time it is tied to. Each
 * constructor turns its own kind of image source into a WriteableBitmap. Every constructor chains
 * to the parameterless one, which stamps the current local time. The overloads that take a
 * timestamp then overwrite that stamp.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using CalvoMex.WELROVO.Interop;
using CalvoMex.Legacy.Media;
using CalvoMex.Windows.Media.Imaging;

namespace WELROVO.ViewModels
{
    public class IdsFrameCS
    {
        #region Fields

        /// <summary>
        /// Holds the local time of construction unless a constructor that takes a timestamp
        /// replaces it.
        /// </summary>
        public DateTime Timestamp;

        #endregion

        #region Properties

        public WriteableBitmap Image { get; }

        #endregion

        #region Constructors

        public IdsFrameCS()
        {
            Timestamp = DateTime.Now;
        }

        public IdsFrameCS(WriteableBitmap image) : this()
        {
            // Clone gives the frame its own bitmap, so later writes to the caller's bitmap leave
            // this frame unchanged.
            Image = image.Clone();
        }

        public IdsFrameCS(BitmapSource image) : this()
        {
            Image = new WriteableBitmap(image);
        }

        public IdsFrameCS(IBitmapImage image) : this()
        {
            Image = image.ToWriteableBitmap();
        }

        public IdsFrameCS(IBitmapImage image, DateTime timestamp) : this(image)
        {
            Timestamp = timestamp;
        }

        public IdsFrameCS(BitmapSource image, DateTime timestamp) : this(image)
        {
            Timestamp = timestamp;
        }

        public IdsFrameCS(IdsFrame frame) : this(frame.Image, frame.Timestamp)
        {
        }

        #endregion

        #region Methods

        public string GetCreationTimeAsString()
        {
            // Uses a 24-hour clock, hyphens between fields and a double hyphen between the date
            // and the time, so the result contains no colons or spaces.
            return Timestamp.ToString("yyyy-MM-dd--HH-mm-ss");
        }

        #endregion
    }
}
