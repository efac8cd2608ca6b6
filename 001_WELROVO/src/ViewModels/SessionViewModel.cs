using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using CalvoMex.MVVM;
using WELROVO.CustomDialogs;
using WELROVO.Data;
using WELROVO.Enums;
using WELROVO.Models;

namespace WELROVO.ViewModels
{
    /// <summary>
    /// Creates sessions and makes them current on the capture screen.
    /// </summary>
    public class SessionViewModel : BindableBase
    {
        private readonly MainViewModel _mainVM;

        public SessionViewModel(MainViewModel mainVM)
        {
            _mainVM = mainVM;
        }

        /// <summary>
        /// Opens the session screen with the calibrations and verifications saved on disk and the
        /// shipped templates, a measurement and the first templates selected. Done makes the new
        /// session current; Cancel changes nothing.
        /// </summary>
        public void CreateSession()
        {
            var templates = XDocument.Load(FileStructure.TemplatesFile).Root;
            var locationsTemplates = templates.Elements("LocationsTemplate")
                .Select(t => new LocationsTemplate((string)t.Attribute("Name"), t.Elements("Location").Select(l => l.Value).ToList())).ToList();
            var cycleTemplates = templates.Elements("CycleTemplate")
                .Select(t => new CycleTemplate((string)t.Attribute("Name"), t.Elements("Cycle").Select(c => new Cycle { Name = c.Value }).ToList())).ToList();
            var calibrations = Directory.GetFiles(FileStructure.CalibrationsPath, "*.xml").Select(file =>
            {
                var calibration = new Calibration();
                calibration.LoadFromFile(file);
                return calibration;
            }).ToList();
            var verifications = Directory.GetFiles(FileStructure.VerificationsPath, "*.xml").Select(file =>
            {
                var verification = new Verification();
                verification.LoadFromFile(file);
                return verification;
            }).ToList();

            var session = new Session(Session.DefaultNamePrefix + DateTime.Now.ToString(FileStructure.SessionNameSuffix), SessionType.Measurement);
            var dialog = new CreateSessionDialog(session, calibrations, verifications, locationsTemplates, cycleTemplates) { Owner = Application.Current.MainWindow };
            dialog.SessionTypeComboBox.SelectedIndex = 0;
            dialog.SessionLocationsComboBox.SelectedIndex = 0;
            dialog.SessionCyclesComboBox.SelectedIndex = 0;
            dialog.ShowDialog();
            if (dialog.FinishedEditing)
            {
                _mainVM.CaptureVM.CurrentSession = StartSession(dialog.CurrentSession);
            }
        }

        /// <summary>
        /// Creates the session's folder, one location per location name with one cycle per cycle
        /// name (the first cycle is the initial, reference cycle), the verification location when
        /// the session needs verification, and saves the session's XML.
        /// </summary>
        public static Session StartSession(Session session)
        {
            session.SessionPath = Directory.CreateDirectory(Path.Combine(FileStructure.BaseSessionsPath, session.Name)).FullName;
            if (session.NeedsVerification && !session.LocationNames.Contains(Session.VerifLocName))
            {
                session.LocationNames.Add(Session.VerifLocName);
            }
            var cycleNames = session.CycleNames.ToList();
            foreach (var locationName in session.LocationNames.ToList())
            {
                var location = new Location(session, locationName);
                if (locationName == Session.VerifLocName)
                {
                    new Cycle(location, Session.VerifCycleName, string.Empty, DateTime.Now, false) { IsVerification = true };
                    continue;
                }
                for (var i = 0; i < cycleNames.Count; i++)
                {
                    new Cycle(location, cycleNames[i], string.Empty, DateTime.Now, i == 0);
                }
            }
            session.SaveSessionData();
            return session;
        }
    }
}
