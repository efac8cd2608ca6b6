/*
 * Unit tests for reading a target relative to its reference points, for the log writer, and for
 * saving and loading a calibration file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalvoMex.WELROVO.Interop;
using WELROVO.Data;
using WELROVO.Models;
using Xunit;
using Sample = CalvoMex.WELROVO.Interop.Sample;

namespace WELROVO.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Only the 3-D position matters to these tests, so both 2-D image points are left at zero.
        /// </summary>
        private static Sample Point(double x, double y, double z)
        {
            return new Sample(new Point2<double>(0, 0), new Point2<double>(0, 0), new Point3<double>(x, y, z));
        }

        [Fact]
        public void ReadingsPlaceTheTargetInTheFrameOfItsReferencePoints()
        {
            // Origin at point 6; A runs along +Y, point 4 lies toward -X, so B runs along -X and
            // C along +Z. The other reference points must not count.
            var reference = new[]
            {
                Point(99, 99, 99), Point(100, 60, 20), Point(99, 99, 99), Point(99, 99, 99),
                Point(90, 53, 20), Point(99, 99, 99), Point(100, 50, 20)
            };
            // The target is read at the midpoint of its two points, (96, 53, 25); from the origin
            // (100, 50, 20) that is (-4, 3, 5), giving A = 3 along +Y, B = 4 along -X and C = 5
            // along +Z.
            var target = new TargetInfo(reference, new[] { Point(95, 52, 25), Point(97, 54, 25) });

            var item = new TargetListItem(2, target);

            Assert.Equal(3, item.A, 10);
            Assert.Equal(4, item.B, 10);
            Assert.Equal(5, item.C, 10);
            // The sticker size is the distance between the two target points: sqrt(2² + 2² + 0²) =
            // sqrt(8).
            Assert.Equal(Math.Sqrt(8), item.StickerSize, 10);
            Assert.Equal(new[] { 2, 3, 4, 5 }, new[] { item.Sample.Index, (int)Math.Round(item.Sample.A), (int)Math.Round(item.Sample.B), (int)Math.Round(item.Sample.C) });
        }

        [Fact]
        public void TargetNotFoundReadsZero()
        {
            // A null target means the target was not found; the item keeps its index and reads
            // zero everywhere.
            var item = new TargetListItem(3, null);

            Assert.Equal(new[] { 0.0, 0, 0 }, new[] { item.A, item.B, item.C });
            Assert.Equal(3, item.Sample.Index);
            Assert.Equal("0", item.Gap);
        }

        [Fact]
        public void LogWritesWarningsAndErrorsAndSkipsInfos()
        {
            var path = Path.Combine(FileStructure.LogPath, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // GUID markers are unique, so text left in the day's log by earlier runs can neither
            // satisfy nor break the assertions.
            var error = Guid.NewGuid().ToString();
            var info = Guid.NewGuid().ToString();

            Logger.Log(error, LogType.Error, new InvalidOperationException("camera fault"));
            Logger.Log(info, LogType.Info);

            var log = File.ReadAllText(path);
            Assert.Contains("Error @ ", log);
            Assert.Contains(error, log);
            Assert.Contains("camera fault", log);
            Assert.DoesNotContain(info, log);
        }

        [Fact]
        public void SavedCalibrationLoadsBackWithItsImages()
        {
            var path = Path.Combine(FileStructure.CalibrationsPath, Guid.NewGuid() + ".xml");
            var saved = new Calibration("CAL_1", new List<string> { "0_Master.png", "0_Slave.png" });
            saved.SaveToFile(path);

            var loaded = new Calibration();
            loaded.LoadFromFile(path);

            // ToString returns the description, which the constructor set to the name.
            Assert.Equal("CAL_1", loaded.ToString());
            Assert.Equal(saved.DateCreated, loaded.DateCreated);
            Assert.Equal(new[] { "0_Master.png", "0_Slave.png" }, loaded.Images);
        }
    }
}
