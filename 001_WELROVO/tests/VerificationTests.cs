/*
 * Unit tests for saving and loading a verification plate file and for Verify, which matches
 * measured samples to the plate's targets by number and compares readings with desired values
 * against a tolerance.
 */
using System;
using System.IO;
using System.Linq;
using WELROVO.Data;
using WELROVO.Enums;
using WELROVO.Models;
using Xunit;

namespace WELROVO.Tests
{
    public class VerificationTests
    {
        /// <summary>
        /// Two targets: number 0 wants (10, 20, 1) and number 1 wants (-5, 0, 2).
        /// </summary>
        private static Verification Plate()
        {
            var verification = new Verification();
            verification.VerificationSamples.Add(new VerificationSample { ReferenceNumber = 0, DesiredA = 10, DesiredB = 20, DesiredC = 1 });
            verification.VerificationSamples.Add(new VerificationSample { ReferenceNumber = 1, DesiredA = -5, DesiredB = 0, DesiredC = 2 });
            return verification;
        }

        private static Sample Measured(int index, double a, double b, double c)
        {
            // These samples belong to no cycle; only the index and the three readings are set.
            return new Sample(null) { Index = index, A = a, B = b, C = c };
        }

        [Fact]
        public void SavedVerificationLoadsBackAsDesiredValues()
        {
            var path = Path.Combine(FileStructure.VerificationsPath, Guid.NewGuid() + ".xml");
            var saved = new Verification("Plate 7", "Plate 7") { Result = 0.25 };
            saved.VerificationSamples.Add(new VerificationSample(1.5, -2.25, 0.75, 4) { OrderId = 3 });
            saved.VerificationSamples.Add(new VerificationSample(9, 8, 7, 6) { OrderId = 1 });
            saved.SaveToFile(path);

            var loaded = new Verification();
            loaded.LoadFromFile(path);
            saved.SaveToFile(path);

            Assert.Equal("Plate 7", loaded.Name);
            Assert.Equal("Plate 7", loaded.ToString());
            Assert.Equal(0.25, loaded.Result);
            // Values given to the constructor come back as the desired values of the loaded
            // sample.
            Assert.Equal(new[] { 1.5, -2.25, 0.75 }, new[] { loaded.VerificationSamples[0].DesiredA, loaded.VerificationSamples[0].DesiredB, loaded.VerificationSamples[0].DesiredC });
            Assert.Equal(new[] { 4, 6 }, loaded.VerificationSamples.Select(s => s.ReferenceNumber));
            // Samples keep their file order; OrderId reads back as stored and does not reorder
            // them.
            Assert.Equal(new[] { 3, 1 }, loaded.VerificationSamples.Select(s => s.OrderId));
        }

        [Fact]
        public void VerifyMatchesTargetsByNumberWithinTheTolerance()
        {
            var verification = Plate();

            // Sample 5 matches no target and is expected to be ignored; sample 1 is off by (0.5,
            // 0.2, 0) and sample 0 by (1, 0, 0).
            var result = verification.Verify(new[] { Measured(1, -4.5, 0.2, 2), Measured(0, 11, 20, 1), Measured(5, 0, 0, 0) }, 1.0);

            Assert.Equal(AnalyzeCode.VerificationSucceeded, result);
            var sample = verification.VerificationSamples[1];
            Assert.True(sample.WasFound);
            Assert.Equal(new[] { -4.5, 0.2, 2 }, new[] { sample.TestedA, sample.TestedB, sample.TestedC });
            Assert.Equal(0.5, sample.DifferenceA, 10);
            Assert.Equal(0.2, sample.DifferenceB, 10);
            // Result equals the largest difference, 1.0, and a difference equal to the tolerance
            // still passes.
            Assert.Equal(1.0, verification.Result, 10);
        }

        [Fact]
        public void VerifyReportsErrorsBeyondTheToleranceMissingTargetsAndNoVerification()
        {
            // Target 1 is off by 1.5 in C, beyond the tolerance of 1.0.
            Assert.Equal(AnalyzeCode.InvalidVerification, Plate().Verify(new[] { Measured(0, 10, 20, 1), Measured(1, -5, 0, 3.5) }, 1.0));
            // Target 0 is 1.5 off in B and target 1 is missing; the out-of-tolerance code is
            // expected to win over the missing one.
            Assert.Equal(AnalyzeCode.InvalidVerification, Plate().Verify(new[] { Measured(0, 10, 18.5, 1) }, 1.0));

            var missing = Plate();
            Assert.Equal(AnalyzeCode.MissingVerificationTargets, missing.Verify(new[] { Measured(0, 10, 20, 1) }, 1.0));
            Assert.False(missing.VerificationSamples[1].WasFound);
            // An unmatched target keeps WasFound false and its tested values at zero.
            Assert.Equal(0, missing.VerificationSamples[1].TestedA);

            // A verification without targets reports NoVerificationFound whatever is measured.
            Assert.Equal(AnalyzeCode.NoVerificationFound, new Verification().Verify(new[] { Measured(0, 10, 20, 1) }, 1.0));
        }
    }
}
