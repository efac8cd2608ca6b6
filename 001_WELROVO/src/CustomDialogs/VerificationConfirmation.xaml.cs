/*
 * A confirmation dialog that needs one Gap and one Flush radio button checked in GapFlushGrid
 * before OK closes it with FinishedEditing set. Cancel closes it with FinishedEditing false. The
 * window starts hidden, so the caller has to show it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using WELROVO.Data;

namespace WELROVO.CustomDialogs
{
    public partial class VerificationConfirmation : DXWindow
    {
        public bool FinishedEditing;
        private int _currentTextbox = 0;
        public VerificationConfirmation(TargetListItem sample)
        {
            InitializeComponent();            
            Hide();
        }

        private void oK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If no button in a group is checked, FirstOrDefault returns null and reading
                // Content throws. The catch then shows the error and the dialog stays open for
                // another try.
                var inputGap = (from r in this.GapFlushGrid.Children.OfType<RadioButton>()
                    where r.GroupName == "Gap"
                    where r.IsChecked.GetValueOrDefault()
                    select r).FirstOrDefault().Content.ToString();

                var inputFlush = (from r in this.GapFlushGrid.Children.OfType<RadioButton>()
                                where r.GroupName == "Flush"
                                where r.IsChecked.GetValueOrDefault()
                                    select r).FirstOrDefault().Content.ToString();

                FinishedEditing = true;
                Close();
            }
            catch
            {
                DXMessageBox.Show(this, "Invalid gap and flush inputs.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            FinishedEditing = false;
            Close();
        }
    }
}
