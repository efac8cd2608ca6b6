/*
 * Lets the user set up a new Session, either a measurement or a tune-up, before it starts. The
 * caller passes in the session and the loaded calibrations, verifications, location templates and
 * cycle templates. The constructor fills the combo boxes, preselects the newest calibration and
 * verification, and hides the window until the caller shows it. Clicks on the name, comment and
 * tolerance fields open InputDialog prompts that write straight into CurrentSession. Done copies
 * the chosen templates and references into the session and sets FinishedEditing, which lets the
 * caller tell a confirmed session from one that was abandoned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using WELROVO.Enums;
using WELROVO.Data;
using WELROVO.Models;
using CalvoMex.WELROVO.Interop;
using MoreLinq;
using MenuItem = System.Windows.Controls.MenuItem;

namespace WELROVO.CustomDialogs
{
    public partial class CreateSessionDialog : DXWindow
    {
        /// <summary>
        /// Name, comments and tolerance are written here as soon as each prompt is confirmed, so
        /// those changes stay even if the dialog is then cancelled.
        /// </summary>
        public Session CurrentSession;
        /// <summary>
        /// Set only by Done once validation passes; it stays false on Cancel and when the window is
        /// closed any other way.
        /// </summary>
        public bool FinishedEditing;
        /// <summary>
        /// The lists are kept so that each combo box's SelectedIndex can index directly into the
        /// same list that was given as its ItemsSource.
        /// </summary>
        private readonly List<Calibration> _calibrations;
        private readonly List<Verification> _verifications;
        private readonly List<LocationsTemplate> _locationsTemplates;
        private readonly List<CycleTemplate> _cycleTemplates;
        public CreateSessionDialog()
        {
            InitializeComponent();
        }

        public CreateSessionDialog(Session newSession, List<Calibration> newCalibrations, List<Verification> newVerifications, List<LocationsTemplate> loadedLocations, List<CycleTemplate> loadedCycles) : this()
        {
            
            CurrentSession = newSession;
            SessionName.Text = CurrentSession.Name;
            SessionComment.Text = CurrentSession.Comments;

            // The order matters: Done and SessionTypeComboBox_Changed treat index 0 as a
            // measurement and index 1 as a tune-up.
            var sessionTypes = new List<string> { "Measurement", "Tune-Up" };
            SessionTypeComboBox.ItemsSource = sessionTypes;

            CalibrationComboBox.ItemsSource = newCalibrations;
            _calibrations = newCalibrations;
            if (newCalibrations != null && newCalibrations.Any())
            {
                // MaxBy yields every item that shares the latest DateCreated; First takes one of
                // them, and IndexOf turns it back into a combo box position.
                var newestCalibration = newCalibrations.MaxBy(c => c.DateCreated).First();
                CalibrationComboBox.SelectedIndex = newCalibrations.IndexOf(newestCalibration);
            }

            VerificationComboBox.ItemsSource = newVerifications;
            _verifications = newVerifications;
            if (newVerifications != null && newVerifications.Any())
            {
                var newestVerification = newVerifications.MaxBy(v => v.DateCreated).First();
                VerificationComboBox.SelectedIndex = newVerifications.IndexOf(newestVerification);
            }

            SessionLocationsComboBox.ItemsSource = loadedLocations;
            _locationsTemplates = loadedLocations;

            SessionCyclesComboBox.ItemsSource = loadedCycles;
            _cycleTemplates = loadedCycles;
            // The dialog is built hidden, and the caller decides when to show it.
            Hide();
        }

        private void CreateSession_Done_Click(object sender, RoutedEventArgs e)
        {
            // Index 1 is Tune-Up, which needs no templates, calibration or verification, so only
            // the type is set. Any other index, including no selection, takes the measurement
            // path.
            if (SessionTypeComboBox.SelectedIndex == 1)
            {
                CurrentSession.Type = SessionType.TuneUp;
            }
            else
            {
                // A measurement needs a locations and a cycles template; without both the dialog
                // stays open.
                if (SessionLocationsComboBox.SelectedIndex < 0 || SessionCyclesComboBox.SelectedIndex < 0)
                {
                    DXMessageBox.Show(this, "Choose a locations and a cycles template.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                CurrentSession.Type = SessionType.Measurement;
                // Only the names are copied out of the chosen templates; the templates themselves
                // are not stored on the session.
                CurrentSession.LocationNames = _locationsTemplates[SessionLocationsComboBox.SelectedIndex].LocationsNames();
                CurrentSession.CycleNames = _cycleTemplates[SessionCyclesComboBox.SelectedIndex].TestsNames();
                // Calibration is optional; with nothing selected, the session's existing
                // calibration fields are left as they are.
                if (!(CalibrationComboBox.SelectedIndex < 0))
                {
                    CurrentSession.Calibration = _calibrations[CalibrationComboBox.SelectedIndex];
                    CurrentSession.CalibrationName = _calibrations[CalibrationComboBox.SelectedIndex].Description;
                }

                if (VerifyCheckbox.IsChecked.GetValueOrDefault())
                {
                    CurrentSession.NeedsVerification = true;
                }
                else CurrentSession.NeedsVerification = false;

                // Verification is optional in the same way, and the checkbox is recorded whether
                // or not one is chosen.
                if (!(VerificationComboBox.SelectedIndex < 0))
                {
                    CurrentSession.Verification = _verifications[VerificationComboBox.SelectedIndex];
                    CurrentSession.VerificationName = _verifications[VerificationComboBox.SelectedIndex].Description;
                }
            }

            // Reached only after a tune-up or a measurement that passed validation.
            FinishedEditing = true;
            Close();
        }

        /// <summary>
        /// Leaves FinishedEditing unchanged, so the caller sees the session as not confirmed.
        /// </summary>
        private void CreateSession_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SessionTypeComboBox_Changed(object sender, RoutedEventArgs e)
        {
            // Every type change rebuilds the name from a prefix and the current time, replacing
            // any name typed earlier. Measurements use Session.DefaultNamePrefix and tune-ups use
            // FileStructure.CalibrationNamePrefix.
            if (SessionTypeComboBox.SelectedIndex == 0)
            {
                SessionName.Text = CurrentSession.Name =
                    Session.DefaultNamePrefix + DateTime.Now.ToString(FileStructure.SessionNameSuffix);
                CalibrationComboBox.Visibility = Visibility.Visible;
                CalibrationText.Visibility = Visibility.Visible;
                ToleranceCaption.Visibility = Visibility.Visible;
                SessionToleranceString.Visibility = Visibility.Visible;
                VerificationText.Visibility = Visibility.Visible;
                VerificationComboBox.Visibility = Visibility.Visible;
                VerifyCheckbox.Visibility = Visibility.Visible;
                SessionCyclesComboBox.Visibility = Visibility.Visible;
                SessionCycles.Visibility = Visibility.Visible;
                SessionLocationsComboBox.Visibility = Visibility.Visible;
                SessionLocations.Visibility = Visibility.Visible;
            }
            else if (SessionTypeComboBox.SelectedIndex == 1)
            {
                SessionName.Text = CurrentSession.Name =
                    FileStructure.CalibrationNamePrefix + DateTime.Now.ToString(FileStructure.SessionNameSuffix);
                // Hidden, unlike Collapsed, keeps the controls' layout space, so the dialog does
                // not resize when the type changes.
                CalibrationComboBox.Visibility = Visibility.Hidden;
                CalibrationText.Visibility = Visibility.Hidden;
                ToleranceCaption.Visibility = Visibility.Hidden;
                SessionToleranceString.Visibility = Visibility.Hidden;
                VerificationText.Visibility = Visibility.Hidden;
                VerificationComboBox.Visibility = Visibility.Hidden;
                VerifyCheckbox.Visibility = Visibility.Hidden;
                SessionCyclesComboBox.Visibility = Visibility.Hidden;
                SessionCycles.Visibility = Visibility.Hidden;
                SessionLocationsComboBox.Visibility = Visibility.Hidden;
                SessionLocations.Visibility = Visibility.Hidden;
            }
        }

        private void CreateSession_Name_Click(object sender, MouseButtonEventArgs e)
        {
            var newName = ChangeSessionName();
            // ChangeSessionName returns an empty string both on cancel and for any rejected name,
            // so nothing changes in those cases.
            if (newName == string.Empty)
                return;
            if (newName != CurrentSession.Name)
            {
                CurrentSession.Name = newName;
                SessionName.Text = newName;
            }
        }

        private void CreateSession_Comment_Click(object sender, MouseButtonEventArgs e)
        {
            ChangeSessionComments();
        }

        private void CreateSession_Tolerance_Click(object sender, MouseButtonEventArgs e)
        {
            ChangeTolerance();
        }

        private string ChangeSessionName()
        {
            // The prompt opens with the current name; Item2 tells OK from cancel and Item1 holds
            // the text.
            var result = InputDialog.GetInputFromDialog("Change Name", "Enter a name for the session",
                SessionName.Text);
            if (result.Item2 == InputDialog.InputDialogResults.Ok)
            {
                string input = result.Item1;
                try
                {
                    if (FileStructure.IsValidFolderName(input))
                    {
                        // The name is tested by creating a real subdirectory under the temp path.
                        // If the resulting directory name differs from the input, the input was
                        // altered on creation. Any exception counts as an invalid name.
                        var tempDirInfo = new DirectoryInfo(FileStructure.TempPath);
                        var dirInfo = tempDirInfo.CreateSubdirectory(input);
                        if (input != dirInfo.Name)
                        {
                            if (DXMessageBox.Show("Invalid session name. Change it to \"" + dirInfo.Name + "\"?", "Error", MessageBoxButton.OKCancel,
                                MessageBoxImage.Error) == MessageBoxResult.OK)
                            {
                                input = dirInfo.Name;
                            }
                            else
                            {
                                // Declining removes only the test directory and rejects the name.
                                Directory.Delete(Path.Combine(FileStructure.TempPath, dirInfo.Name));
                                return string.Empty;
                            }
                        }
                        // Accepting the name deletes the whole temp folder and everything in it,
                        // not only the test directory.
                        Directory.Delete(FileStructure.TempPath, true);
                        return input;
                    }
                    DXMessageBox.Show(this, "Invalid session name.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return string.Empty;
                }
                catch
                {
                    DXMessageBox.Show(this, "Invalid session name.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        private void ChangeSessionComments()
        {
            var result = InputDialog.GetInputFromDialog("Change Comments", "Enter comments for the session",
                SessionComment.Text);
            if (result.Item2 == InputDialog.InputDialogResults.Ok)
            {
                var newComment = result.Item1;
                // An empty entry is ignored, so comments cannot be cleared through this prompt.
                if (newComment != string.Empty)
                {
                    CurrentSession.Comments = newComment;
                    SessionComment.Text = newComment;
                }
            }
        }

        private void ChangeTolerance()
        {
            var result = InputDialog.GetInputFromDialog("Change Tolerance", "Enter a tolerance in mm (>0)",
                CurrentSession.Tolerance.ToString());
            if (result.Item2 == InputDialog.InputDialogResults.Ok)
            {
                var input = result.Item1;
                if (input != string.Empty)
                {
                    var tolerance = 0.0;
                    // Parsing follows the current culture's number format.
                    if (double.TryParse(input, out tolerance))
                    {
                        if (tolerance < 0)
                        {
                            DXMessageBox.Show(this, "Tolerance should not be negative. \n\nAbsolute value was recorded.", "Warning",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            // A negative entry is stored as its absolute value, for example -1.5
                            // becomes 1.5; zero is stored as it is.
                            tolerance = -1 * tolerance;
                            SessionTolerence.Text = tolerance.ToString();
                            CurrentSession.Tolerance = tolerance;
                        }
                        else
                        {
                            SessionTolerence.Text = tolerance.ToString();
                            CurrentSession.Tolerance = tolerance;
                        }
                    }
                    else
                    {
                        // The previous tolerance is kept when the text is not a number.
                        DXMessageBox.Show(this, "Tolerance value should be a number.", "Error", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Confirming an empty entry resets the tolerance to 2.
                    SessionTolerence.Text = "2";
                    CurrentSession.Tolerance = 2;
                }
            }
        }
    }
}
