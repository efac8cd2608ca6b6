using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CalvoMex.MVVM;
using CalvoMex.WELROVO.Interop;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using GalaSoft.MvvmLight.Command;
using WELROVO.CustomDialogs;
using WELROVO.Data;
using WELROVO.Enums;
using WELROVO.Interfaces;
using WELROVO.Models;
using WELROVO.Properties;
using WELROVO.Views.CustomDialogs;

namespace WELROVO.ViewModels
{
    /// <summary>
    /// The capture screen: the current session, location and cycle, the camera pair, and a
    /// measurement from the capture to its confirmation. A reference cycle is taken through the
    /// import of its targets, a verification cycle is compared with its verification, and a
    /// Tune-Up session takes calibration images.
    /// </summary>
    public class CaptureViewModel : BindableBase
    {
        private readonly MainViewModel _mainVM;
        private readonly List<IdsFrame[]> _calibrationPairs = new List<IdsFrame[]>();
        private IdsFrame[] _pair;
        private WriteableBitmap _confirmationSource;
        private ReprocessWindow _importWindow;
        private bool _cycleCompleted;

        private Session _currentSession;
        private Cycle _currentCycle;
        private string _currentLocationName;
        private int _exposureDisplayValue;
        private bool _ledStatusCaptureVM;
        private WriteableBitmap _masterImage;
        private WriteableBitmap _slaveImage;
        private BitmapSource _previewImage;
        private BitmapSource _confirmationImage;
        private List<TargetListItem> _confirmationList;
        private int _targets2Value;
        private SolidColorBrush _targets2Foreground = Brushes.White;
        private Visibility _targetsExpectedVisibility = Visibility.Visible;
        private Visibility _targetsMissedVisibility = Visibility.Visible;
        private Visibility _targetsFoundVisibility = Visibility.Collapsed;
        private Visibility _targetsSelectedVisibility = Visibility.Collapsed;

        public CaptureViewModel(MainViewModel mainVM)
        {
            _mainVM = mainVM;
            Camera = new StereoCamera(Path.Combine(FileStructure.DataPath, Settings.Default.CameraFolder));
            LiveCamFeed.Camera = Camera;
            ExposureDisplayValue = Settings.Default.Exposure;
            ChangeExposure(ExposureDisplayValue);
            CancelCalibrationImageCommand = new RelayCommand(() => _calibrationPairs.Clear());
        }

        #region Properties

        public StereoCamera Camera { get; }

        /// <summary>
        /// Drops every calibration image pair kept so far.
        /// </summary>
        public ICommand CancelCalibrationImageCommand { get; }
        public AnalyzeCode CalibrationResult { get; private set; }
        public bool IsCalibrating => CurrentSession?.Type == SessionType.TuneUp;
        public bool ImportingMode { get; set; }
        public bool LaserModeOn { get; set; }
        public XYDiagram2D hLaserDiagram { get; set; }
        public XYDiagram2D vLaserDiagram { get; set; }
        public int EditGapFlushTargetNumber { get; set; }
        public Measurement LastMeasurement { get; private set; }

        /// <summary>
        /// Rows of targets that the initial cycle has and this measurement did not find.
        /// </summary>
        public List<int> MissingTargetNumbers { get; private set; }
        public List<TargetInfo> References { get; private set; }

        public Session CurrentSession
        {
            get => _currentSession;
            set
            {
                if (!SetValue(ref _currentSession, value)) return;
                FileStructure.CurrentSessionPath = value?.SessionPath;
                ShowLocation();
            }
        }

        public Cycle CurrentCycle { get => _currentCycle; private set => SetValue(ref _currentCycle, value); }

        /// <summary>
        /// The reference cycle at the current cycle's location; the verification location has none.
        /// </summary>
        private Cycle InitialCycle => CurrentCycle?.Location.Cycles.FirstOrDefault(c => c.IsReference);
        public string CurrentLocationName { get => _currentLocationName; set => SetValue(ref _currentLocationName, value); }
        public int ExposureDisplayValue { get => _exposureDisplayValue; set => SetValue(ref _exposureDisplayValue, value); }
        public bool LedStatusCaptureVM { get => _ledStatusCaptureVM; set => SetValue(ref _ledStatusCaptureVM, value); }
        public WriteableBitmap MasterImage { get => _masterImage; private set => SetValue(ref _masterImage, value); }
        public WriteableBitmap SlaveImage { get => _slaveImage; private set => SetValue(ref _slaveImage, value); }
        public BitmapSource PreviewImage { get => _previewImage; private set => SetValue(ref _previewImage, value); }
        public BitmapSource ConfirmationImage { get => _confirmationImage; private set => SetValue(ref _confirmationImage, value); }
        public List<TargetListItem> ConfirmationList { get => _confirmationList; private set => SetValue(ref _confirmationList, value); }
        public int Targets2Value { get => _targets2Value; set => SetValue(ref _targets2Value, value); }
        public SolidColorBrush Targets2Foreground { get => _targets2Foreground; set => SetValue(ref _targets2Foreground, value); }
        public Visibility TargetsExpectedVisibility { get => _targetsExpectedVisibility; set => SetValue(ref _targetsExpectedVisibility, value); }
        public Visibility TargetsMissedVisibility { get => _targetsMissedVisibility; set => SetValue(ref _targetsMissedVisibility, value); }
        public Visibility TargetsFoundVisibility { get => _targetsFoundVisibility; set => SetValue(ref _targetsFoundVisibility, value); }
        public Visibility TargetsSelectedVisibility { get => _targetsSelectedVisibility; set => SetValue(ref _targetsSelectedVisibility, value); }

        #endregion

        #region Locations

        /// <summary>
        /// Shows the session's location at LocationIndex with its cycle at CycleIndex, and the
        /// preview of that cycle; the verification location has only its verification cycle.
        /// </summary>
        private void ShowLocation()
        {
            var location = CurrentSession?.Locations.ElementAtOrDefault(CurrentSession.LocationIndex);
            CurrentLocationName = location?.Name;
            CurrentCycle = location == null ? null
                : location.Name == Session.VerifLocName ? location.Cycles.FirstOrDefault()
                : location.Cycles.ElementAtOrDefault(CurrentSession.CycleIndex);
            LoadPreviewImage();
        }

        public void ScrollEvent(Scroll scroll)
        {
            if (CurrentSession == null) return;
            switch (scroll)
            {
                case Scroll.Up:
                    if (CurrentSession.LocationIndex > 0) CurrentSession.LocationIndex--;
                    break;
                case Scroll.Down:
                    if (CurrentSession.LocationIndex < CurrentSession.Locations.Count - 1) CurrentSession.LocationIndex++;
                    break;
                case Scroll.ToTop:
                    CurrentSession.LocationIndex = 0;
                    break;
            }
            ShowLocation();
        }

        /// <summary>
        /// Puts the image of the cycle before the current one, at this location, into the preview.
        /// </summary>
        public void LoadPreviewImage()
        {
            var cycles = CurrentCycle?.Location.Cycles;
            var index = cycles?.IndexOf(CurrentCycle) ?? 0;
            PreviewImage = index > 0 ? cycles[index - 1].LoadImageFromFile() : null;
        }

        #endregion

        #region Camera

        public void ChangeExposure(int exposure)
        {
            Camera.SetExposure(exposure);
        }

        /// <summary>
        /// Saves the last frame pair under RawImages.
        /// </summary>
        public void TakeDebugImage()
        {
            if (_pair == null) return;
            SaveFrame(_pair[0], FileStructure.RawImagesPath, "Master");
            SaveFrame(_pair[1], FileStructure.RawImagesPath, "Slave");
        }

        private static string SaveFrame(IdsFrame frame, string folder, string name)
        {
            var image = new IdsFrameCS(frame);
            var path = Path.Combine(folder, image.GetCreationTimeAsString() + "_" + name + ".png");
            ImageIO.RotateAndSaveImage(path, image.Image, 0);
            return path;
        }

        private AnalyzeCode CapturePair()
        {
            if (!Camera.IsConnected) return AnalyzeCode.ConnectionError;
            try
            {
                _pair = Camera.CapturePair();
            }
            catch (Exception ex)
            {
                Logger.Log("Camera capture failed", LogType.Error, ex);
                return AnalyzeCode.CameraError;
            }
            MasterImage = new IdsFrameCS(_pair[0]).Image;
            SlaveImage = new IdsFrameCS(_pair[1]).Image;
            return AnalyzeCode.Success;
        }

        #endregion

        #region Measurement

        /// <summary>
        /// Checks that there is a cycle to take, takes a frame pair and finds its targets. A
        /// verification cycle is then verified and a reference cycle imported; any other cycle
        /// waits in the confirmation view for Accept, Retake or Reprocess.
        /// </summary>
        public async Task<AnalyzeCode> ProcessMeasurement()
        {
            try
            {
                if (CurrentSession == null) return AnalyzeCode.NoSessionSelected;
                if (IsCalibrating) return TakeCalibrationImage();
                if (CurrentCycle == null) return AnalyzeCode.NoCycleSelected;
                if (CurrentCycle.Samples.Any()) return AnalyzeCode.CycleAlreadyTaken;
                if (!CurrentCycle.IsReference && InitialCycle?.Samples.Any() == false) return AnalyzeCode.InitialNotTaken;

                var result = CapturePair();
                if (result == AnalyzeCode.Success) result = await MeasurePair();
                if (result != AnalyzeCode.Success) return result;
                if (CurrentCycle.IsVerification) return Verify();
                return CurrentCycle.IsReference ? ImportInitialCycle() : AnalyzeCode.Success;
            }
            catch (Exception ex)
            {
                Logger.Log("Measurement failed", LogType.Error, ex);
                return AnalyzeCode.Error;
            }
        }

        /// <summary>
        /// Runs the last frame pair through the measuring engine and fills the confirmation list:
        /// one row per target found, and after them one row per target of the initial cycle that
        /// was not found. Selecting the rows draws the confirmation image.
        /// </summary>
        private async Task<AnalyzeCode> MeasurePair()
        {
            var pair = _pair;
            Measurement measurement;
            try
            {
                measurement = await Task.Run(() => Camera.FindTargets(pair[0], pair[1]));
            }
            catch (Exception ex)
            {
                Logger.Log("Target processing failed", LogType.Error, ex);
                return AnalyzeCode.TargetProcessingError;
            }
            var targets = measurement.Targets.ToList();
            var expected = CurrentCycle.IsReference ? 0 : InitialCycle?.Samples.Count ?? 0;
            LastMeasurement = measurement;
            MissingTargetNumbers = Enumerable.Range(targets.Count, Math.Max(0, expected - targets.Count)).ToList();
            ConfirmationList = Enumerable.Range(0, targets.Count + MissingTargetNumbers.Count)
                .Select(i => new TargetListItem(i, targets.ElementAtOrDefault(i))).ToList();
            Targets2Value = targets.Count;
            _confirmationSource = MasterImage;
            return targets.Any() ? AnalyzeCode.Success : AnalyzeCode.NoDataFound;
        }

        /// <summary>
        /// Redraws the confirmation image with the targets of the selected rows: their reference
        /// frames when importing, their measurements otherwise.
        /// </summary>
        public void UpdateConfirmationMeasurementsList(List<int> indices, List<TargetInfo> targets, int angle)
        {
            var selected = indices.Where(i => i >= 0 && i < targets.Count).Select(i => targets[i]).ToList();
            IImageFormatter formatter = ImportingMode
                ? (IImageFormatter)new ReferenceFormatter(_confirmationSource, selected)
                : new MeasurementFormatter(_confirmationSource, new Measurement(selected.ToArray()), WelrovoCamera.Master);
            ConfirmationImage = formatter.Format(angle);
        }

        /// <summary>
        /// Stores the targets of the given rows as the samples of the current cycle, saves the
        /// confirmation image as the cycle's image and the session, and moves on to the next
        /// location, or to the first location and the next cycle when every location has this
        /// one.
        /// </summary>
        public Task AcceptMeasurement(List<int> targets)
        {
            var cycle = CurrentCycle;
            cycle.Samples = targets.Select(i => ConfirmationList[i].Sample).ToList();
            cycle.Samples.ForEach(s => s.Cycle = cycle);
            cycle.DateCreated = DateTime.Now;
            ImageIO.RotateAndSaveImage(cycle.ImagePath, new WriteableBitmap(ConfirmationImage), 0);

            var locations = CurrentSession.Locations.Where(l => l.Name != Session.VerifLocName).ToList();
            _cycleCompleted = locations.All(l => l.Cycles.ElementAtOrDefault(CurrentSession.CycleIndex)?.Samples.Any() ?? true);
            if (_cycleCompleted)
            {
                CurrentSession.LocationIndex = 0;
                if (locations.Any(l => l.Cycles.Count > CurrentSession.CycleIndex + 1)) CurrentSession.CycleIndex++;
            }
            else if (CurrentSession.LocationIndex < CurrentSession.Locations.Count - 1)
            {
                CurrentSession.LocationIndex++;
            }
            CurrentSession.SaveSessionData();
            ShowLocation();

            if (ImportingMode)
            {
                cycle.Imported = true;
                _importWindow.ImportStatus = (int)AnalyzeCode.ImportSucces;
                _importWindow.Close();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// True when the last accepted measurement completed its cycle at every location.
        /// </summary>
        public bool WouldGoToGallery()
        {
            return _cycleCompleted;
        }

        /// <summary>
        /// Drops the measurement; the list goes first, as its selection handler reads it.
        /// </summary>
        public Task DeclineMeasurementAsync()
        {
            ConfirmationList = null;
            ConfirmationImage = null;
            LastMeasurement = null;
            MissingTargetNumbers = null;
            return Task.CompletedTask;
        }

        public async Task ReprocessMeasurementAsync()
        {
            if (_pair != null) await MeasurePair();
        }

        public bool ClearCycleConfirmation()
        {
            return DXMessageBox.Show("Cycle \"" + CurrentCycle.Name + "\" of \"" + CurrentCycle.Location.Name + "\" is already taken.\n\nClear it?",
                "Cycle Taken", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public void ClearCurrentCycle()
        {
            CurrentCycle.Samples.Clear();
            if (File.Exists(CurrentCycle.ImagePath)) File.Delete(CurrentCycle.ImagePath);
            CurrentSession.SaveSessionData();
        }

        #endregion

        #region Import

        /// <summary>
        /// Opens the import of the measured targets as the initial cycle, on the saved master
        /// frame. Closing it without Accept leaves the measurement in the confirmation view.
        /// </summary>
        private AnalyzeCode ImportInitialCycle()
        {
            var masterFile = SaveFrame(_pair[0], FileStructure.RawImagesPath, "Master");
            _importWindow = new ReprocessWindow(_mainVM, masterFile, ConfirmationList, LastMeasurement.Targets.ToList());
            _importWindow.ShowDialog();
            _importWindow.ReprocessUserControl.ImportingMode(false);
            ImportingMode = false;
            var status = (AnalyzeCode)_importWindow.ImportStatus;
            _importWindow = null;
            return status;
        }

        /// <summary>
        /// Loads the master image, the rows and the reference frames of an import; selecting the
        /// rows draws them.
        /// </summary>
        public void LoadImport(string masterFile, List<TargetListItem> targets, List<TargetInfo> references)
        {
            References = references;
            ConfirmationList = targets;
            _confirmationSource = new WriteableBitmap(ImageIO.LoadImage(masterFile));
        }

        #endregion

        #region Verification

        /// <summary>
        /// Compares the measurement with the session's verification, loaded from its file, and
        /// saves the result with the session. Without a verification file, the measurement of
        /// the verification plate can become one, named through VerifPlateName.
        /// </summary>
        private AnalyzeCode Verify()
        {
            var file = Path.Combine(FileStructure.VerificationsPath, CurrentSession.VerificationName + ".xml");
            if (string.IsNullOrEmpty(CurrentSession.VerificationName) || !File.Exists(file))
            {
                SaveVerificationPlate();
                return AnalyzeCode.NoVerificationFound;
            }
            var verification = new Verification();
            verification.LoadFromFile(file);
            var result = verification.Verify(ConfirmationList.Select(i => i.Sample), CurrentSession.Tolerance);
            CurrentSession.Verification = verification;
            CurrentSession.IsVerified = true;
            CurrentSession.VerificationResult = result.ToString();
            CurrentSession.SaveSessionData();
            return result;
        }

        private void SaveVerificationPlate()
        {
            var plateName = new VerifPlateName { Owner = Application.Current.MainWindow };
            plateName.ShowDialog();
            if (!FileStructure.IsValidFolderName(plateName.dialogresult)) return;
            var verification = new Verification(plateName.dialogresult, plateName.dialogresult);
            verification.VerificationSamples.AddRange(ConfirmationList.Select(i => new VerificationSample(i.A, i.B, i.C, i.Index) { OrderId = i.Index }));
            verification.SaveToFile(Path.Combine(FileStructure.VerificationsPath, plateName.dialogresult + ".xml"));
            CurrentSession.Verification = verification;
            CurrentSession.VerificationName = verification.Description;
            CurrentSession.SaveSessionData();
        }

        #endregion

        #region Calibration

        /// <summary>
        /// Takes a calibration image pair, keeps it and opens the calibration window on it: Retake
        /// drops the pair, Cancel drops every pair and Finalize makes the calibration.
        /// </summary>
        private AnalyzeCode TakeCalibrationImage()
        {
            var result = CapturePair();
            if (result != AnalyzeCode.Success) return result;
            CalibrationResult = AnalyzeCode.Success;
            var pair = _pair;
            _calibrationPairs.Add(pair);
            var window = new CalibrationProcessWindow(this) { Owner = Application.Current.MainWindow };
            window.RetakeButton.Click += (s, e) => _calibrationPairs.Remove(pair);
            window.ShowDialog();
            return CalibrationResult;
        }

        /// <summary>
        /// Makes a calibration from the kept pairs when each shows its calibration pattern, and
        /// saves it with its images where the session screen lists calibrations.
        /// </summary>
        public void FinalizeCalibration()
        {
            if (!_calibrationPairs.Any())
            {
                CalibrationResult = AnalyzeCode.InvalidCalibration;
                return;
            }
            if (_calibrationPairs.Any(p => !Camera.FindTargets(p[0], p[1]).Targets.Any()))
            {
                CalibrationResult = AnalyzeCode.NoCalibrationPatternFound;
                return;
            }
            var folder = Directory.CreateDirectory(Path.Combine(FileStructure.CalibrationsPath, CurrentSession.Name)).FullName;
            var images = _calibrationPairs.SelectMany((p, i) => new[] { SaveFrame(p[0], folder, i + "_Master"), SaveFrame(p[1], folder, i + "_Slave") }).ToList();
            new Calibration(CurrentSession.Name, images).SaveToFile(Path.Combine(FileStructure.CalibrationsPath, CurrentSession.Name + ".xml"));
            _calibrationPairs.Clear();
            CalibrationResult = AnalyzeCode.CalibrationCreated;
        }

        #endregion
    }
}
