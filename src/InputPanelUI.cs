/*
 * Builds one label and one input field per input element under the input area, after clearing rows
 * left from an earlier run, and keeps each element paired with its field. Submit converts every
 * field's trimmed text to its element's type. Only when all succeed does it write the values into
 * the runtime context under their keys and pop the window state. Quit pops it with true and stores
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BGC.Scripting;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battery stage that asks for one value per input element and stores each, typed, under its key.
/// </summary>
public class InputPanelUI : ModePanel
{
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private Text headerText;
    [SerializeField]
    private Text bodyText;
    [SerializeField]
    private Transform inputArea;
    [SerializeField]
    private Text labelTemplate;
    [SerializeField]
    private InputField inputFieldTemplate;
    [SerializeField]
    private Button submitButton;
    [SerializeField]
    private Button quitButton;

    /// <summary>
    /// Kept in element order; SubmitPressed relies on values[i] belonging to inputs[i].
    /// </summary>
    private readonly List<(InputStageElement element, InputField field)> inputs = new List<(InputStageElement, InputField)>();
    /// <summary>
    /// Set by StartInput and written by SubmitPressed, so StartInput must run before a submit.
    /// </summary>
    private GlobalRuntimeContext context;

    private void Awake()
    {
        submitButton.onClick.AddListener(SubmitPressed);
        quitButton.onClick.AddListener(() => menuManager.PopWindowState(true));
    }

    public void StartInput(string header, string body, List<InputStageElement> inputElements, GlobalRuntimeContext context)
    {
        this.context = context;
        headerText.text = header;
        bodyText.text = body;

        // Old rows are hidden at once because Destroy takes effect only at the end of the frame,
        // so they would otherwise show beside the new rows.
        foreach (Transform row in inputArea)
        {
            row.gameObject.SetActive(false);
            Destroy(row.gameObject);
        }

        inputs.Clear();
        foreach (InputStageElement element in inputElements)
        {
            Instantiate(labelTemplate, inputArea).text = element.label;
            InputField field = Instantiate(inputFieldTemplate, inputArea);
            // Named by its key and started empty, so no text from the template carries over.
            field.name = element.key;
            field.text = "";
            inputs.Add((element, field));
        }
    }

    /// <summary>
    /// Every value must parse as its element's type before any is stored, so a refused value leaves the
    /// context as it was and the panel open.
    /// </summary>
    private void SubmitPressed()
    {
        object[] values = new object[inputs.Count];
        for (int i = 0; i < inputs.Count; i++)
        {
            (InputStageElement element, InputField field) = inputs[i];
            try
            {
                // The invariant culture makes "1.5" parse as a double under any device locale;
                // e.g. " 42 " becomes 42 for an Int32 element, while an empty field fails.
                values[i] = Convert.ChangeType(field.text.Trim(), element.type, CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Invalid Input",
                    $"\"{field.text}\" is not a valid {element.type.Name} for {element.label}.");
                // Returns before the storing loop, so the first refused value leaves every key
                // untouched.
                return;
            }
        }

        for (int i = 0; i < inputs.Count; i++)
        {
            context.SetVariable(inputs[i].element.key, values[i]);
        }

        menuManager.PopWindowState();
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
