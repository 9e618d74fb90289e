using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

        [PropertyGroupTitle("Task")]
        [AppendSelection(typeof(FourInterval), typeof(FourIntervalChoice), typeof(ThreeInterval), typeof(CRMGrid), typeof(DSITask))]
        public ITaskConfiguration TaskConfiguration { get; set; }

        [AppendSelection(typeof(StimulusCollection))]
        public StimulusCollection StimulusCollection { get; set; } = new StimulusCollection();

        /// <summary>The algorithm the assessment adapts with; a new assessment gets the first choice.</summary>
        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ConstantStimulusAlgorithm))]
        public IAlgorithm Algorithm { get; set; }

        [AppendSelection(typeof(TestingFeatures))]
        public ITestingFeatures TestingFeatures { get; set; }

        public TaskType TaskType => TaskConfiguration.GetTaskType();

        /// <summary>Holds an empty stimulus collection; BuildPartialPropertyGroup fills in the rest.</summary>
        public AssessmentInfo() { }

        /// <summary>standard: a read-only assessment shipped with the app.</summary>
        public AssessmentInfo(JsonObject data, bool standard)
        {
            Name = data["Name"];
            PropertyTree.ReadMembers(this, data);
        }

        void IPropertyGroup.SetParent(IPropertyGroup parent) { }

        public JsonObject Serialize()
        {
            JsonObject data = new JsonObject();
            data["Name"] = Name;
            PropertyTree.WriteMembers(this, data);
            return data;
        }

        public AssessmentInfo Clone() => new AssessmentInfo(Serialize(), false);

        /// <summary>Regulated if the collection's transforms set the level, or every stimulus does.</summary>
        public bool HasLevelRegulation() =>
            StimulusCollection == null ||
            (StimulusCollection.TransformCollection?.HasLevelRegulation() ?? false) ||
            (StimulusCollection.Stimuli.Count > 0 && StimulusCollection.Stimuli.All(x => x.HasLevelRegulation()));

        public bool GetHasRequiredModules() => StimulusCollection?.Stimuli.All(x => x.GetHasRequiredModules()) ?? true;

        /// <summary>The current values of the algorithm-controlled settings, for display while testing.</summary>
        public string GetControlledParameterDisplay() =>
            string.Join("\n", GetControlledValues().Select(x => $"{x.path}: {x.value:0.###}"));

        /// <summary>The current values of the algorithm-controlled settings, for the trial log.</summary>
        public JsonObject GetLoggedParameters()
        {
            JsonObject data = new JsonObject();
            foreach ((string path, double value) in GetControlledValues())
            {
                data[path] = value;
            }

            return data;
        }

        private IEnumerable<(string path, double value)> GetControlledValues()
        {
            foreach ((IPropertyGroup group, string path) in PropertyTree.Walk(this, ""))
            {
                switch (group)
                {
                    case ControlledDoubleProperty controlled:
                        yield return (path.TrimStart('.'), controlled.GetValue(true));
                        break;
                    case ControlledSimpleDoubleProperty controlled:
                        yield return (path.TrimStart('.'), controlled.GetValue());
                        break;
                    case ControlledSimpleIntProperty controlled:
                        yield return (path.TrimStart('.'), controlled.GetValue());
                        break;
                }
            }
        }
    }

    public static class PropertyGroupExtensions
    {
        /// <summary>
        /// Before a run: every field bound to a variable key takes that variable's value from the
        /// battery's context (fields whose variable is not set keep their own value).
        /// </summary>
        public static void InitializeParameters(this IPropertyGroup propertyGroup, GlobalRuntimeContext context)
        {
            MethodInfo getVariable = typeof(GlobalRuntimeContext).GetMethod(nameof(GlobalRuntimeContext.GetVariable));
            foreach (IPropertyGroup group in PropertyTree.GetSubtree(propertyGroup))
            {
                PropertyTree.Layout layout = PropertyTree.GetLayout(group.GetType());
                foreach ((PropertyInfo keyProperty, string fieldKey) in layout.InputKeys)
                {
                    string key = (string)keyProperty.GetValue(group);
                    PropertyInfo field = layout.InputFields.FirstOrDefault(x => x.key == fieldKey).property;
                    if (field != null && !string.IsNullOrWhiteSpace(key) && context.VariableExists(key))
                    {
                        field.SetValue(group, getVariable.MakeGenericMethod(field.PropertyType).Invoke(context, new object[] { key }));
                    }
                }
            }
        }

        /// <summary>
        /// Fills a new group with its default field values and, for every single selection, its first
        /// choice, all the way down. Lists start empty.
        /// </summary>
        public static void BuildPartialPropertyGroup(IPropertyGroup propertyGroup) => PropertyTree.Build(propertyGroup);
    }

    public static class AssessmentExtensions
    {
        /// <summary>
        /// Records the variables the assessment writes (named output keys; blank ones are not written) and
        /// reads (fields bound to a variable key), with the global and extern variables of its step scripts,
        /// which are parsed here (ScriptParsingException). Walked like a battery stage, last effect first: the
        /// outputs satisfy what later stages need, then the inputs become needs of earlier stages.
        /// A bound field whose key is blank throws KeyEmptyException; a type clash KeyMismatchException.
        /// </summary>
        public static void ExtractVariables(AssessmentInfo assessment, InputRectificationContainer rectifier)
        {
            var nodes = PropertyTree.Walk(assessment, assessment.Name ?? "").ToList();
            var stepScripts = new Dictionary<IPropertyGroup, Script>();

            foreach ((IPropertyGroup group, string path) in nodes)
            {
                PropertyTree.Layout layout = PropertyTree.GetLayout(group.GetType());
                foreach ((PropertyInfo keyProperty, string fieldKey) in layout.OutputKeys)
                {
                    string key = (string)keyProperty.GetValue(group);
                    PropertyInfo field = layout.OutputFields.FirstOrDefault(x => x.key == fieldKey).property;
                    if (field != null && !string.IsNullOrWhiteSpace(key))
                    {
                        rectifier.unsatisfiedVariables.Remove(key);
                        CheckOrRecordType(key, field.PropertyType, path, rectifier);
                    }
                }

                stepScripts[group] = ScriptedSteps.Parse(group);
                foreach (KeyInfo declaration in stepScripts[group]?.GetDeclarations() ?? Enumerable.Empty<KeyInfo>())
                {
                    rectifier.unsatisfiedVariables.Remove(declaration.key);
                    CheckOrRecordType(declaration.key, declaration.valueType, $"{path}.Script", rectifier);
                }
            }

            foreach ((IPropertyGroup group, string path) in nodes)
            {
                PropertyTree.Layout layout = PropertyTree.GetLayout(group.GetType());
                foreach ((PropertyInfo keyProperty, string fieldKey) in layout.InputKeys)
                {
                    string key = (string)keyProperty.GetValue(group);
                    PropertyInfo field = layout.InputFields.FirstOrDefault(x => x.key == fieldKey).property;
                    if (field == null || key == null)
                    {
                        continue;
                    }

                    string fieldPath = $"{path}.{fieldKey}";
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        throw new KeyEmptyException(fieldPath);
                    }

                    if (!rectifier.unsatisfiedVariables.Contains(key))
                    {
                        rectifier.unsatisfiedVariables.Add(key);
                    }
                    CheckOrRecordType(key, field.PropertyType, fieldPath, rectifier);
                }

                foreach (KeyInfo dependency in stepScripts[group]?.GetDependencies() ?? Enumerable.Empty<KeyInfo>())
                {
                    if (!rectifier.unsatisfiedVariables.Contains(dependency.key))
                    {
                        rectifier.unsatisfiedVariables.Add(dependency.key);
                    }
                    CheckOrRecordType(dependency.key, dependency.valueType, $"{path}.Script", rectifier);
                }
            }
        }

        private static void CheckOrRecordType(string key, Type valueType, string path, InputRectificationContainer rectifier)
        {
            if (!rectifier.typeMapping.TryGetValue(key, out KeyInfo existing))
            {
                rectifier.typeMapping.Add(key, new KeyInfo(key, valueType));
            }
            else if (existing.valueType != valueType)
            {
                throw new KeyMismatchException(key, path, valueType, existing.valueType,
                    $"Variable {key} of type {valueType.Name} mismatched existing variable of type {existing.valueType.Name}");
            }
        }
    }
}

namespace Stimuli.Elements { }
