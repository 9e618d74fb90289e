/*
 * Defines a target track by combining four selection properties (talker, callsign, number and
 * color) with a transform collection. Each ITargetTrack call is forwarded unchanged to the
 * matching property, so the track's behavior comes entirely from which selection types are
 * assigned.
 */
using BGC.Audio;
using Stimuli.Transforms;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Target track whose talker, callsign, color and number are provided by their respective selections.
    /// </summary>
    public class TargetCRMTrack : StimulusPropertyGroup, ITargetTrack
    {
        /// <summary>
        /// Lists the selection types this property may hold. These are the types whose GetTalker
        /// and GetTalkers answer the forwarded calls below.
        /// </summary>
        [AppendSelection(typeof(CustomRandomTalker), typeof(RandomTalker), typeof(FixedTalker))]
        public ITalkerSelection TalkerSelection { get; set; }
        [AppendSelection(typeof(FixedCallsign), typeof(RandomCallsign), typeof(CustomRandomCallsign))]
        public ICallsignSelection CallsignSelection { get; set; }
        [AppendSelection(typeof(RandomNumberSelection), typeof(FixedNumberSelection), typeof(CustomRandomNumberSelection))]
        public INumberSelection NumberSelection { get; set; }
        [AppendSelection(typeof(RandomColorSelection), typeof(FixedColorSelection), typeof(CustomRandomColorSelection))]
        public IColorSelection ColorSelection { get; set; }
        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TargetTransforms { get; set; }

        #region Interface Functions
        /// <summary>
        /// Each forwarded call needs its property to be assigned. These members add no logic, and
        /// each returns exactly what the chosen selection returns.
        /// </summary>
        bool ITargetTrack.HasLevelRegulation() => TargetTransforms.HasLevelRegulation();
        Talker ITargetTrack.GetTalker() => TalkerSelection.GetTalker();
        Callsign ITargetTrack.GetCallsign() => CallsignSelection.GetCallsign();
        SelectionColor ITargetTrack.GetColor() => ColorSelection.GetSelectionColor();
        SelectionNumber ITargetTrack.GetNumber() => NumberSelection.GetSelectionNumber();
        List<Talker> ITargetTrack.GetTalkers() => TalkerSelection.GetTalkers();
        List<Callsign> ITargetTrack.GetCallsigns() => CallsignSelection.GetCallsigns();
        List<SelectionColor> ITargetTrack.GetColors() => ColorSelection.GetSelectionColors();
        List<SelectionNumber> ITargetTrack.GetNumbers() => NumberSelection.GetSelectionNumbers();
        /// <summary>
        /// The target flag is passed unchanged to TransformCollection.ApplyTransforms along with
        /// the stream.
        /// </summary>
        IBGCStream ITargetTrack.ApplyTransforms(IBGCStream inputStream, bool target) =>
             TargetTransforms.ApplyTransforms(inputStream, target);
        #endregion Interface Functions
    }
}
