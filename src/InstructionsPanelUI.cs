using System.Collections.Generic;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battery stage that shows pages of text and images.
/// </summary>
public class InstructionsPanelUI : ModePanel
{
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private Text headerText;
    [SerializeField]
    private Transform instructionsArea;
    [SerializeField]
    private Text textTemplate;
    [SerializeField]
    private Image imageTemplate;
    [SerializeField]
    private Button continueButton;

    /// <summary>The images instructions can show, found by name.</summary>
    [SerializeField]
    private List<Texture2D> images = new List<Texture2D>();

    private void Awake()
    {
        continueButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    /// <summary>
    /// Each image element gets an image named by its key; where the key names none of the images it stays a blank
    /// placeholder.
    /// </summary>
    public void ShowInstructions(string header, List<InstructionsUIElement> instructionsElements)
    {
        headerText.text = header;

        foreach (Transform row in instructionsArea)
        {
            row.gameObject.SetActive(false);
            Destroy(row.gameObject);
        }

        foreach (InstructionsUIElement element in instructionsElements)
        {
            switch (element)
            {
                case InstructionsUITextElement textElement:
                    Instantiate(textTemplate, instructionsArea).text = textElement.text;
                    break;
                case InstructionsUIImageElement imageElement:
                    Image image = Instantiate(imageTemplate, instructionsArea);
                    image.name = imageElement.imageKey;
                    imageElement.imageFound = images.Exists(x => x != null && x.name == imageElement.imageKey);
                    break;
            }
        }
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
