using System.Windows.Media.Imaging;
using CalvoMex.WELROVO.Interop;
using WELROVO.ViewModels;

namespace WELROVO.Data
{
    /// <summary>
    /// The live picture of the camera pair: the latest frame of the master camera.
    /// </summary>
    public static class LiveCamFeed
    {
        public static StereoCamera Camera { get; set; }

        /// <summary>
        /// The latest master frame, or null when the camera has taken none; the name tells the log
        /// who asked.
        /// </summary>
        public static WriteableBitmap GetLiveCapture(string name)
        {
            var frame = Camera?.LatestMaster;
            if (frame != null) return new IdsFrameCS(frame).Image;
            Logger.Log("No live frame for " + name, LogType.Warning);
            return null;
        }
    }
}
