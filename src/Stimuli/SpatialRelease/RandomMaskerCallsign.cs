/*
 * Picks a random masker callsign from every callsign and caches it until a Task phase resets it. A
 * Trial phase also resets it when GenerationFrequency is Trial. With exclusivity on, the target's
 * current callsign and the masking track's current callsign are removed from the pool before the
 * pick.
 */
using System;
using System.Collections.Generic;
using BGC.DataStructures.Generic;
using BGC.DataStructures.LambdaTrees;
using UnityEngine;

namespace Stimuli.SpatialRelease {
    [PropertyChoiceTitle("Random Callsign", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, nameof(StimulusPropertyGroupExtensions.GenFreq23))]
    [BoolDisplay("EnforceExclusivity", "Enforce Callsign Exclusivity", true)]
    public class RandomMaskerCallsign : RandomizingStimulusPropertyGroup, IMaskerCallsignSelection {
        /// <summary>
        /// MAX means nothing has been drawn since the last reset.
        /// </summary>
        private Callsign _callsign = Callsign.MAX;
        
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }
        
        /// <summary>
        /// Interval and Instance phases keep the cached callsign.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase) {
            switch (phase) {
                case GenerationPhase.Task:
                    _callsign = Callsign.MAX;
                    break;
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency) {
                        _callsign = Callsign.MAX;
                    }
                    break;
                case GenerationPhase.Instance:
                case GenerationPhase.Interval:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        /// <summary>
        /// Builds a new list on each call with every callsign from Charlie up to, but not
        /// including, MAX, so removing entries affects only that call.
        /// </summary>
        private List<Callsign> GetCallsigns() {
            List<Callsign> list = new List<Callsign>();
            for (Callsign c = Callsign.Charlie; c < Callsign.MAX; ++c) {
                list.Add(c);
            }
            return list;
        }
        
        Callsign IMaskerCallsignSelection.GenerateCallsign(ITargetTrack targetTrack, IMaskingTrack maskingTrack) {
            // A cached pick is returned as is, even if the target's callsign has changed since.
            if (_callsign != Callsign.MAX) {
                return _callsign;
            }

            List<Callsign> availableCallsigns = GetCallsigns();
            // Example: with the target on Charlie and the masking track on another callsign, both
            // are removed, and the pick comes from those left.
            if (EnforceExclusivity) {
                availableCallsigns.Remove(targetTrack.GetCallsign());
                availableCallsigns.Remove(maskingTrack.GetCallsign());
            }
            _callsign = SpatialReleaseEnumExtensions.GetRandomElement(availableCallsigns, Randomizer);
            return _callsign;
        }

        Callsign IMaskerCallsignSelection.GetCallsign() {
            return _callsign;
        }
    }
}
