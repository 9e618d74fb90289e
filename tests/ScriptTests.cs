/*
 * Tests battery scripting on its own, without a scene. A script stage or conditional sub-battery
 * stage is first parsed into an InputRectificationContainer, which keeps the extern variables
 * still unsatisfied and the type of each declared variable. The stage is then executed against a
 * GlobalRuntimeContext that holds the variable values. Parse failures come out as
 * ScriptParsingException with a line and column, and execution failures as ScriptRuntimeException.
 */
using System.IO;
using BGC.Scripting;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Sharing the "engine" collection keeps xUnit from running these tests in parallel with the scene
/// tests, which set the same static PlayerLoop data path.
/// </summary>
[Collection("engine")]
public class ScriptTests
{
    public ScriptTests()
    {
        // xUnit builds a new instance for each test, so each test gets its own empty temporary
        // data folder.
        PlayerLoop.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
    }

    private static ConditionalSubBatteryStageInfo Conditional(string script, InputRectificationContainer rectifier)
    {
        // A parse failure surfaces from this helper, and the position tests assert on it here.
        ConditionalSubBatteryStageInfo stage = new ConditionalSubBatteryStageInfo("Adults", "Missing", script);
        stage.UpdateStateVarRectifier(rectifier);
        return stage;
    }

    [Fact]
    public void EditorDefaultScriptsParseAndRun()
    {
        // The editors' default scripts have to work unchanged: the default script stage runs
        // without throwing, and the default conditional, with nothing in the rectifier, answers
        // true.
        GlobalRuntimeContext context = new GlobalRuntimeContext();
        ((ScriptStageInfo)new AddScriptMode().GetNewBatteryStageUIInfo().StageInfo).Execute(context);

        ConditionalSubBatteryStageInfo conditional =
            (ConditionalSubBatteryStageInfo)new AddConditionalSubBatteryMode().GetNewBatteryStageUIInfo().StageInfo;
        conditional.batteryName = "Missing";
        conditional.UpdateStateVarRectifier(new InputRectificationContainer());
        Assert.True(conditional.ShouldRunBattery(context));
    }

    [Fact]
    public void ScriptStageSetsTwiceFromAge()
    {
        ScriptStageInfo stage = new ScriptStageInfo("Double", "extern int age;\nglobal int twice;\n\nvoid Run()\n{\n    twice = age * 2;\n}");
        InputRectificationContainer rectifier = new InputRectificationContainer();
        stage.UpdateStateVarRectifier(rectifier);
        // Parsing lists age as unsatisfied because it is extern and must come from the context.
        // twice is declared global, so it is typed but not listed.
        Assert.Equal(new[] { "age" }, rectifier.unsatisfiedVariables);
        Assert.Equal(typeof(int), rectifier.typeMapping["age"].valueType);
        Assert.Equal(typeof(int), rectifier.typeMapping["twice"].valueType);

        GlobalRuntimeContext context = new GlobalRuntimeContext();
        context.SetVariable("age", 21);
        stage.Execute(context);
        Assert.Equal(42, context.GetVariable<int>("twice"));
        // With age 21, Run sets twice to 42. Serialize then writes both variables.
        Assert.Equal("{\"age\":21,\"twice\":42}", context.Serialize().ToString());
    }

    [Fact]
    public void ConditionalStageAnswersFromContextVariable()
    {
        InputRectificationContainer rectifier = new InputRectificationContainer();
        // Seeding adult as unsatisfied shows that a script declaring it global removes it, which
        // leaves only the extern age.
        rectifier.unsatisfiedVariables.Add("adult");
        ConditionalSubBatteryStageInfo stage = Conditional(
            "extern int age;\nglobal bool adult;\n\nbool RunBattery()\n{\n    adult = age >= 18;\n    return adult;\n}", rectifier);
        Assert.Equal(new[] { "age" }, rectifier.unsatisfiedVariables);
        Assert.Equal(typeof(bool), rectifier.typeMapping["adult"].valueType);

        GlobalRuntimeContext context = new GlobalRuntimeContext();
        context.SetVariable("age", 12);
        // With age 12, the check age >= 18 fails, so RunBattery returns false and also stores
        // false in adult.
        Assert.False(stage.ShouldRunBattery(context));
        Assert.False(context.GetVariable<bool>("adult"));
    }

    /// <summary>
    /// Expected positions: 3,16 is just past "return true", where the semicolon is missing. 1,1 is
    /// for a script with no RunBattery. 1,5 is the name after the wrong return type. 3,5 is a
    /// global declared inside the function.
    /// </summary>
    [Theory]
    [InlineData("bool RunBattery()\n{\n    return true\n}", 3, 16)]
    [InlineData("void Run()\n{\n}", 1, 1)]
    [InlineData("int RunBattery()\n{\n    return 1;\n}", 1, 5)]
    [InlineData("bool RunBattery()\n{\n    global int x;\n    return true;\n}", 3, 5)]
    public void BadConditionalScriptFailsAtItsPosition(string script, int line, int column)
    {
        ScriptParsingException error = Assert.Throws<ScriptParsingException>(() => Conditional(script, new InputRectificationContainer()));
        Assert.Equal((line, column), (error.line, error.column));
    }

    /// <summary>
    /// Runtime cases: writing index 1 of a zero-length array, and an extern age that the context
    /// never set, whose message names the variable.
    /// </summary>
    [Theory]
    [InlineData("void Run()\n{\n    int[] none = new int[0];\n    none[1] = 2;\n}", "Index was outside")]
    [InlineData("extern int age;\nvoid Run()\n{\n}", "age")]
    public void ScriptStageErrorsSurfaceAsRuntimeException(string script, string message)
    {
        ScriptRuntimeException error = Assert.Throws<ScriptRuntimeException>(() => new ScriptStageInfo("Fails", script).Execute(new GlobalRuntimeContext()));
        Assert.Contains(message, error.Message);
    }
}
