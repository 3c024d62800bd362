/*
 * Checks the run record on its own and through the ranking file: the string round trip, the
 * rejection of short strings, the order List.Sort produces, the 500-entry cap after a run is
 * added, and that an unparsable line is logged and skipped while the other lines still load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TheStrive.DataClasses;
using TheStrive.DataClasses.TraitSystem;
using TheStrive.Helper;
using Xunit;

namespace Tests
{
    /// <summary>Run records, their string form, their order and the ranking file.</summary>
    public class RunRecordTests : EngineTest
    {
        private static readonly Traits Traits = new Traits
        {
            gender = EGender.Female, skinColor = ESkinColor.Black, sexuality = ESexuality.LGBTQ, immigrationBackground = EImmigrationBackground.Immigrant,
        };

        /// <summary>
        /// Every run shares the same four traits and the same time of day, so runs differ only in
        /// name, duration and day.
        /// </summary>
        private static RunDetails Run(string name, float seconds, int day = 1) =>
            new RunDetails(name, seconds, Traits, new DateTime(2026, 12, day, 10, 0, 0));

        [Fact]
        public void ARunSurvivesItsStringForm()
        {
            var run = Run("Ada", 75.25f);

            var back = RunDetails.FromString(run.ToString());

            Assert.Equal("Ada", back._playerName);
            Assert.Equal(75.25f, back._runDuration);
            Assert.Equal(Traits, back._characterTraits);
            Assert.Equal(run._dateTime, back._dateTime);
        }

        [Fact]
        public void TooFewFieldsAreRejected()
        {
            Assert.Throws<ArgumentException>(() => RunDetails.FromString("Ada;12.00"));
            Assert.Throws<ArgumentException>(() => Traits.FromString("Male-White"));
        }

        [Fact]
        public void TheNewestRunComparesFirstThenTheShorterThenTheName()
        {
            var runs = new List<RunDetails> { Run("B", 50, 1), Run("A", 50, 2), Run("C", 40, 2), Run("A", 40, 2) };

            runs.Sort();

            // Both 40 s runs come before the 50 s ones, with A before C between them, and A50 on
            // day 2 precedes B50 on day 1.
            Assert.Equal(new[] { "A40", "C40", "A50", "B50" }, runs.Select(r => r._playerName + r._runDuration));
        }

        [Fact]
        public void TheFileKeepsThe500FastestFastestFirst()
        {
            // Durations run from 510 down to 1 s, so the file starts with 510 runs. Adding 0.5 s
            // makes 511, and the cap keeps 0.5 and 1 to 499 while dropping the eleven runs from
            // 500 to 510.
            RankingDataManager.SaveAllEntries(Enumerable.Range(0, 510).Select(i => Run("R" + i, 510 - i)).ToList());
            RankingDataManager.AddNewEntry(Run("Best", 0.5f));

            var saved = RankingDataManager.ReadAllEntriesSorted();

            Assert.Equal(500, saved.Count);
            Assert.Equal("Best", saved[0]._playerName);
            Assert.Equal(1f, saved[1]._runDuration);
            Assert.Equal(499f, saved[^1]._runDuration);
        }

        [Fact]
        public void ABrokenLineIsLoggedAndSkipped()
        {
            // The file is written as UTF-16 with an unparsable middle line, and Bo's 10 s still
            // sorts ahead of Ada's 20 s.
            File.WriteAllLines(RankingDataManager.FullFilePath, new[] { Run("Ada", 20).ToString(), "broken", Run("Bo", 10).ToString() }, Encoding.Unicode);

            var saved = RankingDataManager.ReadAllEntriesSorted();

            Assert.Equal(new[] { "Bo", "Ada" }, saved.Select(r => r._playerName));
            Assert.True(Logged("does not fit run details scheme"));
        }
    }
}
