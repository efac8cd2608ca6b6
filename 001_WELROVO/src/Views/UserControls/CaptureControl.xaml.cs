/*
 * Runs the capture screen of a camera measurement workflow, with a CaptureViewModel taken from
 * DataContext doing the work. The screen switches between two grids. The capture grid is where the
 * user measures, saves snapshots and raw images, shows the preview overlay, switches laser mode
 * and changes exposure and LEDs. The confirmation grid lists the found targets so rows can be
 * selected and then accepted, retaken or reprocessed. Most handlers first check that DataContext
 * is exactly a CaptureViewModel and bracket the view-model call with ToggleLoading(true) and
 * ToggleLoading(false). Moving to the session or gallery screen is signalled through the two
 * public handler fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using WELROVO.CustomDialogs;
using WELROVO.Data;
using WELROVO.Enums;
using WELROVO.ViewModels;
using GalaSoft.MvvmLight;
using CalvoMex.WELROVO.Interop;
using AnalyzeCode = WELROVO.Enums.AnalyzeCode;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using WELROVO.Properties;
using Brushes = System.Windows.Media.Brushes;
using Image = System.Windows.Controls.Image;

namespace WELROVO.Views.UserControls
{
    public partial class CaptureControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender when the session button is pressed or a measurement
        /// result leads to the session screen. It is called with Invoke and no null check, so a
        /// handler must be attached before those paths run.
        /// </summary>
        public EventHandler<EventArgs> SessionButtonClicked;
        public EventHandler<EventArgs> GalleryButtonClicked;
        public bool FinishedEditing;

        /// <summary>
        /// True while the preview overlay (master and slave images) is shown. The preview button
        /// toggles it, and TurnOffPreview clears it before navigation.
        /// </summary>
        private bool _ghostEnabled = false;
        /// <summary>
        /// Resolved on every access through the control's FindResource, which throws if the key is
        /// not found anywhere up the resource chain. Active buttons use this brush for their
        /// highlighted text.
        /// </summary>
        private SolidColorBrush GuiTextSolidColorBrush => (SolidColorBrush)FindResource("CalvoMexColorBrush");

        /// <summary>
        /// Null unless the runtime type of DataContext is exactly CaptureViewModel, since GetType
        /// is compared rather than using a type test. A derived view model would also give null
        /// here.
        /// </summary>
        private CaptureViewModel captureVM => DataContext?.GetType() == typeof(CaptureViewModel) ? DataContext as CaptureViewModel : null;

        public bool HideSelection { get; set; }
        public object SelectedValue { get; set; }

        public CaptureControl()
        {
            InitializeComponent();
            // The control starts disabled with the loading panel requested, and stays so until
            // ToggleLoading(false) runs, as at the end of ImportInitialCycle or of a measurement.
            ToggleLoading(true);
        }

        /// <summary>
        /// Enables or disables the whole control and asks the main window to show or hide its
        /// loading panel with the "processing" text.
        /// </summary>
        public void ToggleLoading(bool loading)
        {
            // IsEnabled is set on the calling thread, before the dispatch below, so this method
            // has to be called from the UI thread even though the panel update is dispatched.
            IsEnabled = !loading;
            // Dispatcher.Invoke runs synchronously, so the panel state is set before this method
            // returns. The null checks skip the panel when there is no main window or progress
            // panel.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow != null && ((MainWindow)Application.Current.MainWindow).MainProgressPanel != null)
                    ((MainWindow)Application.Current.MainWindow).ToggleLoadingPanel(loading, "processing");
            });
        }

        public void ConfirmationListview_SelectAll()
        {
            confirmationListview.SelectAll();
        }

        /// <summary>
        /// Switches the confirmation layout between import and measurement. Importing hides the
        /// raw-image and retake buttons and the expected and missed counters, and shows the list
        /// and the found and selected counters. Measuring does the reverse. Each chained assignment
        /// gives every element in it the same Visibility.
        /// </summary>
        public void ImportingMode(bool importing)
        {
            TakeDebugImageButton.Visibility = RetakeMeasureButton.Visibility = captureVM.TargetsExpectedVisibility = captureVM.TargetsMissedVisibility =
                importing ? Visibility.Collapsed : Visibility.Visible;

            confirmationListview.Visibility = captureVM.TargetsFoundVisibility = captureVM.TargetsSelectedVisibility = importing ? Visibility.Visible : Visibility.Collapsed;
            // The list is enabled in both modes.
            confirmationListview.IsEnabled = true;
            // Application.Current.FindResource searches the application resources rather than this
            // control's tree.
            captureVM.Targets2Foreground = (SolidColorBrush)Application.Current.FindResource("CalvoMexColorBrush");
        }

        /// <summary>
        /// Shows an import of the initial cycle: the master image with the reference frames of the
        /// given targets, every row selected, for Accept to store.
        /// </summary>
        public void ImportInitialCycle(MainViewModel mainVM, string masterFile, List<TargetListItem> confirmationImageTargets, List<TargetInfo> referencePoints)
        {
            // The view-model flag is set before LoadImport and before the rows are selected.
            // confirmationListview_SelectionChanged reads it to send the reference points with
            // offset 0 instead of the last measurement's targets.
            mainVM.CaptureVM.ImportingMode = true;
            ImportingMode(true);
            mainVM.CaptureVM.LoadImport(masterFile, confirmationImageTargets, referencePoints);
            // Shows the confirmation grid with the imported targets.
            ToggleCaptureState(false);
            // The list's ItemsSource binding is attached by the dispatcher, so the rows are
            // selected once it has run.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(ConfirmationListview_SelectAll));
            ToggleLoading(false);
        }

        /// <summary>
        /// Exactly one of the two grids is visible after every call.
        /// </summary>
        public void ToggleCaptureState(bool capturing)
        {
            CaptureGrid.Visibility = capturing ? Visibility.Visible : Visibility.Collapsed;
            ConfirmationGrid.Visibility = capturing ? Visibility.Collapsed : Visibility.Visible;
        }

        public void ShowTuneUpMessage(string text)
        {
            // FindResource throws when the key is missing, so the null-conditional Begin below
            // only covers a resource that exists but is not a Storyboard.
            Storyboard MessageStoryBoard = FindResource("MessageStoryBoard") as Storyboard;
            TuneUpPercentageMessage.Text = text;
            MessageStoryBoard?.Begin();
        }

        /// <summary>
        /// Runs a measurement through the view model and maps the returned AnalyzeCode to a message
        /// box, a navigation or nothing. Being async void, the click handler returns at the first
        /// await while the control stays disabled through ToggleLoading.
        /// </summary>
        private async void MeasureButtonTask()
        {
            // Without a CaptureViewModel nothing is measured, and the else branch only shows the
            // capture grid.
            if (DataContext?.GetType() == typeof(CaptureViewModel))
            {
                ToggleLoading(true);

                var result = await captureVM.ProcessMeasurement();

                switch (result)
                {
                    case AnalyzeCode.ConnectionError:
                        DXMessageBox.Show(this, "Camera Connection Fault.\n\nPlease verify the connection.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    case AnalyzeCode.ImportSucces:
                        DXMessageBox.Show(this, "Imported Succesful.", "Confirmation", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    case AnalyzeCode.Error:
                        DXMessageBox.Show(this, "Measurement Error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case AnalyzeCode.CameraError:
                        DXMessageBox.Show(this, "Camera Error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case AnalyzeCode.NoDataFound:
                        DXMessageBox.Show(this, "No data found", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    // When the cycle already has a measurement, the view model asks whether to
                    // clear it. The cycle is cleared only when the user confirms, and no new
                    // measurement is taken here.
                    case AnalyzeCode.CycleAlreadyTaken:
                        if (captureVM.ClearCycleConfirmation())
                            captureVM.ClearCurrentCycle();
                        break;
                    // A newly created calibration leads straight to the session screen.
                    case AnalyzeCode.CalibrationCreated:
                        SessionButtonClicked.Invoke(this, new EventArgs());
                        break;
                    case AnalyzeCode.NoCycleSelected:
                        DXMessageBox.Show(this, "No Cycle Selected.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    case AnalyzeCode.InitialNotTaken:
                        DXMessageBox.Show(this, "Initial Cycle not taken yet.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    case AnalyzeCode.NoSessionSelected:
                        DXMessageBox.Show(this, "No Session Selected.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    // Both a passed verification and one with missing targets move to the session
                    // screen without a message from this control.
                    case AnalyzeCode.VerificationSucceeded:
                    case AnalyzeCode.MissingVerificationTargets:
                        SessionButtonClicked.Invoke(this, new EventArgs());
                        break;
                    case AnalyzeCode.NoVerificationFound:
                        DXMessageBox.Show(this, "No verification pattern found for this session.", "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case AnalyzeCode.InvalidVerification:
                        // Unlike the other cases, this message is shown through the application
                        // dispatcher and without an owner window.
                        Application.Current.Dispatcher.Invoke(() => DXMessageBox.Show("At least one error is greater than 2%", "Verification Error"));
                        break;
                    case AnalyzeCode.InvalidCalibration:
                        DXMessageBox.Show(this, "Invalid calibration data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case AnalyzeCode.TargetProcessingError:
                        DXMessageBox.Show(this, "Targets processing error.\n\nPlease retake several cycles.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    // Success shows no message here; it is handled after the switch.
                    // NoCalibrationPatternFound also shows nothing.
                    case AnalyzeCode.Success:
                        break;
                    case AnalyzeCode.NoCalibrationPatternFound:
                        break;
                    // Any other code is only logged, and the screen stays as it is.
                    default:
                        Logger.Log("Measurement Result Unknown" + result.ToString(), LogType.Error, null);
                        break;
                }

                // Only a successful measurement outside calibration opens the confirmation grid.
                // SelectAll raises SelectionChanged, which hands every row's index to the view
                // model.
                if (result == AnalyzeCode.Success && !captureVM.IsCalibrating)
                {
                    ToggleCaptureState(false);
                    confirmationListview.SelectAll();
                }

                // Loading is cleared after every result, including the ones that navigate away.
                ToggleLoading(false);
            }
            else
            {
                ToggleCaptureState(true);
            }
        }


        private void measureButton_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited, so the icon reset below runs as soon as the measurement reaches its
            // first await.
            MeasureButtonTask();
            
            // Resets the raw-image icon to white; takeDebugImageButton_Click turns it green.
            takeDebugImageButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/Save-Raw-Images-White.png", UriKind.Relative));
        }

        private void previewButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The press toggles the overlay; _ghostEnabled decides which way.
            if (_ghostEnabled)
            {
                TurnOffPreview();
            }
            else
            {
                previewButtonText.Foreground = GuiTextSolidColorBrush;
                previewButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/Preview-Green.png", UriKind.Relative));
                ShowPreviewImage();
                // Set even when ShowPreviewImage showed nothing because DataContext was not a
                // CaptureViewModel, so the next press goes through TurnOffPreview.
                _ghostEnabled = true;
            }
        }

        /// <summary>
        /// Does nothing when the overlay is already off, so the navigation handlers can call it
        /// every time.
        /// </summary>
        private void TurnOffPreview()
        {
            if (_ghostEnabled)
            {
                previewButtonText.Foreground = new SolidColorBrush(Colors.White);
                previewButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/Preview-White.png", UriKind.Relative));
                HidePreviewImage();
                _ghostEnabled = false;
            }
        }

        private void ShowPreviewImage()
        {
            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                // The view model loads the preview images before both image elements are made
                // visible.
                captureVM.LoadPreviewImage();
                previewSlaveImage.Visibility = Visibility.Visible;
                previewMasterImage.Visibility = Visibility.Visible;
            }
        }

        private void HidePreviewImage()
        {
            previewSlaveImage.Visibility = Visibility.Collapsed;
            previewMasterImage.Visibility = Visibility.Collapsed;
        }

        private void SnapshotButton_OnClick(object sender, RoutedEventArgs e)
        {
            ToggleLoading(true);
            try
            {
                // Takes a live frame keyed by this control's Name. A null frame saves nothing and
                // shows no message.
                var image = LiveCamFeed.GetLiveCapture(Name);
                if (image != null)
                {
                    // The folder is base sessions path / session name / location name /
                    // "Snapshots". It is created when missing, before the frame is written to the
                    // cycle's SnapshotPath.
                    if (!Directory.Exists(Path.Combine(FileStructure.BaseSessionsPath, captureVM.CurrentCycle.Location.Session.Name, captureVM.CurrentCycle.Location.Name, "Snapshots")))
                    {
                        Directory.CreateDirectory(Path.Combine(FileStructure.BaseSessionsPath, captureVM.CurrentCycle.Location.Session.Name, captureVM.CurrentCycle.Location.Name, "Snapshots"));
                    }
                    ImageIO.SaveSnapshot(captureVM.CurrentCycle.SnapshotPath, image);
                    Storyboard fade = FindResource("SnapshotStoryBoard") as Storyboard;
                    CaptureGridMessage.Text = ", New snap shot saved!";
                    fade?.Begin();
                }
            }
            catch (Exception)
            {
                DXMessageBox.Show("Operation could not be performed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            ToggleLoading(false);
        }

        private void ModeButton_Click(object sender, RoutedEventArgs e)
        {
            // DataContext is cast directly, so this handler needs a CaptureViewModel and throws
            // InvalidCastException for any other type.
            if (!((CaptureViewModel)DataContext).LaserModeOn)
            {
                ((CaptureViewModel)DataContext).LaserModeOn = true;

                ((CaptureViewModel)DataContext).hLaserDiagram = hLaserDiagram;
                ((CaptureViewModel)DataContext).vLaserDiagram = vLaserDiagram;

                // The button label names the mode a further press would switch to, and the measure
                // button takes the laser icon and accent colour.
                ModeButton.Content = "Dots";
                ModeButton.Foreground = GuiTextSolidColorBrush;
                measureButtonText.Foreground = GuiTextSolidColorBrush;
                measureButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/LaserShark.png", UriKind.Relative));
            }
            else
            {
                ((CaptureViewModel)DataContext).LaserModeOn = false;

                ModeButton.Content = "Laser";
                ModeButton.Foreground = new SolidColorBrush(Colors.White);
                measureButtonText.Foreground = new SolidColorBrush(Colors.White);
                measureButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/Measure-White.png", UriKind.Relative));
            }
        }


        /// <summary>
        /// The view model reloads the preview image after each scroll so the overlay matches the
        /// newly selected location.
        /// </summary>
        private void locationScrollUpButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                captureVM.ScrollEvent(Scroll.Up);
            }
        }

        private void locationScrollDownButton_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                captureVM.ScrollEvent(Scroll.Down);
            }
        }
        /// <summary>
        /// Exposure moves one step per press within 0 to 20 inclusive; at 20 this press does
        /// nothing. Checking captureVM for null is the same test the other handlers make on
        /// DataContext.
        /// </summary>
        private void IncreaseExposureButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (captureVM != null)
            {
                if (captureVM.ExposureDisplayValue < 20)
                {
                    captureVM.ExposureDisplayValue = captureVM.ExposureDisplayValue + 1;
                    // The new value is applied to the camera and then stored in user settings, so
                    // it is kept for the next run.
                    captureVM.ChangeExposure(captureVM.ExposureDisplayValue);
                    Settings.Default.Exposure = captureVM.ExposureDisplayValue;
                    Settings.Default.Save();
                }
            }
        }

        private void DecreaseExposureButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                // At 0 the press does nothing, so the value never drops below zero.
                if ((captureVM.ExposureDisplayValue > 0))
                {
                    captureVM.ExposureDisplayValue = captureVM.ExposureDisplayValue - 1;
                    captureVM.ChangeExposure(captureVM.ExposureDisplayValue);
                    Settings.Default.Exposure = captureVM.ExposureDisplayValue;
                    Settings.Default.Save();
                }
            }
        }


        private void ToggleLightsButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DataContext == null || DataContext.GetType() != typeof(CaptureViewModel)) return;
            // The view-model flag is flipped first, so the camera is sent the new LED state.
            captureVM.LedStatusCaptureVM = !captureVM.LedStatusCaptureVM;
            captureVM.Camera.SetLed(captureVM.LedStatusCaptureVM);
        }

        private void galleryButton_Click(object sender, RoutedEventArgs e)
        {
            // The overlay is turned off before the gallery is shown.
            TurnOffPreview();
            GalleryButtonClicked.Invoke(this, new EventArgs());
        }

        private void sessionButton_Click(object sender, RoutedEventArgs e)
        {
            // The overlay is turned off before the session screen is shown.
            TurnOffPreview();
            SessionButtonClicked.Invoke(this, new EventArgs());
        }

        private void MinimizeeButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }


        /// <summary>
        /// Keeps one touch from closing twice. WPF promotes a touch to mouse events, so TouchDown
        /// clears this flag, and the promoted mouse press then only sets it back to true instead of
        /// running CloseButtonTask again.
        /// </summary>
        private bool _closeButtonPreviewMouseTrigger = true;

        private void closeButton_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            _closeButtonPreviewMouseTrigger = false;

            closeButtonText.Foreground = GuiTextSolidColorBrush;
            closeButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/x-Green.png", UriKind.Relative));

            CloseButtonTask();
            // Called directly to restore the white icon once the close task has run.
            closeButton_TouchUp(sender, e);
        }

        private void closeButton_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            closeButtonText.Foreground = new SolidColorBrush(Colors.White);
            closeButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/cross.png", UriKind.Relative));
        }
        private void closeButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_closeButtonPreviewMouseTrigger)
            {
                closeButtonText.Foreground = GuiTextSolidColorBrush;
                closeButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/x-Green.png", UriKind.Relative));

                CloseButtonTask();
                // Calls the mouse-up handler directly so the icon returns to white. The flag is
                // still true here, so the normal branch runs.
                closeButton_PreviewMouseUp(sender, e);
            }
            else
            {
                _closeButtonPreviewMouseTrigger = true;
            }
        }




        /// <summary>
        /// When a touch cleared the flag, this also sets it back to true, like the mouse-down
        /// handler.
        /// </summary>
        private void closeButton_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_closeButtonPreviewMouseTrigger)
            {
                closeButtonText.Foreground = new SolidColorBrush(Colors.White);
                closeButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/cross.png", UriKind.Relative));
            }
            else
            {
                _closeButtonPreviewMouseTrigger = true;
            }
        }

        /// <summary>
        /// Closes the main window between the two loading toggles.
        /// </summary>
        private void CloseButtonTask()
        {
            ToggleLoading(true);
            Application.Current.MainWindow.Close();
            ToggleLoading(false);
        }

        /// <summary>
        /// Accepts the targets of the selected rows. The loading panel is toggled directly rather
        /// than through ToggleLoading, so IsEnabled is not changed here.
        /// </summary>
        private async void acceptMeasurement_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ((MainWindow)Application.Current.MainWindow).ToggleLoadingPanel(true, "processing");
            });
            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                var indices = new List<int>();
                // Items.IndexOf gives each selected item's position in the list, so the indices
                // follow row order whatever order the rows were selected in.
                confirmationListview.SelectedItems.OfType<object>().ToList().ForEach(x => indices.Add(confirmationListview.Items.IndexOf(x)));

                var targets = new List<int>();
                // Positions listed in MissingTargetNumbers are dropped. For example, rows 0, 2 and
                // 3 selected with missing {2} gives targets [0, 3]. A null list keeps every
                // selected row.
                foreach (var index in indices)
                {
                    if (captureVM.MissingTargetNumbers == null || !captureVM.MissingTargetNumbers.Contains(index))
                    {
                        targets.Add(index);
                    }
                }
                    
                
                await captureVM.AcceptMeasurement(targets);
                // After the view model stores the accepted targets, the capture grid is shown
                // again.
                ToggleCaptureState(true);
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                ((MainWindow)Application.Current.MainWindow).ToggleLoadingPanel(false, "");
            });
            // Outside import mode, when the view model reports that the workflow goes to the
            // gallery, the locations are scrolled to the top and the current location is reset
            // before the gallery event is raised.
            if (!((CaptureViewModel) DataContext).ImportingMode)
            {
                if (((CaptureViewModel) DataContext).WouldGoToGallery())
                {
                    if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
                    {
                        
                        captureVM.ScrollEvent(Scroll.ToTop);
                        // Takes the session's first location name, so the session needs at least
                        // one.
                        captureVM.CurrentLocationName = captureVM.CurrentSession.LocationNames[0];
                        TurnOffPreview();
                    }

                    GalleryButtonClicked.Invoke(this, new EventArgs());
                }
            }
           
            // Set only after the await and the navigation have completed.
            e.Handled = true;
        }
        

        private async void retakeMeasureButton_Click(object sender, RoutedEventArgs e)
        {
            // Declining lets the view model discard the measurement. The capture grid then returns
            // with the raw-image icon reset and a short "Retake" message faded in by the snapshot
            // storyboard.
            ToggleLoading(true);
            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                await captureVM.DeclineMeasurementAsync();
            }
            ToggleLoading(false);
            ToggleCaptureState(true);
            takeDebugImageButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/Save-Raw-Images-White.png", UriKind.Relative));
            Storyboard fade = FindResource("SnapshotStoryBoard") as Storyboard;
            CaptureGridMessage.Text = ", Retake measurement!";
            fade?.Begin();
        }

        private async void reprocessMeasureButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleLoading(true);
            // The capture grid is shown while reprocessing runs. The confirmation grid then
            // returns with every row selected, which sends the new selection through
            // SelectionChanged.
            ToggleCaptureState(true);
            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                await captureVM.ReprocessMeasurementAsync();
            }
            ToggleCaptureState(false);
            confirmationListview.SelectAll();
            ToggleLoading(false);
        }

        private void takeDebugImageButton_Click(object sender, RoutedEventArgs e)
        {
            // The icon stays green until a new measurement or a retake resets it.
            takeDebugImageButtonImage.Source = new BitmapImage(new Uri("/Resources/CaptureView/Save-Raw-Images-Green.png", UriKind.Relative));
            ToggleLoading(true);
            if (DataContext?.GetType() == typeof(CaptureViewModel))
            {
                captureVM.TakeDebugImage();
            }
            ToggleLoading(false);
            e.Handled = true;
            // The confirmation box appears after loading ends, whatever the DataContext is.
            DXMessageBox.Show("Raw images saved in folder \r\r\"C:\\Users\\Public\\Documents\\CalvoMex\\WELROVO\\RawImages\"  ", "Image Saved", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            // The row's TargetListItem is found through the button's TemplatedParent, which must
            // be the row's ContentPresenter. Any other placement makes presenter null and the next
            // line throws.
            var presenter = ((Button)sender).TemplatedParent as ContentPresenter;

            var item = presenter.Content as TargetListItem;

            EditFlushNameButtonTask(item);
        }

        private void autoButton_Click(object sender, RoutedEventArgs e)
        {
            var presenter = ((Button)sender).TemplatedParent as ContentPresenter;

            var item = presenter.Content as TargetListItem;

            // Automatic values: gap from column A and the sticker size, flush from column C. Both
            // go to the sample and to the display strings, and "A" and "C" are recorded as the
            // columns used. A failed conversion is logged and can leave the item partly updated.
            try
            {
                item.Sample.Gap = GapFlushDialog.CalculateGapFlush(Convert.ToDouble(item.A), item.StickerSize);
                item.Sample.Flush = GapFlushDialog.CalculateGapFlush(Convert.ToDouble(item.C));
                item.Gap = item.Sample.Gap.ToString();
                item.Flush = item.Sample.Flush.ToString();
                item.GapR = "A";
                item.FlushR = "C";
                item.Sample.GapR = item.GapR;
                item.Sample.FlushR = item.FlushR;
            }
            catch (Exception exception)
            {
                Logger.Log("Edit Gap/Flush", LogType.Error, ex: exception);
            }
        }

        private void EditFlushNameButtonTask(TargetListItem targetListItem)
        {
            // The dialog shares this DataContext and is shown modally, so the code after
            // ShowDialog runs only once it closes.
            var gapFlushWindow = new GapFlushDialog(targetListItem) { DataContext = DataContext };

            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                // The view model gets a 1-based target number, so item Index 0 becomes 1.
                captureVM.EditGapFlushTargetNumber = targetListItem.Index + 1;
            }
            gapFlushWindow.ShowDialog();
            // Nothing changes unless the dialog reports that editing finished.
            if (gapFlushWindow.FinishedEditing)
            {
                try
                {
                    // The text is parsed with the current culture, so a value typed with the wrong
                    // decimal separator throws and is only logged, before the display fields or
                    // the sample change.
                    var gap = Convert.ToDouble(gapFlushWindow.GapTextBox.Text);
                    var flush = Convert.ToDouble(gapFlushWindow.FlushTextBox.Text);
                    targetListItem.Gap = gapFlushWindow.GapTextBox.Text;
                    targetListItem.Flush = gapFlushWindow.FlushTextBox.Text;
                    targetListItem.Sample.Gap = gap;
                    targetListItem.Sample.Flush = flush;
                    // The reference letter is the Content of the checked radio button in the "Gap"
                    // or "Flush" group. With none checked, FirstOrDefault gives null and reading
                    // Content throws. That is logged after the gap and flush values have already
                    // been written.
                    targetListItem.GapR = (string)gapFlushWindow.GapFlushGrid.Children.OfType<RadioButton>().Where(r => r.GroupName == "Gap").FirstOrDefault(r => r.IsChecked.GetValueOrDefault()).Content;
                    targetListItem.FlushR = (string)gapFlushWindow.GapFlushGrid.Children.OfType<RadioButton>().Where(r => r.GroupName == "Flush").FirstOrDefault(r => r.IsChecked.GetValueOrDefault()).Content;
                    targetListItem.Sample.GapR = targetListItem.GapR;
                    targetListItem.Sample.FlushR = targetListItem.FlushR;
                }
                catch (Exception e)
                {
                    Logger.Log("Edit Gap/Flush", LogType.Error, ex: e);
                }
            }
        }


        /// <summary>
        /// Hands the selected row positions to the view model whenever the selection changes,
        /// including the SelectAll calls made elsewhere.
        /// </summary>
        private void confirmationListview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext != null && DataContext.GetType() == typeof(CaptureViewModel))
            {
                var indices = new List<int>();
                confirmationListview.SelectedItems.OfType<object>().ToList().ForEach(x => indices.Add(confirmationListview.Items.IndexOf(x)));

                if (!captureVM.ImportingMode)
                {
                    // In measurement mode the last measurement's targets are passed with 180. In
                    // import mode the reference points are passed with 0.
                    captureVM.UpdateConfirmationMeasurementsList(indices, captureVM.LastMeasurement.Targets.ToList(), 180);
                }
                else
                {
                    captureVM.UpdateConfirmationMeasurementsList(indices, captureVM.References, 0);
                }

                // For a reference cycle, the second counter shows how many rows are selected.
                if (captureVM.CurrentCycle.IsReference)
                    captureVM.Targets2Value = confirmationListview.SelectedItems.Count;
            }
        }
    }
}
