/*
 * Randomly picks which ear carries the FM. How long a pick lasts depends on GenerationFrequency: a
 * fresh draw on each read (Instance), one per interval on each thread (Interval), or one per trial
 * or task in a shared field. InitiatePhase makes new draws at the start of phases, and GetBehavior
 * reads the current pick to build the two-element behavior array.
 */
using System.Collections.Generic;
using System.Threading;
using BGC.Audio;
using UnityEngine;

namespace Stimuli.FM {
    [PropertyChoiceTitle("Randomized Lateralization", "")]
    [EnumDropdownDisplay("Contralateral", "Contralateral Presentation", (int)FMOtherEar.Reference, nameof(GetModulationContraLatChoices))]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, nameof(StimulusPropertyGroupExtensions.GenFreq123))]
    public class OneEarRandomizedModulation : RandomizingStimulusPropertyGroup, IModulationPresentation {
        // private state variable
        private AudioChannel _audioChannel;
        /// <summary>
        /// Per-thread pick for Interval mode. It starts at MAX on each thread until that thread's
        /// Interval phase sets it.
        /// </summary>
        private readonly ThreadLocal<AudioChannel> _threadLocalAudioChannel = new ThreadLocal<AudioChannel>(() => AudioChannel.MAX);

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("Contralateral")]
        public FMOtherEar OtherEar { get; set; }

        /// <summary>
        /// The getter and setter route storage by GenerationFrequency. Instance reads draw anew and
        /// Instance writes are dropped, so nothing is stored. Unexpected values are logged and fall
        /// back to the shared field.
        /// </summary>
        private AudioChannel AudioChannel {
            get {
                switch (GenerationFrequency) {
                    case GenerationPhase.Instance:
                        return GetRandomValue();
                    case GenerationPhase.Interval:
                        return _threadLocalAudioChannel.Value;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        return _audioChannel;
                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _audioChannel;
                }
            }
            set {
                switch (GenerationFrequency) {
                    case GenerationPhase.Instance:
                    break;
                    case GenerationPhase.Interval:
                        _threadLocalAudioChannel.Value = value;
                        break;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        _audioChannel = value;
                        break;
                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        _audioChannel = value;
                        break;
                }
            }
        }


        /// <summary>
        /// Draws from 0 up to, but not including, the Both value; GetBehavior needs a result of 0
        /// or 1.
        /// </summary>
        private AudioChannel GetRandomValue() {
            return (AudioChannel)Randomizer.Next(0, (int) AudioChannel.Both);
        }

        /// <summary>
        /// A Task phase always redraws. Trial and Interval redraw only when they match
        /// GenerationFrequency, so a Trial-mode pick lasts through its intervals.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase) {
            switch (phase) {
                case GenerationPhase.Task:
                    this.AudioChannel = GetRandomValue();
                    break;
                case GenerationPhase.Trial:
                case GenerationPhase.Interval:
                    if (phase == GenerationFrequency) {
                        this.AudioChannel = GetRandomValue();
                    }
                    break;
                case GenerationPhase.Instance:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase: {phase}");
                    break;
            }
        }
        
        public static List<ValueNamePair> GetModulationContraLatChoices() {
            return new List<ValueNamePair>() {
                new ValueNamePair((int) FMOtherEar.Reference, FMOtherEar.Reference.ToDisplayName()),
                new ValueNamePair((int) FMOtherEar.Silence, FMOtherEar.Silence.ToDisplayName()),
            };
        }

        FMBehavior[] IModulationPresentation.GetBehavior() {
            FMBehavior[] behaviors = new FMBehavior[2];
            // The property is read once here, so even in Instance mode both array entries agree on
            // the modulated ear.
            int index = (int)AudioChannel;
            int altIndex = 1 - index;
            behaviors[index] = FMBehavior.Modulated;
            behaviors[altIndex] = OtherEar == FMOtherEar.Silence? FMBehavior.Silence : FMBehavior.Reference;
            return behaviors;
        }
    }
}
