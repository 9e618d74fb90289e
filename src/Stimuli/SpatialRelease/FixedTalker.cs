/*
 * Presents one talker picked from a dropdown and reports it both as the current talker and as the
 * sole member of the talker list.
 */
using System.Collections.Generic;
using BGC.Localization;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Talker", "", ChoiceRenderingModifier.Normal)]
    [EnumDropdownDisplay("Talker", "Talker", 0, "GetTalkersList")]
    public class FixedTalker : StimulusPropertyGroup, ITalkerSelection
    {
        [DisplayInputField("Talker")]
        public Talker Talker { get; set; }

        Talker ITalkerSelection.GetTalker() => Talker;
        List<Talker> ITalkerSelection.GetTalkers() => new List<Talker> { Talker };

        /// <summary>
        /// Builds the dropdown entries named in the EnumDropdownDisplay attribute. It makes one
        /// pair per talker below MAX, each pairing the int value with its clean-string label.
        /// </summary>
        public static List<ValueNamePair> GetTalkersList()
        {
            var list = new List<ValueNamePair>();

            for (var talker = Talker._0; talker < Talker.MAX; talker++)
            {
                list.Add(new ValueNamePair((int)talker, talker.ToCleanString()));
            }

            return list;
        }
    }
}
