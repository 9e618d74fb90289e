using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public partial class AppScene
    {
        private void BuildVisualization()
        {
            Transform t = Panel<VisualizationPanelUI>("Visualization", "visualizationPanelUI");
            Transform templates = Templates(t);
            Wire(t.GetComponent<VisualizationPanelUI>(),
                ("titleText", Add<Text>(t, "Title")),
                ("plotArea", Child(t, "Plots").transform),
                ("labelTemplate", Add<Text>(templates, "Label")),
                ("plotTemplate", Add<RawImage>(templates, "Plot")),
                ("stimulusDropdown", Add<Dropdown>(t, "Stimulus")),
                ("saveButton", Button(t, "Save")),
                ("statusText", Add<Text>(t, "Status")),
                ("doneButton", Button(t, "Done")));
        }
    }
}
