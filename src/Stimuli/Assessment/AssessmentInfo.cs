using System;
using System.Linq;
using BGC.Scripting;
using LightJson;
using Stimuli.Algorithms;
using Stimuli.DichoticSentences;
using UnityEngine;

namespace Stimuli
{
    /// <summary>One assessment: its task, stimuli, algorithm and testing features.</summary>
    public class AssessmentInfo : IPropertyGroup
    {
        public string Name { get; set; }

        [AppendSelection(typeof(FourInterval), typeof(FourIntervalChoice), typeof(ThreeInterval), typeof(CRMGrid), typeof(DSITask))]
        public ITaskConfiguration TaskConfiguration { get; set; }

        [AppendSelection(typeof(StimulusCollection))]
        public StimulusCollection StimulusCollection { get; set; }

        public IAlgorithm Algorithm { get; set; }

        [AppendSelection(typeof(TestingFeatures))]
        public ITestingFeatures TestingFeatures { get; set; }

        public TaskType TaskType => TaskConfiguration.GetTaskType();

        public AssessmentInfo() { }

        /// <summary>standard: a read-only assessment shipped with the app.</summary>
        public AssessmentInfo(JsonObject data, bool standard) =>
            throw new NotImplementedException("waits for: assessment framework");

        void IPropertyGroup.SetParent(IPropertyGroup parent) { }

        public JsonObject Serialize() => throw new NotImplementedException("waits for: assessment framework");

        public AssessmentInfo Clone() => new AssessmentInfo(Serialize(), false);

        /// <summary>Regulated if the collection's transforms set the level, or every stimulus does.</summary>
        public bool HasLevelRegulation() =>
            StimulusCollection.TransformCollection.HasLevelRegulation() ||
            (StimulusCollection.Stimuli.Count > 0 && StimulusCollection.Stimuli.All(x => x.HasLevelRegulation()));

        public bool GetHasRequiredModules() => StimulusCollection.Stimuli.All(x => x.GetHasRequiredModules());

        /// <summary>The current values of the algorithm-controlled settings, for display while testing.</summary>
        public string GetControlledParameterDisplay() => throw new NotImplementedException("waits for: algorithms");

        /// <summary>The current values of the algorithm-controlled settings, for the trial log.</summary>
        public JsonObject GetLoggedParameters() => throw new NotImplementedException("waits for: algorithms");
    }

    public static class PropertyGroupExtensions
    {
        /// <summary>Binds script variables and algorithm templates before a run.</summary>
        public static void InitializeParameters(this IPropertyGroup propertyGroup, GlobalRuntimeContext context) =>
            throw new NotImplementedException("waits for: assessment framework");

        /// <summary>Fills a new group with its default children and field values.</summary>
        public static void BuildPartialPropertyGroup(IPropertyGroup propertyGroup) =>
            throw new NotImplementedException("waits for: assessment framework");
    }

    public static class AssessmentExtensions
    {
        /// <summary>Records the variables the assessment writes (output keys) and reads (script-bound fields).</summary>
        public static void ExtractVariables(AssessmentInfo assessment, InputRectificationContainer rectifier) =>
            throw new NotImplementedException("waits for: assessment framework");
    }

    /// <summary>Builds the editor widgets of property groups from their display attributes.</summary>
    public static class StimulusView
    {
        private static Func<PropertyGroupContainer> propertyGroupFactory;
        private static Func<PropertyGroupContainer> nestedPropertyGroupFactory;
        private static Func<PropertyGroupContainer> flatPropertyGroupFactory;
        private static Func<PropertyListItemContainer> propertyListItemFactory;

        public static void InitializeStimulusView(
            Func<PropertyGroupContainer> propertyGroupFactory,
            Func<PropertyGroupContainer> nestedPropertyGroupFactory,
            Func<PropertyGroupContainer> flatPropertyGroupFactory,
            Func<PropertyListItemContainer> propertyListItemFactory)
        {
            StimulusView.propertyGroupFactory = propertyGroupFactory;
            StimulusView.nestedPropertyGroupFactory = nestedPropertyGroupFactory;
            StimulusView.flatPropertyGroupFactory = flatPropertyGroupFactory;
            StimulusView.propertyListItemFactory = propertyListItemFactory;
        }

        public static void VisualizeTask(AssessmentInfo assessment, Transform container) =>
            throw new NotImplementedException("waits for: assessment editor");

        public static void VisualizeStimulus(StimulusCollection stimulusCollection, int index, Transform container) =>
            throw new NotImplementedException("waits for: assessment editor");

        public static void VisualizeTransforms(StimulusCollection stimulusCollection, Transform container) =>
            throw new NotImplementedException("waits for: assessment editor");

        public static void VisualizeAlgorithm(IAlgorithm algorithm, Transform container) =>
            throw new NotImplementedException("waits for: assessment editor");
    }

    /// <summary>Editor prefab part holding one property group.</summary>
    public class PropertyGroupContainer : MonoBehaviour { }

    /// <summary>Editor prefab part holding one item of a property list.</summary>
    public class PropertyListItemContainer : MonoBehaviour { }
}

namespace Stimuli.Elements { }
