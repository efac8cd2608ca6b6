/*
 * Draws reference-angle markings over a rotated copy of an image and returns the rendering. For
 * each reference target, the points at reference entries 1, 6 and 4 become A, C and B, joined by
 * lines to C and labelled. Unlike measurement rendering, only the image is rotated, via
 * TransformedBitmap before drawing, so the canvas takes the rotated size and the markings use
 * their coordinates unrotated. Nothing is saved to disk.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WELROVO.Interfaces;
using CalvoMex.WELROVO.Interop;

namespace WELROVO.Data
{
    public class ReferenceFormatter : IImageFormatter
    {
        /// <summary>
        /// The caller's list is kept by reference, so later changes to it show in the next Format
        /// call.
        /// </summary>
        private readonly List<TargetInfo> _references;

        public ReferenceFormatter(WriteableBitmap wb, List<TargetInfo> newReferences)
        {
            Image = wb;
            _references = newReferences;
        }

        public WriteableBitmap Image { get; set; }

        public BitmapSource Format(int angle)
        {

            var dv = new DrawingVisual();
            // TransformedBitmap supports only orthogonal transforms, so angle should be a multiple
            // of 90; at 90 degrees a 1920×1080 image becomes 1080×1920.
            TransformedBitmap t = new TransformedBitmap(Image, new RotateTransform(angle));

            // retrieve the DrawingContext in order to create new drawing content
            DrawingContext dc = dv.RenderOpen();

            dc.DrawImage(t, new Rect(0, 0, t.PixelWidth, t.PixelHeight));

            // An empty list yields just the rotated image; each entry needs at least seven
            // reference entries or ElementAt throws.
            foreach (var target in _references)
            {
                Point start = new Point(target.Reference.ElementAt(1).Master.X, target.Reference.ElementAt(1).Master.Y);
                Point center = new Point(target.Reference.ElementAt(6).Master.X, target.Reference.ElementAt(6).Master.Y);
                Point stop = new Point(target.Reference.ElementAt(4).Master.X, target.Reference.ElementAt(4).Master.Y);
                // Draw Lines from start to center and stop to center
                dc.DrawLine(new Pen(new SolidColorBrush(Colors.Aqua), 10), start, center);
                dc.DrawLine(new Pen(new SolidColorBrush(Colors.Aqua), 10), stop, center);
                
                //Draw A,B,C on each render
                dc.DrawText(new FormattedText("A", new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()), 64, Brushes.Aqua), new Point(start.X + 35, start.Y - 35));
                dc.DrawText(new FormattedText("C", new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()), 64, Brushes.Aqua), center);
                dc.DrawText(new FormattedText("B", new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()), 64, Brushes.Aqua), stop);
            }

            // The drawing must be closed before the visual is rendered.
            dc.Close();

            // The canvas matches the rotated bitmap, so nothing of the turned image is clipped.
            RenderTargetBitmap renditionBitmap = new RenderTargetBitmap(t.PixelWidth, t.PixelHeight, 96.0, 96.0, PixelFormats.Pbgra32);
            renditionBitmap.Render(dv);

            return renditionBitmap;


        }
    }
}
