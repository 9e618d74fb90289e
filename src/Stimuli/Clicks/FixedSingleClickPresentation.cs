/*
 * Fixed leading channel for the single dichotic click, chosen from a dropdown; the stored Value is
 * returned unchanged, and the renderer sends the other click to its flip.
 */
using BGC.Audio;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Fixed")]
    [EnumDropdownDisplay(nameof(Value), "Leading Channel", (int)AudioChannel.Left, "AudioChannelLRPresentationNames")]
    public class FixedSingleClickPresentation : SimpleValueStore<AudioChannel>, ISingleClickPresentationOptions
    {
        AudioChannel ISingleClickPresentationOptions.GetLeadingAudioChannel()
        {
            return Value;
        }
    }
}
