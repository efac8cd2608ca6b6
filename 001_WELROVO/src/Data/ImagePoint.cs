/*
 * Holds the text lines drawn beside one point of an image, with each value in Data paired with the
 * label at the same index. Both are rendered as bold, 64-unit, LawnGreen text in the main window's
 * font. Dimensions gives the overall box starting at the point, and Draw paints the labels, the
 * values and a circle around the point.
 */
using CalvoMex.WELROVO.Interop;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace WELROVO.Data
{
    public class ImagePoint
    {
        public List<FormattedText> Labels { get; set; }
        public List<FormattedText> Data { get; set; }
        public List<Rect> DataDimensions { get; set; }
        public List<Rect> LabelDimensions { get; set; }
        public Point Point { get; set; }
        public Sample Sample { get; set; }
        public int Index { get; set; }
        public Rect Dimensions { get; set; }

        /// <summary>
        /// data and lbl must both be non-empty, and lbl must have at least as many entries as data,
        /// because the size uses Labels[0] and Draw and ToString index Labels by the data index;
        /// Application.Current.MainWindow must exist for the font.
        /// </summary>
        public ImagePoint(List<string> data, Point pt, List<string> lbl, Sample sample, int i)
        {
            Data = new List<FormattedText>();
            Labels = new List<FormattedText>();
            LabelDimensions = new List<Rect>();
            DataDimensions = new List<Rect>();

            Sample = sample;
            Point = pt;
            Index = i;

            data.ForEach(d => {
                double num = -1;
                // A value of zero is shown as "0.00"; text that cannot be parsed is shown as it is.
                if (double.TryParse(d, out num) && num == 0)
                {
                    d = "0.00";
                }
                Data.Add(new FormattedText(d,
                                           new System.Globalization.CultureInfo("en-us"),
                                           FlowDirection.LeftToRight,
                                           new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()),
                                           64,
                                           Brushes.LawnGreen));
            });

            lbl.ForEach(d => { 
                Labels.Add(new FormattedText(d,
                                             new System.Globalization.CultureInfo("en-us"),
                                             FlowDirection.LeftToRight,
                                             new Typeface(Application.Current.MainWindow.FontFamily, FontStyles.Normal, FontWeights.Bold, new FontStretch()),
                                             64,
                                             Brushes.LawnGreen));
            });


            // Width is the widest value plus a 50-unit gap plus the first label's width; height is
            // one line's height times the line count, e.g. three lines of height 85 give 255.
            Dimensions = new Rect(pt, new Size(Data.MaxBy(t => t.Width).First().Width + 50 + Labels[0].Width,
                                               Data.First().Height * Data.Count));
        }

        /// <summary>
        /// LabelDimensions and DataDimensions are read at every data index, so they must hold at
        /// least Data.Count rectangles before Draw is called; each value is drawn 50 units right of
        /// its box.
        /// </summary>
        public void Draw(DrawingContext dc)
        {
            for (int i = 0; i < Data.Count; i++)
            {
                dc.DrawText(Labels[i], new Point(LabelDimensions[i].X, LabelDimensions[i].Y));
                dc.DrawText(Data[i], new Point(DataDimensions[i].X + 50, DataDimensions[i].Y));
                dc.DrawEllipse(null, new Pen(new SolidColorBrush(Colors.Aqua), 3), Point, 10, 10);
            }
        }

        public override string ToString()
        {
            string ret = "";
            for (int i = 0; i < Data.Count; i++)
            {
                ret += Labels[i].Text + " " + Data[i].Text + " ";
            }
            return ret;
        }
    }
}
