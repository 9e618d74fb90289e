/*
 * Models each kind of battery stage as a subclass of one abstract stage, which turns itself into
 * JSON and back and updates a shared rectifier. Parse reads the "Type" field and passes the same
 * object to the matching subclass constructor. Serialize writes "Type" and then lets the subclass
 * add its own fields, so each constructor and SerializeInto pair must use the same keys.
 * UpdateStateVarRectifier is walked from the last stage to the first, as
 * ConditionalSubBatteryStageInfo does. Report stages and script dependencies add keys to the
 * rectifier's unsatisfied list, while input stages and script declarations remove them.
 * typeMapping records each key's type so that other stages can check it or adopt it.
 */
using System;
using System.Collections.Generic;
using LightJson;
using UnityEngine;
using BGC.Scripting;
using Stimuli;
using BGC.Progression;
using Serialization;

public abstract class BatteryStageInfo
{
    /// <summary>
    /// Dispatches on the "Type" string. SharedAssessment and AssessmentNotFound both build a
    /// SharedAssessmentStageInfo. Any other value logs the parsed type and the full JSON, then
    /// returns null rather than throwing.
    /// </summary>
    public static BatteryStageInfo Parse(JsonObject data)
    {
        switch (SerializationManager.ParseBatteryStageType(data["Type"]))
        {
            case BatteryStageType.SubBattery:
                return new SubBatteryStageInfo(data);
            case BatteryStageType.ConditionalSubBattery:
                return new ConditionalSubBatteryStageInfo(data);
            case BatteryStageType.SharedAssessment:
            case BatteryStageType.AssessmentNotFound:
                return new SharedAssessmentStageInfo(data);
            case BatteryStageType.LocalAssessment:
                return new LocalAssessmentStageInfo(data);
            case BatteryStageType.Break:
                return new BreakStageInfo(data);
            case BatteryStageType.Input:
                return new InputStageInfo(data);
            case BatteryStageType.Survey:
                return new SurveyStageInfo(data);
            case BatteryStageType.Report:
                return new ReportStageInfo(data);
            case BatteryStageType.Script:
                return new ScriptStageInfo(data);
            case BatteryStageType.Instructions:
                return new InstructionsStageInfo(data);
            case BatteryStageType.Visualization:
                return new VisualizationStageInfo(data);
            case BatteryStageType.MatrixReasoning:
                return new MatrixReasoningStageInfo(data);
            case BatteryStageType.DogsAndMonkeys:
                return new DogsAndMonkeysStageInfo(data);
            default:
                Debug.LogError($"Unknown BatteryStageType: {SerializationManager.ParseBatteryStageType(data["Type"])}|{data.ToString()}");
                return null;
        }
    }

    public abstract BatteryStageType StageType { get; }
    /// <summary>
    /// Copies by a round trip through JSON, so the copy shares no element lists with the original.
    /// Any field that SerializeInto does not write, such as the compiled script or imageFound,
    /// comes back at its default value.
    /// </summary>
    public BatteryStageInfo Clone()
    {
        return BatteryStageInfo.Parse(this.Serialize());
    }

    /// <summary>
    /// Writes "Type" first and then lets the subclass add its fields to the same object, which
    /// gives exactly the shape Parse dispatches on.
    /// </summary>
    public JsonObject Serialize()
    {
        JsonObject data = new JsonObject();
        data.Add("Type", SerializationManager.ToSerializationString(this.StageType));

        SerializeInto(data);

        return data;
    }

    /// <summary>
    /// Each override must write the keys its JsonObject constructor reads, or saving, loading and
    /// Clone will drop data.
    /// </summary>
    protected abstract void SerializeInto(JsonObject data);

    /// <summary>
    /// Adds the keys this stage needs, removes the keys it supplies, and records or applies their
    /// types. Stages with no variables leave the rectifier unchanged.
    /// </summary>
    public abstract void UpdateStateVarRectifier(InputRectificationContainer rectifier);

    /// <summary>
    /// DisplayText carries a prefix naming the kind of stage, while DisplayName is the bare label.
    /// </summary>
    public abstract string DisplayText { get; }
    public abstract string DisplayName { get; }

}

/// <summary>
/// Provides context to allow displaying breaks in the battery.  Breaks can provide a custom message and can have a programmable duration.
/// </summary>
public class BreakStageInfo : BatteryStageInfo
{
    /// <summary>
    /// The length of the break in seconds. The display properties split it into whole minutes and
    /// the seconds left over.
    /// </summary>
    public int breakDuration;
    public string breakText;
    public bool automaticallyEndBreak;
    public bool allowSkipBreak;


    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.Break;
        }
    }

    /// <summary>
    /// For breakDuration 125, 125/60 is 2 and 125%60 is 5, which gives "Break: 2 minutes 5
    /// seconds". A value of 60 gives "Break: 1 minutes". A value of 0 or less adds neither part and
    /// leaves "Break:".
    /// </summary>
    public override string DisplayText
    {
        get
        {
            string text = "Break:";
            if(breakDuration/60 > 0)
            {
                text += $" {breakDuration / 60} minutes";
            }
            if(breakDuration%60 > 0)
            {
                text += $" {breakDuration % 60} seconds";
            }
            return text;
        }
    }

    /// <summary>
    /// Uses the same split without the prefix, and each part starts with a space: 125 gives " 2
    /// minutes 5 seconds", and 0 gives an empty string.
    /// </summary>
    public override string DisplayName {
        get
        {
            string text = "";
            if (breakDuration / 60 > 0)
            {
                text += $" {breakDuration / 60} minutes";
            }
            if (breakDuration % 60 > 0)
            {
                text += $" {breakDuration % 60} seconds";
            }
            return text;
        }
    }

    /// <summary>
    /// The constructor as expected sets each of the fields
    /// </summary>
    public BreakStageInfo(int breakDuration, string breakText, bool automaticallyEndBreak, bool allowSkipBreak)
    {
        this.breakDuration = breakDuration;
        this.breakText = breakText;
        this.allowSkipBreak = allowSkipBreak;
        this.automaticallyEndBreak = automaticallyEndBreak;
    }

    /// <summary>
    /// Duration is converted from a JSON number to int. AllowSkip and AutoEnd are read with
    /// AsBoolean.
    /// </summary>
    public BreakStageInfo(JsonObject data)
    {
        this.breakDuration = data["Duration"];
        this.breakText = data["BreakText"];
        this.allowSkipBreak = data["AllowSkip"].AsBoolean;
        this.automaticallyEndBreak = data["AutoEnd"].AsBoolean;
    }

    protected override void SerializeInto(JsonObject data)
    {
        // Written as a double because JSON has a single number type. The JSON constructor converts
        // it back to int.
        data.Add("Duration", (double)breakDuration);
        data.Add("BreakText", breakText);
        data.Add("AllowSkip", allowSkipBreak);
        data.Add("AutoEnd", automaticallyEndBreak);
    }

    /// <summary>
    /// A break neither supplies nor needs any variables.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
    {
    }
}

/// <summary>
/// Provides context to allow the embedding of new batteries within the current battery.  A script's RunBattery function
/// determines whether or not to play this embedded battery.
/// </summary>
public class ConditionalSubBatteryStageInfo : BatteryStageInfo {
    /// <summary>
    /// stageName is the label shown for this stage, and batteryName is the key used to look up the
    /// embedded battery.
    /// </summary>
    public string stageName = "";
    public string batteryName = "";

    public string scriptText = "";
    /// <summary>
    /// Built only by UpdateStateVarRectifier from scriptText and never serialized, so it is null
    /// after loading or cloning until the rectifier pass has run on this stage.
    /// </summary>
    public BGC.Scripting.Script scriptObject;
    ///A scriptObject that represents the condition for whether or not
    ///this will execute this batteryStage.
    public override BatteryStageType StageType {
        get {
            return BatteryStageType.ConditionalSubBattery;
        }
    }

    public override string DisplayText {
        get {
            return "Conditional SubBattery: " + stageName + " (" + batteryName + ")";
        }
    }

    public override string DisplayName {
        get {
            return stageName + " (" + batteryName + ")";
        }
    }

    /// <summary>
    /// Get a reference to the battery being pointed to by this Conditional Sub Battery
    /// </summary>
    public BatteryInfo Battery {
        // Looked up by name through BatterySerialization on every read. The null check in
        // UpdateStateVarRectifier skips the sub-battery when no battery is returned.
        get {
            return BatterySerialization.GetBattery(batteryName);
        }
    }

    public ConditionalSubBatteryStageInfo(string stageName, string batteryName, string scriptText) {
        this.stageName = stageName;
        this.batteryName = batteryName;
        this.scriptText = scriptText;
    }

    public ConditionalSubBatteryStageInfo(JsonObject data) {
        this.stageName = data["StageName"];
        this.batteryName = data["BatteryName"];
        this.scriptText = data["Script"];
    }

    /// <summary>
    /// Needs scriptObject, so UpdateStateVarRectifier must have run on this stage first. It
    /// prepares a script context from the global one and returns the bool result of the script's
    /// RunBattery function.
    /// </summary>
    public bool ShouldRunBattery(GlobalRuntimeContext context) {
        ScriptRuntimeContext preppedScript = scriptObject.PrepareScript(context);
        return scriptObject.ExecuteFunction<bool>("RunBattery", preppedScript);
    }

    protected override void SerializeInto(JsonObject data) {
        data.Add("StageName",stageName);
        data.Add("BatteryName", batteryName);
        data.Add("Script", scriptText);
    }

    /// <summary>
    /// Walks the sub-battery's stages from last to first, so their needs reach the rectifier before
    /// this stage's script is considered. The script is handled afterwards because it runs before
    /// the sub-battery in play. It is compiled against a RunBattery signature that takes no
    /// parameters and returns bool.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) {

        //if we've got something valid, process it
        if(Battery != null) {
            //work backwards through the stages
            for(int i = Battery.batteryStages.Count - 1; i >= 0; i--) {
                // Each stage of the sub-battery updates the same rectifier, so keys it needs stay
                // unsatisfied unless the script or earlier stages supply them.
                Battery.batteryStages[i].UpdateStateVarRectifier(rectifier);
            }
        }


        //add this script to the things that need rectification
        scriptObject = ScriptParser.LexAndParseScript(scriptText, new FunctionSignature("RunBattery", typeof(bool), System.Array.Empty<VariableData>()));

        //confirm that the conditional scriptText does not mismatch or introduce new variable types
        foreach(KeyInfo declaration in scriptObject.GetDeclarations()) {
            // A declaration means the script itself sets this key, so a sub-battery stage that
            // needed it is now satisfied.
            if(rectifier.unsatisfiedVariables.Contains(declaration.key)) {
                rectifier.unsatisfiedVariables.Remove(declaration.key);
            }

            // The first stage to record a key fixes its type. For example, if typeMapping already
            // holds score as int and the script declares score as string, the pass stops with
            // KeyMismatchException, which names both types.
            if(rectifier.typeMapping.ContainsKey(declaration.key)) {
                //check that the types match
                if(declaration.valueType != rectifier.typeMapping[declaration.key].valueType) {
                    throw new KeyMismatchException(declaration.key, "Script", declaration.valueType, rectifier.typeMapping[declaration.key].valueType, "Variable " + declaration.key + " of type " + declaration.valueType.Name + " mismatched existing variable of type " + rectifier.typeMapping[declaration.key].valueType.Name);
                }
            }
            else {
                // An untyped declaration records its type here, where earlier input stages will
                // pick it up.
                rectifier.typeMapping.Add(declaration.key, declaration);
            }
        }

        // Dependencies are values the script reads, so they must come from earlier stages. They
        // are added to the unsatisfied list only once, so an earlier input stage can claim them.
        foreach(KeyInfo dependency in scriptObject.GetDependencies()) {
            if(!rectifier.unsatisfiedVariables.Contains(dependency.key)) {
                rectifier.unsatisfiedVariables.Add(dependency.key);
            }

            // Dependencies get the same type check as declarations, so a key cannot be read as one
            // type and supplied or declared as another.
            if(rectifier.typeMapping.ContainsKey(dependency.key)) {
                //check that the types match
                if(dependency.valueType != rectifier.typeMapping[dependency.key].valueType) {
                    throw new KeyMismatchException(dependency.key, "Script", dependency.valueType, rectifier.typeMapping[dependency.key].valueType, "Variable " + dependency.key + " of type " + dependency.valueType.Name + " mismatched existing variable of type " + rectifier.typeMapping[dependency.key].valueType.Name);
                }
            }
            else {
                // Once recorded here, the type is adopted by an earlier input stage that has this
                // key, through ApplyType.
                rectifier.typeMapping.Add(dependency.key, dependency);
            }
        }
    }

}

public class DogsAndMonkeysStageInfo : BatteryStageInfo {
    public string assessmentLabel;
    public bool showScore;

    public override BatteryStageType StageType {
        get {
            return BatteryStageType.DogsAndMonkeys;
        }
    }

    public override string DisplayText {
        get {
            return "Dogs And Monkeys: " + assessmentLabel;
        }
    }

    public override string DisplayName
    {
        get
        {
            return assessmentLabel;
        }
    }

    /// <summary>
    /// ShowScore is converted straight from the JSON value to bool, without AsBoolean.
    /// </summary>
    public DogsAndMonkeysStageInfo(JsonObject data) {
        assessmentLabel = data["AssessmentLabel"];
        showScore = data["ShowScore"];
    }

    public DogsAndMonkeysStageInfo(string assessmentLabel, bool showScore) {
        this.assessmentLabel = assessmentLabel;
        this.showScore = showScore;
    }

    protected override void SerializeInto(JsonObject data) {
        data.Add("AssessmentLabel", assessmentLabel);
        data.Add("ShowScore", showScore);
    }

    /// <summary>
    /// This stage neither supplies nor needs any variables.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) { }
}

/// <summary>
/// The shared base for stages that expose an assessment. BatteryInfo.Clone relies on it to swap a
/// shared stage for a local one that holds a clone of the same assessment.
/// </summary>
public abstract class AssessmentStageInfo : BatteryStageInfo
{
    public abstract AssessmentInfo Assessment { get; }
}

/// <summary>
/// Provides context to allow the use of inputs in stimuli battery data.  This stage allows the player insert 
/// data that can be customized on a per battery basis.
/// </summary>
public class InputStageInfo : BatteryStageInfo {
    public string header = "";
    public string body = "";

    /// <summary>
    /// Elements can be retyped during rectification, and the whole entry is replaced because the
    /// element type is immutable.
    /// </summary>
    public readonly List<InputStageElement> inputElements = new List<InputStageElement>();

    public InputStageInfo(string header, string body) {
        this.header = header;
        this.body = body;
    }

    public InputStageInfo(string header, string body, IEnumerable<InputStageElement> elements) {
        this.header = header;
        this.body = body;

        inputElements.AddRange(elements);
    }

    /// <summary>
    /// Elements loaded from JSON are typed as string because no type is saved. The rectifier pass
    /// can then give them the recorded type.
    /// </summary>
    public InputStageInfo(JsonObject data) {
        header = data["Header"];
        body = data["Body"];

        foreach(JsonObject elem in data["Inputs"].AsJsonArray) {
            inputElements.Add(new InputStageElement(elem));
        }
    }

    

    /// <summary>
    /// Only label and key are written for each element, so the types set by rectification are not
    /// kept in the file.
    /// </summary>
    protected override void SerializeInto(JsonObject data) {
        JsonArray inputs = new JsonArray();
        foreach (InputStageElement element in inputElements) {
            inputs.Add(element.Serialize());
        }

        data.Add("Header", header);
        data.Add("Body", body);
        data.Add("Inputs", inputs);
    }

    public override BatteryStageType StageType {
        get {
            return BatteryStageType.Input;
        }
    }

    public override string DisplayText {
        get {
            return "Input: " + header;
        }
    }
    public override string DisplayName {
        get {
            return header;
        }
    }

    /// <summary>
    /// Runs after later stages have listed their needs. Each element whose key is unsatisfied
    /// removes that key; for example, a later report on "age" is satisfied by an input element
    /// keyed "age". Elements are readonly structs, so a retyped one is written back by index, which
    /// is why this loop uses an index and not foreach.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) {
        //assume that an input stage can satisfy some of the existing 'UnsatisfiedVariables'.
        for(int i = 0; i < inputElements.Count; i++) {
            if(rectifier.unsatisfiedVariables.Contains(inputElements[i].key)) {
                rectifier.unsatisfiedVariables.Remove(inputElements[i].key);
            }

            // A key with no entry in typeMapping keeps the element's current type, which is string
            // after loading.
            if(rectifier.typeMapping.ContainsKey(inputElements[i].key)) {
                //apply the type to this input
                inputElements[i] = inputElements[i].ApplyType(rectifier.typeMapping[inputElements[i].key].valueType);
            }
        }
    }

    /// <summary>
    /// Adds InputStageElements for rectifier.unsatisfiedVariables, filling the variable with the value of the type mapping if it exists or defaulting to a riskier assumption otherwise.
    /// </summary>
    public void HandleUnsatisfiedVariables(InputRectificationContainer rectifier) {
        // Appends one element for each key that is still unsatisfied, labelled with the key itself
        // and typed from typeMapping, or as string otherwise. For example, unsatisfied
        // ["age","name"] with age mapped to int adds an int "age" element and a string "name"
        // element. The unsatisfied list itself is left unchanged.
        for(int i = 0; i < rectifier.unsatisfiedVariables.Count; i++) {
            string remainingVar = rectifier.unsatisfiedVariables[i];

            inputElements.Add(new InputStageElement(label: remainingVar, type: (rectifier.typeMapping.ContainsKey(remainingVar) ? rectifier.typeMapping[remainingVar].valueType : typeof(string)), key: remainingVar));
        }
    }
}

/// <summary>
/// Immutable: ApplyType returns a new element in which only the type differs.
/// </summary>
public readonly struct InputStageElement {
    public readonly string label;
    public readonly Type type;
    public readonly string key;

    public InputStageElement(string label, Type type, string key) {
        this.label = label;
        this.type = type;
        this.key = key;
    }

    /// <summary>
    /// The type is not stored in JSON, so an element read here always starts as string.
    /// </summary>
    public InputStageElement(JsonObject data) {
        this.label = data["Label"].AsString;
        this.key = data["Key"].AsString;

        this.type = typeof(string);
    }

    public JsonObject Serialize() {
        JsonObject retVal = new JsonObject();
        retVal.Add("Label",label);
        retVal.Add("Key",key);

        return retVal;
    }

    public InputStageElement ApplyType(Type newType) {
        return new InputStageElement(label:label, type:newType, key:key);
    }
}

/// <summary>
/// Provides the ability of insert discrete pages of instructions that can include UIInstructionElements to provide text data and images.
/// </summary>
public class InstructionsStageInfo : BatteryStageInfo {
    public string header = "";
    public readonly List<InstructionsUIElement> instructionsElements = new List<InstructionsUIElement>();

    /// <summary>
    /// Null or empty text gives a stage with no elements at all, rather than one with an empty text
    /// element.
    /// </summary>
    public InstructionsStageInfo(string header, string text = null) {
        this.header = header;
        if (!string.IsNullOrEmpty(text)) {
            instructionsElements.Add(new InstructionsUITextElement(text));
        }
    }

    public InstructionsStageInfo(string header, IEnumerable<InstructionsUIElement> elements) {
        this.header = header;
        instructionsElements.AddRange(elements);
    }

    public InstructionsStageInfo(JsonObject data) {
        this.header = data["Header"];

        foreach(JsonObject instObj in data["Instructions"].AsJsonArray) {
            instructionsElements.Add(InstructionsUIElement.Parse(instObj));
        }
    }

    protected override void SerializeInto(JsonObject data) {
        JsonArray instrsObj = new JsonArray();
        foreach(InstructionsUIElement element in instructionsElements) {
            instrsObj.Add(element.Serialize());
        }

        data.Add("Header", header);
        data.Add("Instructions", instrsObj);
    }

    public override BatteryStageType StageType {
        get {
            return BatteryStageType.Instructions;
        }
    }

    public override string DisplayText {
        get {
            return "Instructions: " + header;
        }
    }

    public override string DisplayName {
        get {
            return header;
        }
    }

    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) {
    }
}

public abstract class InstructionsUIElement {
    /// <summary>
    /// MAX comes after the real values and has no element class, so Parse treats it like any
    /// unknown type.
    /// </summary>
    public enum InstructionType : int {
        Text = 0,
        Image,

        MAX
    }

    public abstract InstructionType ElementType { get; }

    /// <summary>
    /// Dispatches on "Type" as the stage Parse does. An unrecognised value logs the raw type and
    /// returns null.
    /// </summary>
    public static InstructionsUIElement Parse(JsonObject data) {
        switch (SerializationManager.ParseInstructionType(data["Type"])) {
            case InstructionType.Text:
                return new InstructionsUITextElement(data);
            case InstructionType.Image:
                return new InstructionsUIImageElement(data);
            default:
                Debug.LogError(string.Format("Unrecognized InstructionType: {0}", data["Type"]));
                return null;
        }
    }

    /// <summary>
    /// Writes "Type" first and then the element's own fields, which is the shape Parse reads.
    /// </summary>
    public JsonObject Serialize() {
        JsonObject data = new JsonObject();
        data.Add("Type", SerializationManager.ToSerializationString(this.ElementType));

        SerializeInto(data);

        return data;
    }

    protected abstract void SerializeInto(JsonObject data);
}

public class InstructionsUITextElement : InstructionsUIElement {
    public string text;

    public InstructionsUITextElement(string text) {
        this.text = text;
    }

    public InstructionsUITextElement(JsonObject data) {
        this.text = data["Text"];
    }

    public override InstructionType ElementType {
        get {
            return InstructionType.Text;
        }
    }

    protected override void SerializeInto(JsonObject data) {
        data.Add("Text", text);
    }
}

public class InstructionsUIImageElement : InstructionsUIElement {
    public string imageKey;
    /// <summary>
    /// imageFound is never read from or written to JSON, so it is false after loading or cloning.
    /// </summary>
    public bool imageFound;

    public InstructionsUIImageElement(string imageKey) {
        this.imageKey = imageKey;
    }

    public InstructionsUIImageElement(JsonObject data) {
        this.imageKey = data["ImageKey"];
    }

    public override InstructionType ElementType {
        get {
            return InstructionType.Image;
        }
    }

    protected override void SerializeInto(JsonObject data) {
        data.Add("ImageKey", imageKey);
    }
}

/// <summary>
/// Provides and contains the AssessmentInfo of a local assessment (Those that are stored in the Battery file itself)
/// </summary>
public class LocalAssessmentStageInfo : AssessmentStageInfo
{
    /// <summary>
    /// The assessment is owned by this stage and saved inside the battery file under "Assessment".
    /// </summary>
    private AssessmentInfo _assessmentInfo;

    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.LocalAssessment;
        }
    }

    public override string DisplayText {
        get {
            return "Local: " + Assessment.Name;
        }
    }

    public override string DisplayName
    {
        get
        {
            return Assessment.Name;
        }
    }


    public override AssessmentInfo Assessment
    {
        get { return _assessmentInfo; }
    }

    public LocalAssessmentStageInfo(AssessmentInfo assessment)
    {
        this._assessmentInfo = assessment;
    }

    public LocalAssessmentStageInfo(JsonObject data)
    {
        _assessmentInfo = new AssessmentInfo(data["Assessment"], false);
    }

    /// <summary>
    /// Replaces the held assessment, and the next Serialize writes the new one.
    /// </summary>
    public void UpdateAssessment(AssessmentInfo assessmentInfo)
    {
        this._assessmentInfo = assessmentInfo;
    }

    protected override void SerializeInto(JsonObject data)
    {
        data.Add("Assessment",Assessment.Serialize());
    }

    /// <summary>
    /// Passes this stage's assessment and the same rectifier to
    /// AssessmentExtensions.ExtractVariables, so that call decides what the assessment adds or
    /// removes.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) {
        AssessmentExtensions.ExtractVariables(Assessment, rectifier);
    }
}

public class MatrixReasoningStageInfo : BatteryStageInfo {
    public string assessmentLabel;
    public bool showTutorial;
    public bool showScore;
    public int formNumber;

    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.MatrixReasoning;
        }
    }

    public override string DisplayText {
        get {
            return "Matrix Reasoning: " + assessmentLabel;
        }
    }

    public override string DisplayName
    {
        get
        {
            return assessmentLabel;
        }
    }

    public MatrixReasoningStageInfo(JsonObject data) {
        assessmentLabel = data["AssessmentLabel"];
        showTutorial = data["ShowTutorial"];
        showScore = data["ShowScore"];
        // FormNumber is converted from a JSON number to int, and SerializeInto writes it back as a
        // double.
        formNumber = data["FormNumber"];
    }

    public MatrixReasoningStageInfo(string assessmentLabel, bool showTutorial, bool showScore, int formNumber) {
        this.assessmentLabel = assessmentLabel;

        this.showTutorial = showTutorial;
        this.showScore = showScore;
        this.formNumber = formNumber;
    }

    protected override void SerializeInto(JsonObject data) {
        data.Add("AssessmentLabel", assessmentLabel);
        data.Add("ShowTutorial", showTutorial);
        data.Add("ShowScore", showScore);
        data.Add("FormNumber", (double)formNumber);
    }

    /// <summary>
    /// This stage neither supplies nor needs any variables.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) { }
}

/// <summary>
/// Provides output to the player so they may know information about what this stimuli battery has collected from the 
/// player.
/// </summary>
public class ReportStageInfo : BatteryStageInfo
{
    public string header = "";
    public string body = "";

    /// <summary>
    /// Each element names a key whose collected value the report shows under its label.
    /// </summary>
    public readonly List<ReportStageElement> reportElements = new List<ReportStageElement>();

    public ReportStageInfo(string header, string body, IEnumerable<ReportStageElement> elements)
    {
        this.header = header;
        this.body = body;

        reportElements.AddRange(elements);
    }

    public ReportStageInfo(JsonObject data)
    {
        header = data["Header"];
        body = data["Body"];

        // Elements come back typed as string because only label and key are saved.
        foreach(JsonObject elementObj in data["Reports"].AsJsonArray) {
            reportElements.Add(new ReportStageElement(elementObj));
        }
    }

    protected override void SerializeInto(JsonObject data)
    {
        JsonArray reports = new JsonArray();
        foreach (ReportStageElement element in reportElements)
        {
            reports.Add(element.Serialize());
        }

        data.Add("Header", header);
        data.Add("Body", body);
        data.Add("Reports", reports);
    }

    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.Report;
        }
    }

    public override string DisplayText {
        get {
            return "Report: " + header;
        }
    }

    public override string DisplayName
    {
        get
        {
            return header;
        }
    }

    /// <summary>
    /// A report only reads values, so each key is added to the unsatisfied list just once and
    /// nothing goes into typeMapping. An earlier input stage or script declaration then removes the
    /// key; for example, reports on "age" and "age" leave a single "age" entry.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) {
        //the reported keys must be supplied by earlier stages
        foreach(ReportStageElement element in reportElements) {
            //Add this value to our rectifier
            if(!rectifier.unsatisfiedVariables.Contains(element.key)) {
                rectifier.unsatisfiedVariables.Add(element.key);
            }
        }
    }
}

/// <summary>
/// Built like InputStageElement: immutable, with a type that is not saved and resets to string when
/// read from JSON.
/// </summary>
public readonly struct ReportStageElement {
    public readonly string label;
    public readonly Type type;
    public readonly string key;

    public ReportStageElement(string label, Type type, string key) {
        this.label = label;
        this.type = type;
        this.key = key;
    }

    public ReportStageElement(JsonObject data) {
        this.type = typeof(string);
        this.label = data["Label"].AsString;
        this.key = data["Key"].AsString;
    }

    public JsonObject Serialize() {
        JsonObject retVal = new JsonObject();
        retVal.Add("Label",label);
        retVal.Add("Key",key);

        return retVal;
    }

    /// <summary>
    /// Returns a new element in which only the type differs, leaving the original unchanged.
    /// </summary>
    public ReportStageElement ApplyType(Type newType) {
        return new ReportStageElement(label: label, type: newType, key: key);
    }
}

/// <summary>
/// Embeds a saved battery, looked up by name, which always runs in place of this stage.
/// </summary>
public class SubBatteryStageInfo : BatteryStageInfo
{
    public string stageName = "";
    public string batteryName = "";

    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.SubBattery;
        }
    }

    public override string DisplayText
    {
        get
        {
            return "SubBattery: " + stageName + " (" + batteryName + ")";
        }
    }

    public override string DisplayName
    {
        get
        {
            return stageName + " (" + batteryName + ")";
        }
    }

    /// <summary>
    /// Looked up through BatterySerialization on every read, and null when no such battery is saved.
    /// </summary>
    public BatteryInfo Battery
    {
        get
        {
            return BatterySerialization.GetBattery(batteryName);
        }
    }

    public SubBatteryStageInfo(string stageName, string batteryName)
    {
        this.stageName = stageName;
        this.batteryName = batteryName;
    }

    public SubBatteryStageInfo(JsonObject data)
    {
        this.stageName = data["StageName"];
        this.batteryName = data["BatteryName"];
    }

    protected override void SerializeInto(JsonObject data)
    {
        data.Add("StageName", stageName);
        data.Add("BatteryName", batteryName);
    }

    /// <summary>
    /// Walks the embedded battery's stages from last to first, as the conditional stage does.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
    {
        BatteryInfo battery = Battery;
        if (battery != null)
        {
            for (int i = battery.batteryStages.Count - 1; i >= 0; i--)
            {
                battery.batteryStages[i].UpdateStateVarRectifier(rectifier);
            }
        }
    }
}

/// <summary>
/// Refers by name to a shared assessment kept outside the battery file.
/// </summary>
public class SharedAssessmentStageInfo : AssessmentStageInfo
{
    public string assessmentName = "";

    /// <summary>
    /// Always SharedAssessment, even when the assessment is missing: the editor handles a null
    /// Assessment on this type.
    /// </summary>
    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.SharedAssessment;
        }
    }

    public override string DisplayText
    {
        get
        {
            return "Shared: " + assessmentName;
        }
    }

    public override string DisplayName
    {
        get
        {
            return assessmentName;
        }
    }

    /// <summary>
    /// Looked up through AssessmentSerialization on every read, and null when none is saved.
    /// </summary>
    public override AssessmentInfo Assessment
    {
        get
        {
            return AssessmentSerialization.GetSharedAssessment(assessmentName);
        }
    }

    public SharedAssessmentStageInfo(string assessmentName)
    {
        this.assessmentName = assessmentName;
    }

    public SharedAssessmentStageInfo(JsonObject data)
    {
        this.assessmentName = data["AssessmentName"];
    }

    protected override void SerializeInto(JsonObject data)
    {
        data.Add("AssessmentName", assessmentName);
    }

    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
    {
        AssessmentInfo assessment = Assessment;
        if (assessment != null)
        {
            AssessmentExtensions.ExtractVariables(assessment, rectifier);
        }
    }
}

/// <summary>
/// Runs the Run function of a script against the battery's shared context.
/// </summary>
public class ScriptStageInfo : BatteryStageInfo
{
    public string header = "";
    public string scriptText = "";

    /// <summary>
    /// Compiled from scriptText and never serialized; Execute compiles it when missing.
    /// </summary>
    public BGC.Scripting.Script scriptObject;

    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.Script;
        }
    }

    public override string DisplayText
    {
        get
        {
            return "Script: " + header;
        }
    }

    public override string DisplayName
    {
        get
        {
            return header;
        }
    }

    public ScriptStageInfo(string header, string scriptText)
    {
        this.header = header;
        this.scriptText = scriptText;
    }

    public ScriptStageInfo(JsonObject data)
    {
        this.header = data["Header"];
        this.scriptText = data["Script"];
    }

    protected override void SerializeInto(JsonObject data)
    {
        data.Add("Header", header);
        data.Add("Script", scriptText);
    }

    private void Compile()
    {
        scriptObject = ScriptParser.LexAndParseScript(scriptText, new FunctionSignature("Run", typeof(void), Array.Empty<VariableData>()));
    }

    public void Execute(GlobalRuntimeContext context)
    {
        if (scriptObject == null)
        {
            Compile();
        }

        scriptObject.ExecuteFunction("Run", scriptObject.PrepareScript(context));
    }

    /// <summary>
    /// Declarations supply keys and dependencies need them; both are type-checked against
    /// typeMapping the same way as in ConditionalSubBatteryStageInfo.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
    {
        Compile();

        foreach (KeyInfo declaration in scriptObject.GetDeclarations())
        {
            rectifier.unsatisfiedVariables.Remove(declaration.key);
            CheckOrRecordType(declaration, rectifier);
        }

        foreach (KeyInfo dependency in scriptObject.GetDependencies())
        {
            if (!rectifier.unsatisfiedVariables.Contains(dependency.key))
            {
                rectifier.unsatisfiedVariables.Add(dependency.key);
            }

            CheckOrRecordType(dependency, rectifier);
        }
    }

    private static void CheckOrRecordType(KeyInfo keyInfo, InputRectificationContainer rectifier)
    {
        if (rectifier.typeMapping.TryGetValue(keyInfo.key, out KeyInfo existing))
        {
            if (keyInfo.valueType != existing.valueType)
            {
                throw new KeyMismatchException(keyInfo.key, "Script", keyInfo.valueType, existing.valueType, "Variable " + keyInfo.key + " of type " + keyInfo.valueType.Name + " mismatched existing variable of type " + existing.valueType.Name);
            }
        }
        else
        {
            rectifier.typeMapping.Add(keyInfo.key, keyInfo);
        }
    }
}

/// <summary>
/// Asks one question on a rating scale between two labelled ends.
/// </summary>
public class SurveyStageInfo : BatteryStageInfo
{
    public string label = "";
    public string title = "";
    public string question = "";
    public string lowerBound = "";
    public string upperBound = "";
    public string outputKey = "";

    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.Survey;
        }
    }

    public override string DisplayText
    {
        get
        {
            return "Survey: " + label;
        }
    }

    public override string DisplayName
    {
        get
        {
            return label;
        }
    }

    public SurveyStageInfo(string label, string title, string question, string lowerBound, string upperBound, string outputKey)
    {
        this.label = label;
        this.title = title;
        this.question = question;
        this.lowerBound = lowerBound;
        this.upperBound = upperBound;
        this.outputKey = outputKey;
    }

    public SurveyStageInfo(JsonObject data)
    {
        this.label = data["Label"];
        this.title = data["Title"];
        this.question = data["Question"];
        this.lowerBound = data["LowerBound"];
        this.upperBound = data["UpperBound"];
        this.outputKey = data["OutputKey"];
    }

    protected override void SerializeInto(JsonObject data)
    {
        data.Add("Label", label);
        data.Add("Title", title);
        data.Add("Question", question);
        data.Add("LowerBound", lowerBound);
        data.Add("UpperBound", upperBound);
        data.Add("OutputKey", outputKey);
    }

    /// <summary>
    /// The chosen point is stored under outputKey as an int, so a non-blank key is supplied here.
    /// </summary>
    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
    {
        if (!string.IsNullOrWhiteSpace(outputKey))
        {
            rectifier.unsatisfiedVariables.Remove(outputKey);
            if (!rectifier.typeMapping.ContainsKey(outputKey))
            {
                rectifier.typeMapping.Add(outputKey, new KeyInfo(outputKey, typeof(int)));
            }
        }
    }
}

/// <summary>
/// Shows plots of an assessment's stimuli. Not an AssessmentStageInfo, so the battery runner
/// does not treat it as a task to run.
/// </summary>
public class VisualizationStageInfo : BatteryStageInfo
{
    public AssessmentInfo Assessment { get; }

    public override BatteryStageType StageType
    {
        get
        {
            return BatteryStageType.Visualization;
        }
    }

    public override string DisplayText
    {
        get
        {
            return "Visualization: " + Assessment?.Name;
        }
    }

    public override string DisplayName
    {
        get
        {
            return Assessment?.Name;
        }
    }

    public VisualizationStageInfo(AssessmentInfo assessment)
    {
        Assessment = assessment;
    }

    public VisualizationStageInfo(JsonObject data)
    {
        Assessment = new AssessmentInfo(data["Assessment"], false);
    }

    protected override void SerializeInto(JsonObject data)
    {
        data.Add("Assessment", Assessment.Serialize());
    }

    public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
    {
        if (Assessment != null)
        {
            AssessmentExtensions.ExtractVariables(Assessment, rectifier);
        }
    }
}
