/*
 * Edits a script stage made of a name and the script source. The source is accepted only if it
 * lexes and parses with a Run function returning void. The name and text are copied to and from
 * ScriptStageInfo unchanged.
 */
using System;
using BGC.Scripting;
using BGC.UI.Dialogs;
using UnityEngine;

public class AddScriptMode : AddSpecialModeBase
{
    public override string Name
    {
        get
        {
            return "Script Stage";
        }
    }
    public override BatteryStageType EditorOfType
    {
        get { return BatteryStageType.Script; }
    }

    private readonly AddSpecial.StringWidgetContainer scriptName;
    private readonly AddSpecial.ScriptInputWidgetContainer scriptText;

    /// <summary>
    /// The default defines an empty Run, so a fresh stage already passes CurrentValuesValid.
    /// </summary>
    private const string DEFAULT_SCRIPT = "void Run()\n{\n    //Custom Script\n}";

    public AddScriptMode()
    {
        scriptName = new AddSpecial.StringWidgetContainer("Script Name", "Script Stage");
        scriptText = new AddSpecial.ScriptInputWidgetContainer(DEFAULT_SCRIPT, 800);
    }

    public override void FillFrameWithWidgets(GameObject parent)
    {
        AddWidgetToFrame(parent, scriptName.GetSettingWidget());
        AddWidgetToFrame(parent, scriptText.GetSettingWidget());
    }

    public override bool CurrentValuesValid()
    {
        try
        {
            // Parsing serves only as a check, and its result is discarded.
            ScriptParser.LexAndParseScript(scriptText.Text, new[] { new FunctionSignature("Run", typeof(void)) });
        }
        catch (ScriptParsingException e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Parsing Error", $"A parsing error occurred on Line {e.line}, Column {e.column}:\n{e.Message}");
            return false;
        }
        return true;
    }

    public override void MarkInvalidFields()
    {
        Debug.LogError("Currently Unimplemented");
    }

    public override BatteryStageUIInfo GetNewBatteryStageUIInfo()
    {
        return new BatteryStageUIInfo(new ScriptStageInfo(scriptName.Text, scriptText.Text));
    }

    /// <summary>
    /// A stage of another type throws ArgumentException before any widget changes.
    /// </summary>
    public override void LoadFromBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        ScriptStageInfo asScriptStage = info.StageInfo as ScriptStageInfo;
        if (asScriptStage == null)
        {
            throw new System.ArgumentException("Unable to cast ScriptStageInfo.  Probably wrong type.");
        }
        scriptName.Text = asScriptStage.header;
        scriptText.Text = asScriptStage.scriptText;
    }

    public override void UpdateBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        ScriptStageInfo asScriptStage = info.StageInfo as ScriptStageInfo;
        if (asScriptStage == null)
        {
            throw new System.ArgumentException("Unable to cast ScriptStageInfo.  Probably wrong type.");
        }
        asScriptStage.header = scriptName.Text;
        asScriptStage.scriptText = scriptText.Text;
    }

    /// <summary>
    /// Restores the constructor defaults.
    /// </summary>
    public override void Reset()
    {
        scriptName.Text = "Script Stage";
        scriptText.Text = DEFAULT_SCRIPT;
    }
}
