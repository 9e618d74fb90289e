using System.Collections.Generic;
using Stimuli;

namespace Serialization
{
    /// <summary>
    /// The store of shared assessments, one JSON file per name in the data folder's Assessments folder. Local
    /// assessments live inside their battery. Returned assessments are the stored instances: callers clone what
    /// they edit.
    /// </summary>
    public static class AssessmentSerialization
    {
        private static readonly JsonFileStore<AssessmentInfo> store = new JsonFileStore<AssessmentInfo>("Assessments",
            (json, name, path) => new AssessmentInfo(json, false) { Name = name });

        public static AssessmentInfo GetSharedAssessment(string name) => store.Get(name);

        public static IEnumerable<string> GetSharedAssessmentNames() => store.GetNames();

        /// <summary>Stores a copy of the assessment under its name.</summary>
        public static SaveDataResult AddSharedAssessment(AssessmentInfo assessment, bool overwrite = false)
        {
            bool exists = GetSharedAssessment(assessment.Name) != null;
            if (exists && !overwrite)
            {
                return SaveDataResult.OverwriteQuery;
            }

            AssessmentInfo stored = assessment.Clone();
            store.Save(assessment.Name, stored, stored.Serialize());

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
