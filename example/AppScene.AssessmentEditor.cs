using System;
using System.Collections.Generic;
using System.Reflection;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using Cognitive.DogsAndMonkeys;
using Cognitive.MatrixReasoning;
using Stimuli;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
    public partial class AppScene
    {
        private void BuildAssessmentEditor()
        {
            Transform t = Panel<AssessmentSettingsUI>("AssessmentEditor", "assessmentSettingsUI");
            Button general = Button(t, "General");
            Button stimuli = Button(t, "Stimuli");
            Button transforms = Button(t, "Transforms");
            Button algorithm = Button(t, "Algorithm");
            ModePanelManager tabs = Add<ModePanelManager>(t, "Tabs");
            AsssessmentStimuliSettingsPanel stimulusPanel = SettingsTab<AsssessmentStimuliSettingsPanel>(tabs.transform, "StimuliTab");
            Wire(stimulusPanel, ("stimuliDropdown", Add<Dropdown>(stimulusPanel.transform, "Stimulus")));

            Wire(t.GetComponent<AssessmentSettingsUI>(),
                ("assessmentPanelManager", tabs),
                ("generalSettingsPanel", SettingsTab<AsssessmentSettingsPanel>(tabs.transform, "GeneralTab")),
                ("stimulusSettingsPanel", stimulusPanel),
                ("transformsSettingsPanel", SettingsTab<AsssessmentSettingsPanel>(tabs.transform, "TransformsTab")),
                ("algorithmSettingsPanel", SettingsTab<AsssessmentSettingsPanel>(tabs.transform, "AlgorithmTab")),
                ("generalSettingsButton", general),
                ("stimulusSettingsButton", stimuli),
                ("transformsSettingsButton", transforms),
                ("algorithmSettingsButton", algorithm),
                ("saveButton", Button(t, "Save")),
                ("runButton", Button(t, "Run")),
                ("visualizeButton", Button(t, "Visualize")),
                ("exportButton", Button(t, "Export")),
                ("cancelButton", Button(t, "Done")),
                ("propertyGroup", Prefab<PropertyGroupContainer>("PropertyGroup")),
                ("nestedPropertyGroup", Prefab<PropertyGroupContainer>("NestedPropertyGroup")),
                ("flatPropertyGroup", Prefab<PropertyGroupContainer>("FlatPropertyGroup")),
                ("nestedPropertyListItem", Prefab<PropertyListItemContainer>("PropertyListItem")));
        }

        private static T SettingsTab<T>(Transform tabs, string name) where T : AsssessmentSettingsPanel
        {
            T tab = Add<T>(tabs, name);
            Wire(tab, ("widgetArea", Child(tab.transform, "Widgets").transform));
            return tab;
        }
    }
}
