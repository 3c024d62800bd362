/*
 * Stores finished runs as a ranking in a text file under Unity's persistent data path, one
 * RunDetails string per line in UTF-16. Adding an entry reads the whole file, appends the run,
 * sorts by duration and then by date, keeps at most 500 entries and rewrites the file. Because
 * every write goes through that step, the file stays sorted and capped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JetBrains.Annotations;
using TheStrive.DataClasses;
using UnityEngine;

namespace TheStrive.Helper {
    public static class RankingDataManager {
        private const int MAX_NUMBER_OF_ENTRIES = 500;
        private const string FILE_PATH = "Ranking.data";

        public static string FullFilePath => Application.persistentDataPath + "/" + FILE_PATH;

        private static bool DoesFileExist => File.Exists(FullFilePath);

        public static void AddNewEntry(RunDetails runDetails){
            var tempDetails = ReadAllEntries();
            tempDetails.Add(runDetails);
            SaveAllEntries(tempDetails);
        }
        
        public static void SaveAllEntries([NotNull] List<RunDetails> runDetails) {
            // Sorting happens in place on the caller's list before trimming, so the shortest runs
            // are kept. Example: with 501 entries, the slowest is dropped, or, on equal duration,
            // the one with the later date.
            SortRunDetails(runDetails);
            
            // only save the fastest max run details
            if (runDetails.Count > MAX_NUMBER_OF_ENTRIES) {
                runDetails = runDetails.GetRange(0, MAX_NUMBER_OF_ENTRIES);
            }
            
            // Encoding.Unicode must match the encoding used in ReadAllEntries, otherwise the saved
            // lines would not decode on the next read.
            File.WriteAllLines(FullFilePath, GetLinesFromRunDetails(runDetails.ToArray()), Encoding.Unicode);
        }

        public static List<RunDetails> ReadAllEntries() {
            // A missing file reads as an empty ranking, so the first AddNewEntry creates the file
            // with one line.
            if (!DoesFileExist) {
                return new List<RunDetails>();
            }
            
            return GetRunDetailsFromLines(File.ReadAllLines(FullFilePath, Encoding.Unicode));
        }

        public static List<RunDetails> ReadAllEntriesSorted() {
            return SortRunDetails(ReadAllEntries());
        }

        private static List<RunDetails> GetRunDetailsFromLines(string[] lines) {
            var details = new List<RunDetails>();

            foreach (var line in lines) {
                // A line that fails to parse is logged and skipped instead of aborting the whole
                // read.
                try {
                    details.Add(RunDetails.FromString(line));
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }
            
            return details;
        }

        private static List<RunDetails> SortRunDetails(List<RunDetails> runDetails) {
            runDetails.Sort(delegate(RunDetails details1, RunDetails details2) {
                var compResult = details1._runDuration.CompareTo(details2._runDuration);
                if (compResult != 0) {
                    return compResult;
                }

                return details1._dateTime.CompareTo(details2._dateTime);
            });

            return runDetails;
        }
        
        private static string[] GetLinesFromRunDetails(RunDetails[] runDetailsArray) {
            var lines = new string[runDetailsArray.Length];
            for (int i = 0; i < lines.Length; i++) {
                lines[i] = runDetailsArray[i].ToString();
            }
            
            return lines;
        }
    }
}
