using UnityEngine;

/// <summary>
/// Image elements of the instructions editor, behind the "Add Image" button (which the editor keeps disabled):
/// each is a header with a delete button and the key of the image, added after the last element. The stage is
/// built from the text elements alone.
/// </summary>
public partial class AddInstructionsMode
{
    public void AddImage()
    {
        var header = new AddSpecial.InputWidgetHeaderContainer("Image Element", "X");
        var key = new AddSpecial.KeyWidgetContainer("Image Key", "");
        header.GetButton().onClick.AddListener(() =>
        {
            header.Obliterate();
            key.Obliterate();
        });

        GameObject frame = instructionsLabel.GetSettingWidget().transform.parent.gameObject;
        AddWidgetToFrame(frame, header.GetSettingWidget());
        AddWidgetToFrame(frame, key.GetSettingWidget());
    }
}
