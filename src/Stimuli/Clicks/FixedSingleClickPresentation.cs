using BGC.Audio;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Fixed")]
    [EnumDropdownDisplay(nameof(Value), "Leading Channel", 0, "AudioChannelLRPresentationNames")]
    public class FixedSingleClickPresentation : SimpleValueStore<AudioChannel>, ISingleClickPresentationOptions
    {
        AudioChannel ISingleClickPresentationOptions.GetLeadingAudioChannel()
        {
            return Value;
        }
    }
}
