using BGC.UI.Panels;
using Stimuli;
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
            Dropdown stimulusDropdown = Add<Dropdown>(stimulusPanel.transform, "Stimulus");
            stimulusDropdown.transform.SetSiblingIndex(0);
            Wire(stimulusPanel, ("stimuliDropdown", stimulusDropdown));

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
                ("propertyGroup", GroupPrefab("PropertyGroup", false)),
                ("nestedPropertyGroup", GroupPrefab("NestedPropertyGroup", true)),
                ("flatPropertyGroup", GroupPrefab("FlatPropertyGroup", false)),
                ("nestedPropertyListItem", ListItemPrefab()));
        }

        /// <summary>Title, an optional choice dropdown (hidden until used), the widget area and hidden widget templates.</summary>
        private static GameObject GroupPrefab(string name, bool choice)
        {
            GameObject prefab = PlayerLoop.NewPrefab(name);
            Transform t = prefab.transform;
            Text title = Add<Text>(t, "Title");
            Dropdown dropdown = choice ? Add<Dropdown>(t, "Choice") : null;
            dropdown?.gameObject.SetActive(false);
            GameObject widgets = Child(t, "Widgets");
            Transform templates = Child(t, "Templates").transform;
            templates.gameObject.SetActive(false);
            Wire(prefab.AddComponent<PropertyGroupContainer>(),
                ("title", title),
                ("choiceDropdown", dropdown),
                ("widgetArea", widgets.transform),
                ("labelTemplate", Add<Text>(templates, "Label")),
                ("inputFieldTemplate", Add<InputField>(templates, "InputField")),
                ("toggleTemplate", Add<Toggle>(templates, "Toggle")),
                ("dropdownTemplate", Add<Dropdown>(templates, "Dropdown")),
                ("buttonTemplate", Button(templates, "Button")));
            return prefab;
        }

        /// <summary>A group with a Remove button after its title.</summary>
        private static GameObject ListItemPrefab()
        {
            GameObject prefab = GroupPrefab("PropertyListItem", false);
            Button remove = Button(prefab.transform, "Remove");
            remove.transform.SetSiblingIndex(1);
            Wire(prefab.AddComponent<PropertyListItemContainer>(),
                ("group", prefab.GetComponent<PropertyGroupContainer>()),
                ("removeButton", remove));
            return prefab;
        }

        private static T SettingsTab<T>(Transform tabs, string name) where T : AsssessmentSettingsPanel
        {
            T tab = Add<T>(tabs, name);
            Wire(tab, ("widgetArea", Child(tab.transform, "Widgets").transform));
            return tab;
        }
    }
}
