using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGC.IO;
using LightJson;
using Stimuli;

namespace Serialization
{
    /// <summary>
    /// The store of shared assessments, one JSON file per name in the data folder's Assessments folder
    /// (the file name is the escaped assessment name). Local assessments live inside their battery.
    /// Returned assessments are the stored instances: callers clone what they edit.
    /// </summary>
    public static class AssessmentSerialization
    {
        private const string ASSESSMENT_DIRECTORY = "Assessments";
        private const string EXTENSION = ".json";

        private static readonly Dictionary<string, AssessmentInfo> loadedAssessments = new Dictionary<string, AssessmentInfo>();
        private static string loadedDirectory;

        private static string Directory
        {
            get
            {
                string directory = DataManagement.PathForDataSubDirectory(ASSESSMENT_DIRECTORY);
                if (directory != loadedDirectory)
                {
                    // The data folder moved (a new user or test folder): forget what was read from the old one.
                    loadedAssessments.Clear();
                    loadedDirectory = directory;
                }

                return directory;
            }
        }

        private static string GetPath(string name) => Path.Combine(Directory, Uri.EscapeDataString(name) + EXTENSION);

        public static AssessmentInfo GetSharedAssessment(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            string path = GetPath(name);
            if (!loadedAssessments.TryGetValue(name, out AssessmentInfo assessment) && File.Exists(path))
            {
                assessment = new AssessmentInfo(JsonReader.Parse(File.ReadAllText(path)), false) { Name = name };
                loadedAssessments[name] = assessment;
            }

            return assessment;
        }

        public static IEnumerable<string> GetSharedAssessmentNames() =>
            System.IO.Directory.GetFiles(Directory, "*" + EXTENSION)
                .Select(x => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(x)))
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .ToList();

        /// <summary>Stores a copy of the assessment under its name.</summary>
        public static SaveDataResult AddSharedAssessment(AssessmentInfo assessment, bool overwrite = false)
        {
            string path = GetPath(assessment.Name);
            bool exists = File.Exists(path);
            if (exists && !overwrite)
            {
                return SaveDataResult.OverwriteQuery;
            }

            AssessmentInfo stored = assessment.Clone();
            File.WriteAllText(path, stored.Serialize().ToString(true));
            loadedAssessments[assessment.Name] = stored;

            return exists ? SaveDataResult.Overwritten : SaveDataResult.SavedNew;
        }

        /// <summary>True if no assessment of that name is stored, or the stored one differs.</summary>
        public static bool HasUnsavedChanges(AssessmentInfo assessment)
        {
            AssessmentInfo stored = GetSharedAssessment(assessment.Name);
            return stored == null || stored.Serialize().ToString(false) != assessment.Serialize().ToString(false);
        }
    }
}
