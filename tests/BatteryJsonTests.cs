/*
 * Writes a battery with a break stage and an instructions stage to JSON text and reads it back.
 * The test checks that the name is trimmed, that every field and display label survives, and that
 * serializing the loaded copy gives the same text again.
 */
using System.Linq;
using LightJson;
using Xunit;

public class BatteryJsonTests
{
    [Fact]
    public void BreakAndInstructionsStagesSurviveJsonText()
    {
        // The name's outer spaces are dropped on the way through, so the loaded name is "Morning".
        BatteryInfo battery = new BatteryInfo(" Morning ", "Two stages");
        battery.batteryStages.Add(new BreakStageInfo(125, "Rest now", true, false));
        battery.batteryStages.Add(new InstructionsStageInfo("Listen",
            new InstructionsUIElement[] { new InstructionsUITextElement("Press the button"), new InstructionsUIImageElement("arrow") }));

        string text = battery.Serialize().ToString();
        BatteryInfo loaded = new BatteryInfo(JsonValue.Parse(text).AsJsonObject, false);

        Assert.Equal("Morning", loaded.Name);
        Assert.Equal("Two stages", loaded.Description);
        Assert.Equal(2, loaded.GetStageCount());

        BreakStageInfo rest = Assert.IsType<BreakStageInfo>(loaded.batteryStages[0]);
        Assert.Equal(125, rest.breakDuration);
        Assert.Equal("Rest now", rest.breakText);
        Assert.True(rest.automaticallyEndBreak);
        Assert.False(rest.allowSkipBreak);
        // 125 seconds shows as 2 minutes (120 seconds) plus 5 seconds.
        Assert.Equal("Break: 2 minutes 5 seconds", rest.DisplayText);

        InstructionsStageInfo instructions = Assert.IsType<InstructionsStageInfo>(loaded.batteryStages[1]);
        Assert.Equal("Instructions: Listen", instructions.DisplayText);
        Assert.Equal("Press the button", Assert.IsType<InstructionsUITextElement>(instructions.instructionsElements[0]).text);
        Assert.Equal("arrow", Assert.IsType<InstructionsUIImageElement>(instructions.instructionsElements[1]).imageKey);
        // Identical text from the second round shows that nothing was lost or reordered, including
        // the image element's key.
        Assert.Equal(text, loaded.Serialize().ToString());
    }
}
