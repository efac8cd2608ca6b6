using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using WELROVO.Data;

namespace WELROVO.CustomDialogs
{
    /// <summary>
    /// Edits a target's gap and flush and the readings they are taken from; choosing a reading
    /// calculates the value from it.
    /// </summary>
    public partial class GapFlushDialog : DXWindow
    {
        public bool FinishedEditing;
        private readonly TargetListItem _item;

        public GapFlushDialog(TargetListItem item)
        {
            InitializeComponent();
            Readings.Text = string.Format("A {0:0.00}   B {1:0.00}   C {2:0.00}", item.A, item.B, item.C);
            GapTextBox.Text = item.Gap;
            FlushTextBox.Text = item.Flush;
            foreach (var radio in GapFlushGrid.Children.OfType<RadioButton>())
            {
                radio.IsChecked = (string)radio.Content == (radio.GroupName == "Gap" ? item.GapR : item.FlushR);
            }
            // Set after the radio buttons, so that showing the stored readings keeps the values.
            _item = item;
        }

        /// <summary>
        /// A reading runs to the middle of the target's sticker, whose edge lies at the gap: the
        /// gap is the reading's size less half the sticker.
        /// </summary>
        public static double CalculateGapFlush(double value, double stickerSize)
        {
            return CalculateGapFlush(Math.Abs(value) - stickerSize / 2);
        }

        /// <summary>
        /// A gap or flush in millimetres, to the hundredth.
        /// </summary>
        public static double CalculateGapFlush(double value)
        {
            return Math.Round(value, 2);
        }

        private double Reading(object radio)
        {
            switch ((string)((RadioButton)radio).Content)
            {
                case "A": return _item.A;
                case "B": return _item.B;
                default: return _item.C;
            }
        }

        private void GapReading_Checked(object sender, RoutedEventArgs e)
        {
            if (_item != null) GapTextBox.Text = CalculateGapFlush(Reading(sender), _item.StickerSize).ToString();
        }

        private void FlushReading_Checked(object sender, RoutedEventArgs e)
        {
            if (_item != null) FlushTextBox.Text = CalculateGapFlush(Reading(sender)).ToString();
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            FinishedEditing = true;
            Close();
        }
    }
}
