/*
 * Integration tests that create real session folders and XML files through
 * SessionViewModel.StartSession. They then check the folder layout, the backup copies and a full
 * save-and-read round trip with verification data. Renaming and the reading of missing XML
 * attributes are also tested.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WELROVO.Data;
using WELROVO.Enums;
using WELROVO.Models;
using WELROVO.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELROVO.Tests
{
    public class SessionTests
    {
        private static Session NewSession(bool needsVerification = false)
        {
            // A GUID in the name keeps each session folder distinct, so tests never see each
            // other's files.
            var session = new Session("SES_" + Guid.NewGuid().ToString("N"), SessionType.Measurement)
            {
                NeedsVerification = needsVerification,
                Tolerance = 1.5,
                Comments = "left side"
            };
            // Only two locations and two cycles are given; the tests expect the verification
            // location and cycle to be added by starting or saving the session.
            session.LocationNames = new[] { "Hood", "Door" }.ToList();
            session.CycleNames = new[] { "Initial", "Cycle 1" }.ToList();
            // StartSession returns the session after creating its folders and first XML file,
            // which every test here relies on.
            return SessionViewModel.StartSession(session);
        }

        private static Session ReadBack(Session session)
        {
            // The session XML lives in the session folder under the session name; a fresh
            // XmlSerializer reads it, so no in-memory object is shared with the written session.
            using (var reader = new StreamReader(Path.Combine(session.SessionPath, session.Name + ".xml")))
                return (Session)new XmlSerializer(typeof(Session)).Deserialize(reader);
        }

        [Fact]
        public void StartSessionBuildsFoldersLocationsCyclesAndTheVerificationLocation()
        {
            var session = NewSession(needsVerification: true);

            // With NeedsVerification set, the verification location is appended after the user's
            // locations.
            Assert.Equal(new[] { "Hood", "Door", Session.VerifLocName }, session.Locations.Select(l => l.Name));
            Assert.Equal(new[] { "Initial", "Cycle 1" }, session.Locations[0].Cycles.Select(c => c.Name));
            // Only the first cycle of each location is a reference cycle.
            Assert.Equal(new[] { true, false }, session.Locations[1].Cycles.Select(c => c.IsReference));
            // The verification location holds a single cycle, marked as verification and not as
            // reference.
            var verificationCycle = Assert.Single(session.Locations[2].Cycles);
            Assert.True(verificationCycle.IsVerification);
            Assert.False(verificationCycle.IsReference);
            Assert.True(Directory.Exists(Path.Combine(session.SessionPath, "Door", "Cycle 1")));
            Assert.True(File.Exists(Path.Combine(session.SessionPath, session.Name + ".xml")));
        }

        [Fact]
        public void EverySaveOfANewSessionCopiesItsXmlIntoBackupXml()
        {
            var session = NewSession();
            var backupPath = Path.Combine(session.SessionPath, "BackupXml");
            // StartSession has already saved once, so the backup folder is expected to hold at
            // least one copy before this save.
            var saved = Directory.GetFiles(backupPath).Length;

            session.SaveSessionData();

            Assert.NotEqual(0, saved);
            Assert.Equal(saved + 1, Directory.GetFiles(backupPath).Length);
            Assert.Equal(File.ReadAllText(Path.Combine(session.SessionPath, session.Name + ".xml")),
                File.ReadAllText(Path.Combine(backupPath, "SessionVM_" + session.Name + "_" + (saved + 1) + ".xml")));
        }

        [Fact]
        public void SavedSessionReadsBackWhole()
        {
            var session = NewSession(needsVerification: true);
            var cycle = session.Locations[1].Cycles[1];
            // The second sample leaves B, C, Gap and Flush at zero, and 2.0 / 3 checks that
            // doubles survive the round trip exactly.
            cycle.Samples.Add(new Sample(cycle) { Index = 0, A = 1.25, B = -0.5, C = 2.0 / 3, Gap = 3.1, Flush = 0.4, GapR = "A", FlushR = "C" });
            cycle.Samples.Add(new Sample(cycle) { Index = 1, A = 7, GapR = "B", FlushR = "B" });
            session.CycleIndex = 1;
            session.LocationIndex = 1;
            session.SaveSessionData();

            var read = ReadBack(session);

            Assert.Equal(session.Name, read.Name);
            Assert.Equal("left side", read.Comments);
            Assert.Equal(1.5, read.Tolerance);
            Assert.Equal(1, read.CycleIndex);
            Assert.Equal(1, read.LocationIndex);
            Assert.True(read.NeedsVerification);
            Assert.Equal(new[] { "Hood", "Door", Session.VerifLocName }, read.LocationNames);
            // Cycle names read back with the verification cycle name appended, though only two
            // names were set.
            Assert.Equal(new[] { "Initial", "Cycle 1", Session.VerifCycleName }, read.CycleNames);
            // Two cycles in each user location and one in the verification location.
            Assert.Equal(new[] { 2, 2, 1 }, read.Locations.Select(l => l.Cycles.Count));
            Assert.True(read.Locations[2].Cycles[0].IsVerification);
            Assert.Equal(new[] { true, false }, read.Locations[1].Cycles.Select(c => c.IsReference));
            var samples = read.Locations[1].Cycles[1].Samples;
            // Each read sample points back to the very cycle that holds it.
            Assert.Same(read.Locations[1].Cycles[1], samples[0].Cycle);
            Assert.Equal(new[] { 0, 1 }, samples.Select(s => s.Index));
            Assert.Equal(new[] { 1.25, -0.5, 2.0 / 3, 3.1, 0.4 }, new[] { samples[0].A, samples[0].B, samples[0].C, samples[0].Gap, samples[0].Flush });
            Assert.Equal(new[] { "A", "C", "B", "B" }, new[] { samples[0].GapR, samples[0].FlushR, samples[1].GapR, samples[1].FlushR });
            // A cycle without samples reads back as an empty list.
            Assert.Empty(read.Locations[0].Cycles[1].Samples);
        }

        [Fact]
        public void VerifiedSessionReadsBackItsVerificationSamplesInOrder()
        {
            var session = NewSession();
            session.IsVerified = true;
            // The result is stored as the enum member's name string.
            session.VerificationResult = AnalyzeCode.MissingVerificationTargets.ToString();
            session.Verification = new Verification("Plate 7", "Plate 7");
            // The constructor takes three values and then the reference number; OrderId is set
            // separately.
            session.Verification.VerificationSamples.Add(new VerificationSample(0.5, 1, 1.5, 3) { OrderId = 2 });
            session.Verification.VerificationSamples.Add(new VerificationSample(0, 0, 0, 4) { OrderId = 5 });
            session.SaveSessionData();

            var read = ReadBack(session);

            Assert.Equal("MissingVerificationTargets", read.VerificationResult);
            Assert.Equal(new[] { 2, 5 }, read.Verification.VerificationSamples.Select(s => s.OrderId));
            Assert.Equal(new[] { 3, 4 }, read.Verification.VerificationSamples.Select(s => s.ReferenceNumber));
            // The first sample, with nonzero values, is expected to read as found and the all-zero
            // one as not found.
            Assert.Equal(new[] { true, false }, read.Verification.VerificationSamples.Select(s => s.WasFound));
            Assert.Equal(1.5, read.Verification.VerificationSamples[0].TestedC);
        }

        [Fact]
        public void RenameMovesFolderImageAndXml()
        {
            var session = NewSession();
            FileStructure.CurrentSessionPath = session.SessionPath;
            var oldName = session.Name;
            session.ImagePath = Path.Combine(session.SessionPath, oldName + ".png");
            File.WriteAllText(session.ImagePath, "image");
            var newName = oldName + "_renamed";

            // Renaming moves the whole session folder, renames the image and XML inside it, and
            // updates SessionPath and ImagePath to the new folder.
            session.RenameSession(newName);

            var folder = Path.Combine(FileStructure.BaseSessionsPath, newName);
            Assert.False(Directory.Exists(Path.Combine(FileStructure.BaseSessionsPath, oldName)));
            Assert.Equal(folder, session.SessionPath);
            Assert.True(File.Exists(Path.Combine(folder, newName + ".png")));
            Assert.Equal(Path.Combine(folder, newName + ".png"), session.ImagePath);
            // No XML under the old name may remain in the new folder.
            Assert.False(File.Exists(Path.Combine(folder, oldName + ".xml")));
            Assert.Equal(newName, ReadBack(session).Name);
            Assert.True(Directory.Exists(Path.Combine(folder, "Hood", "Initial")));
        }

        [Fact]
        public void MissingAttributeReadsAsTheTypesDefault()
        {
            using (var reader = XmlReader.Create(new StringReader("<Cycle Name=\"Initial\" Type=\"TuneUp\" Tolerance=\"2.5\" />")))
            {
                // MoveToContent puts the reader on the Cycle element so its attributes can be
                // read.
                reader.MoveToContent();

                // Missing attributes give the type's default: 0 for int, false for bool and null
                // for string.
                Assert.Equal(0, FileStructure.GetAttributeSafe(reader, "count", typeof(int)));
                Assert.Equal(false, FileStructure.GetAttributeSafe(reader, "IsReference", typeof(bool)));
                Assert.Null(FileStructure.GetAttributeSafe(reader, "Comments", typeof(string)));
                Assert.Equal("Initial", FileStructure.GetAttributeSafe(reader, "Name", typeof(string)));
                // Present values are converted to the requested type: an enum from its member
                // name, a double from its text.
                Assert.Equal(SessionType.TuneUp, FileStructure.GetAttributeSafe(reader, "Type", typeof(SessionType)));
                Assert.Equal(2.5, FileStructure.GetAttributeSafe(reader, "Tolerance", typeof(double)));
            }
        }
    }
}
