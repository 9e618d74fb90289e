using System;
using System.Collections.Generic;
using Stimuli;

namespace Serialization
{
    /// <summary>
    /// The store of shared assessments, one per name. Local assessments live inside their battery.
    /// </summary>
    public static class AssessmentSerialization
    {
        public static AssessmentInfo GetSharedAssessment(string name)
        {
            throw new NotImplementedException("waits for: assessment store");
        }

        public static IEnumerable<string> GetSharedAssessmentNames()
        {
            throw new NotImplementedException("waits for: assessment store");
        }

        public static SaveDataResult AddSharedAssessment(AssessmentInfo assessment, bool overwrite = false)
        {
            throw new NotImplementedException("waits for: assessment store");
        }

        public static bool HasUnsavedChanges(AssessmentInfo assessment)
        {
            throw new NotImplementedException("waits for: assessment store");
        }
    }
}
