/*
 * Renders a measurement over a camera image. The image and all markings are drawn rotated about
 * the image centre, then each target gets its reference angle as lines A–C and B–C plus each
 * measured point as a circle labelled with its X Y Z location. The result is rasterised at 96 DPI
 * in Pbgra32, copied to a WriteableBitmap that is saved as cycle.bmp on the desktop, and returned.
 * When the measurement has no Targets list, nothing is drawn or saved and null is returned.
 */
using WELROVO.Enums;
using WELROVO.Interfaces;
using CalvoMex.WELROVO.Interop;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WELROVO.Data
{
    public class MeasurementFormatter : IImageFormatter
    {

        private Measurement _measurement;
        /// <summary>
        /// Chooses whether measured points use their Master or Slave image coordinates.
        /// </summary>
        private readonly WelrovoCamera _camera;

        public MeasurementFormatter(WriteableBitmap wb, Measurement newMeasurement, WelrovoCamera cameratype)
        {
            Image = wb;
            _camera = cameratype;
            _measurement = newMeasurement;
        }

        /// <summary>
        /// Read when Format runs, so assigning a new bitmap changes the next rendering.
        /// </summary>
        public WriteableBitmap Image { get; set; }

        public BitmapSource Format(int angle)
        {
            // An empty Targets list still renders and saves the bare rotated image.
            if (_measurement.Targets != null)
            {

                var dv = new DrawingVisual();

                // retrieve the DrawingContext in order to create new drawing content
                DrawingContext dc = dv.RenderOpen();
                // The image and its markings turn together about the image's centre.
                dc.PushTransform(new RotateTransform(angle, Image.PixelWidth / 2.0, Image.PixelHeight / 2.0));
                dc.DrawImage(Image,
                    new Rect(0, 0, Image.PixelWidth, Image.PixelHeight));

                foreach (var target in _measurement.Targets)
                {
                    // Reference entries 1, 6 and 4 give A, C and B, always in Master coordinates
                    // whatever the camera; fewer than seven entries make ElementAt throw.
                    Point start = new Point(target.Reference.ElementAt(1).Master.X, target.Reference.ElementAt(1).Master.Y);
                    Point center = new Point(target.Reference.ElementAt(6).Master.X, target.Reference.ElementAt(6).Master.Y);
                    Point stop = new Point(target.Reference.ElementAt(4).Master.X, target.Reference.ElementAt(4).Master.Y);
                    // Draw Lines from start to center and stop to center
                    dc.DrawLine(new Pen(new SolidColorBrush(Colors.Aqua), 10), start, center);
                    dc.DrawLine(new Pen(new SolidColorBrush(Colors.Aqua), 10), stop, center);

                    // The A label is shifted 35 right and 35 up from its point; all labels need
                    // Application.Current.MainWindow for the font family.
                    dc.DrawText(new FormattedText("A", new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()), 64, Brushes.Aqua), new Point(start.X + 35, start.Y - 35));
                    dc.DrawText(new FormattedText("C", new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()), 64, Brushes.Aqua), center);
                    dc.DrawText(new FormattedText("B", new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()), 64, Brushes.Aqua), stop);

                    foreach (var item in target.Targets)
                    {

                        Point cross = new Point();
                        var text = new FormattedText(item.Location.X.ToString() + ' ' + item.Location.Y.ToString() + ' ' + item.Location.Z.ToString(), new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()), 64, Brushes.LawnGreen);


                        // For any other camera value, cross stays at (0,0), so the label and
                        // circle land at the top-left corner.
                        if (_camera == WelrovoCamera.Master)
                        {
                            cross = new Point(item.Master.X, item.Master.Y);
                        }
                        else if (_camera == WelrovoCamera.Slave)
                        {
                            cross = new Point(item.Slave.X, item.Slave.Y);
                        }

                        // The text's top-left corner sits on the point, while the radius-10 circle
                        // is centred on it.
                        dc.DrawText(text, cross);
                        dc.DrawEllipse(null, new Pen(new SolidColorBrush(Colors.Aqua), 3), cross, 10, 10);
                    }
                }

                // Closing commits the drawing content; the visual must be closed before it is
                // rendered below.
                dc.Close();

                // The canvas keeps the unrotated size, so for a non-square image turned by 90
                // degrees parts of the rotated picture fall outside and are clipped.
                RenderTargetBitmap renditionBitmap = new RenderTargetBitmap(Image.PixelWidth, Image.PixelHeight, 96.0, 96.0, PixelFormats.Pbgra32);
                renditionBitmap.Render(dv);

                // Row stride is width times bytes per pixel rounded up; Pbgra32 is 32 bits, so a
                // 1920-wide image gives 1920 × 4 = 7680 bytes.
                int bytesInStep = renditionBitmap.PixelWidth * ((renditionBitmap.Format.BitsPerPixel + 7) / 8);
                byte[] binaryData = new byte[bytesInStep * renditionBitmap.PixelHeight];
                renditionBitmap.CopyPixels(binaryData, bytesInStep, 0);
                // Same size, DPI and format as the rendering, so the copied rows fit exactly.
                var rot = new WriteableBitmap(renditionBitmap.PixelWidth, renditionBitmap.PixelHeight, renditionBitmap.DpiX, renditionBitmap.DpiY, renditionBitmap.Format, null);
                rot.WritePixels(new Int32Rect(0, 0, renditionBitmap.PixelWidth, renditionBitmap.PixelHeight), binaryData, bytesInStep, 0);

                // The rendering already holds the requested rotation, and 0 is passed as the angle
                // here.
                ImageIO.RotateAndSaveImage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "cycle.bmp"), rot, 0);
                // The RenderTargetBitmap is returned, not the WriteableBitmap copy that was saved.
                return renditionBitmap;

            }
            else return null;
           
        }

    }
}
