using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Example
{
    public partial class AppScene
    {
        /// <summary>The stage list is a scroll view (ScrollRect/Viewport/Content) as the stage buttons expect.</summary>
        private void BuildBatteryEditor()
        {
            Transform t = Panel<BatteryCustomizationUI>("BatteryEditor", "batteryCustomizationUI");
            ScrollRect scroll = Add<ScrollRect>(t, "Stages");
            Transform viewport = Child(scroll.transform, "Viewport").transform;
            scroll.viewport = (RectTransform)viewport;
            GameObject content = Child(viewport, "Content");
            content.AddComponent<VerticalLayoutGroup>();

            GameObject stageButton = PlayerLoop.NewPrefab("StageButton");
            Add<Text>(stageButton.transform, "Label");
            stageButton.AddComponent<Image>();
            stageButton.AddComponent<Button>();
            stageButton.AddComponent<TaskViewButtonControl>();

            Wire(t.GetComponent<BatteryCustomizationUI>(),
                ("batteryNameInputField", Add<InputField>(t, "BatteryName")),
                ("batteryDescriptionInputField", Add<InputField>(t, "Description")),
                ("batteryStageScrollArea", content),
                ("infoPanelControl", InfoPanel(t)),
                ("addSpecialPanelControl", BuildAddStagePanel(t)),
                ("moveUpButton", Button(t, "Move Up")),
                ("removeButton", Button(t, "Remove")),
                ("moveDownButton", Button(t, "Move Down")),
                ("addSpecialButton", Button(t, "Add Stage")),
                ("testStageButton", Button(t, "Test Stage")),
                ("editStageButton", Button(t, "Edit Stage")),
                ("saveButton", Button(t, "Save")),
                ("runButton", Button(t, "Run")),
                ("cancelButton", Button(t, "Cancel")),
                ("taskTextButton", stageButton));
        }

        private static InfoPanelControl InfoPanel(Transform editor)
        {
            InfoPanelControl info = Add<InfoPanelControl>(editor, "StageInfo");
            Wire(info, ("infoText", Add<Text>(info.transform, "Info")));
            return info;
        }

        /// <summary>The control lives on the editor (awake from the start); its pop-up starts hidden.</summary>
        private static AddBatteryStagePanelControl BuildAddStagePanel(Transform editor)
        {
            GameObject popup = Child(editor, "AddStage");
            popup.SetActive(false);
            AddBatteryStagePanelControl control = editor.gameObject.AddComponent<AddBatteryStagePanelControl>();
            Wire(control,
                ("batteryCustomizationUI", editor.GetComponent<BatteryCustomizationUI>()),
                ("addSpecialPanel", popup),
                ("addSpecialTypeDropdown", Add<Dropdown>(popup.transform, "StageType")),
                ("widgetPanel", Child(popup.transform, "Widgets")),
                ("submitButton", Button(popup.transform, "Submit")),
                ("cancelButton", Button(popup.transform, "Cancel")));
            return control;
        }
    }
}
