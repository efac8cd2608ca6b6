/*
 * Dialog bound to a CaptureViewModel that steers one calibration run. Retake and Accept only close
 * the window. Cancel asks for confirmation, then runs the view model's cancel command and closes.
 * Finalize calls FinalizeCalibration, reads CalibrationResult, and closes only on success. The
 * view model passed in serves both as the DataContext for bindings and as the target of the
 * handlers' calls.
 */
using WELROVO.ViewModels;
using System.Windows;
using System.Windows.Controls;
using WELROVO.Enums;

namespace WELROVO.Views.CustomDialogs
{
    /// <summary>
    /// Interaction logic for CalibrationProcessWindow.xaml
    /// </summary>
    public partial class CalibrationProcessWindow : Window
    {

        #region Constructor

        /// <summary>
        /// Kept next to DataContext so the handlers can call the view model without casting.
        /// </summary>
        private CaptureViewModel captureVM { get; set; }

        public CalibrationProcessWindow(CaptureViewModel vm)
        {
            InitializeComponent();

            DataContext = vm;
            this.captureVM = vm;


        }

        #endregion

        #region Methods

        /// <summary>
        /// Closes the window without calling the view model.
        /// </summary>
        private void RetakeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancButton_Click(object sender, RoutedEventArgs e)
        {
            var result = DevExpress.Xpf.Core.DXMessageBox.Show("Are you sure you want to stop calibrating? \n\nYou will lose all progress and be required to start over!", "Stop Calibration?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            // Answering No leaves both the calibration and the window as they were.
            if (result == MessageBoxResult.No)
                return;

            // reset the calibration process, do not capture the image
            this.captureVM.CancelCalibrationImageCommand.Execute(null);
            this.Close();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void FinalizeProcess_Click(object sender, RoutedEventArgs e)
        {
            //Calibration created?
            //Perform calibration
            this.captureVM.FinalizeCalibration();

            // CalibrationResult is read only after FinalizeCalibration has run, and any code other
            // than CalibrationCreated is treated as failure.
            if (this.captureVM.CalibrationResult == AnalyzeCode.CalibrationCreated)
            {
                var result = DevExpress.Xpf.Core.DXMessageBox.Show("Calibration successfull", "Calibration Process", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // The window closes only if the message box returns OK.
                if (result == MessageBoxResult.OK)
                {
                    this.Close();
                }
            }
            else
            {
                // On failure the window stays open, so the user can finalize again or cancel.
                DevExpress.Xpf.Core.DXMessageBox.Show("Problems applying calibration", "Calibration Process", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        #endregion


    }
}
