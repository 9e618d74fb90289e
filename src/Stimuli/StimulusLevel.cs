/*
 * Provides the choices for a stimulus presentation level, each implementing IStimulusLevel:
 * controlled, fixed and roving single levels, plus a dichotic level built from a leading ear, a
 * louder-ear level and a softer-ear level. Single-level types report IsDichotic false and return
 * the same value for both ears from GetStimulusLevels. The dichotic type has no single level, so
 * callers check IsDichotic and read the (left, right) pair instead. The random leading-ear types
 * draw a channel when a generation phase starts and cache it, or draw on every read when set to
 * Instance.
 */
using System;
using BGC.Audio;
using BGC.Scripting;
using BGC.UI;
using Stimuli.Transforms;
using UnityEngine;

namespace Stimuli
{
    [DoubleFieldDisplay("BaseValue", "Base Presentation Level", 50, -100, 100, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Presentation Level", 0, -100, 100, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Presentation Level", -20, -100, 100, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Presentation Level", 90, -100, 100, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100, "dB")]
    public class ControlledStimulusLevel : ControlledSimpleDoubleProperty, IStimulusLevel
    {
        /// <summary>
        /// Reads the current value kept by the ControlledSimpleDoubleProperty base.
        /// </summary>
        double IStimulusLevel.GetStimulusLevel() { return GetValue(); }
        bool IStimulusLevel.IsDichotic() { return false; }
        (double, double) IStimulusLevel.GetStimulusLevels() { double v = GetValue(); return (v, v); }
    }
    
    [PropertyChoiceTitle("Dichotic Level")]
    public class DichoticStimulusLevel : StimulusPropertyGroup, IStimulusLevel
    {
        [AppendSelection(typeof(LeftLeadingEar), typeof(RightLeadingEar), typeof(RandomLeadingEar))]
        [PropertyGroupTitle("Louder Ear", "")]
        public ILeadingEar LeadingEar { get; set; }
        
        [AppendSelection(typeof(FixedLouderEarLevel), typeof(RovingLouderEarLevel), typeof(ControlledLouderEarLevel))]
        public ILouderEarLevel LouderEarLevel { get; set; }
        
        [AppendSelection(typeof(RatioSofterEarLevel), typeof(FixedSofterEarLevel), typeof(DisabledSofterEarLevel), 
            typeof(RovingSofterEarLevel), typeof(ControlledSofterEarLevel))]
        public ISofterEarLevel SofterEarLevel { get; set; }

        /// <summary>
        /// Returns NaN because the two ears carry different levels; when IsDichotic is true, use
        /// GetStimulusLevels instead.
        /// </summary>
        double IStimulusLevel.GetStimulusLevel() { return double.NaN; }
        bool IStimulusLevel.IsDichotic() { return true; }
        
        (double, double) IStimulusLevel.GetStimulusLevels() 
        {
            // The louder level is read first because the softer ear's level is computed from it.
            double louder = LouderEarLevel.GetLevel();
            double softer = SofterEarLevel.GetLevel(louder);
            AudioChannel channel = LeadingEar.Channel();
            // The tuple is (left, right). A left leading ear puts the louder level first and a
            // right leading ear puts it second. Example: louder 60, softer 50 and Right gives (50,
            // 60).
            switch (channel) 
            {
                case AudioChannel.Left: return (louder, softer);
                case AudioChannel.Right: return (softer, louder);
                // Any other channel is logged, and both ears then get the louder level.
                default: 
                    Debug.LogError($"Unexpected AudioChannel: {channel}");
                    return (louder, louder);
            }
        }
    }

    
    [DoubleFieldDisplay("Value", "Presentation Level", 50, -100, 100, "dB")]
    public class FixedStimulusLevel : SimpleValueStore<double>, IStimulusLevel
    {
        /// <summary>
        /// Returns the value held by SimpleValueStore unchanged; both ears share it.
        /// </summary>
        double IStimulusLevel.GetStimulusLevel() { return Value; }
        bool IStimulusLevel.IsDichotic() { return false; }
        (double, double) IStimulusLevel.GetStimulusLevels() { double v = Value; return (v, v); }
    }
    
    [PropertyChoiceTitle("Left")]
    public class LeftLeadingEar : StimulusPropertyGroup, ILeadingEar 
    {
        AudioChannel ILeadingEar.Channel() { return AudioChannel.Left; }
    }

    [PropertyChoiceTitle("Right")]
    public class RightLeadingEar : StimulusPropertyGroup, ILeadingEar
    {
        AudioChannel ILeadingEar.Channel() { return AudioChannel.Right; }
    }

    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq0123")]
    public class RandomLeadingEar : RandomizingStimulusPropertyGroup, ILeadingEar
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// Channel cached by InitiatePhase. It is read for every generation frequency except
        /// Instance.
        /// </summary>
        private AudioChannel  _audioChannel;

        private AudioChannel AudioChannel
        {
            get 
            {
                // Instance draws a fresh channel on every read, so two reads within one trial can
                // differ. Task, Interval and Trial all return the cached draw.
                switch (GenerationFrequency) 
                {
                    case GenerationPhase.Instance: return GetRandomValue();
                    case GenerationPhase.Task: case GenerationPhase.Interval: case GenerationPhase.Trial: return _audioChannel;
                    default: 
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _audioChannel;
                }
            }
        }

        private AudioChannel GetRandomValue() 
        {
            // Draws an integer from the range spanning the Left and Right enum values and casts it
            // back to AudioChannel.
            return (AudioChannel)Randomizer.Next((int)AudioChannel.Left, (int)AudioChannel.Right+1); 
        }

        /// <summary>
        /// A Task start always redraws, so each task begins with a new channel whatever the
        /// frequency. Example with frequency Trial: the Task start draws, Interval starts are
        /// ignored, each Trial start redraws, and Channel returns the cached value in between.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _audioChannel = GetRandomValue();
                    break;
                case GenerationPhase.Trial: case GenerationPhase.Interval:
                    if (phase != GenerationFrequency)
                        break;
                    _audioChannel = GetRandomValue();
                    break;
                // Nothing is cached for Instance, because the getter draws on each read.
                case GenerationPhase.Instance:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase: {phase}");
                    break;
            }
        }

        AudioChannel ILeadingEar.Channel() { return AudioChannel; }
    }

    /// <summary>
    /// Draws and caches exactly as RandomLeadingEar does; only the choice list named in the
    /// dropdown attribute differs.
    /// </summary>
    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    public class ReducedRandomLeadingEar : RandomizingStimulusPropertyGroup, ILeadingEar
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        private AudioChannel _audioChannel;

        private AudioChannel AudioChannel
        {
            get 
            {
                switch (GenerationFrequency) 
                {
                    case GenerationPhase.Instance: return GetRandomValue();
                    case GenerationPhase.Task: case GenerationPhase.Interval: case GenerationPhase.Trial: return _audioChannel;
                    default: 
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _audioChannel;
                }
            }
        }

        private AudioChannel GetRandomValue() 
        {
            return (AudioChannel)Randomizer.Next((int)AudioChannel.Left, (int)AudioChannel.Right+1); 
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _audioChannel = GetRandomValue();
                    break;
                case GenerationPhase.Trial: case GenerationPhase.Interval:
                    if (phase != GenerationFrequency)
                        break;
                    _audioChannel = GetRandomValue();
                    break;
                case GenerationPhase.Instance:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase: {phase}");
                    break;
            }
        }

        AudioChannel ILeadingEar.Channel() { return AudioChannel; }
    }


    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Presentation Level Lower Bound", 47, -100, 100, "dB")]
    [DoubleFieldDisplay("UpperBound", "Presentation Level Upper Bound", 53, -100, 100, "dB")]
    [DoubleFieldDisplay("CentralValue", "Presentation Level Central Value", 50, -100, 100, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Presentation Level Roving Radius", 3, 0, 100, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Presentation Level Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingStimulusLevel : RandomizingDoubleProperty, IStimulusLevel
    {
        /// <summary>
        /// DoubleValue is the roving value held by RandomizingDoubleProperty, and both ears get it.
        /// </summary>
        double IStimulusLevel.GetStimulusLevel() { return DoubleValue; }
        bool IStimulusLevel.IsDichotic() { return false; }
        (double, double) IStimulusLevel.GetStimulusLevels() { double v = DoubleValue; return (v, v); }
    }
}
