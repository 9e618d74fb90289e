/*
 * Holds a stimulus setting's value, either fixed or roving. Fixed stores keep a typed Value, and
 * the double store can pair it with a standard that mirrors the target or is set separately.
 * Roving properties draw from one of the range classes with the group's Randomizer.
 * StimulusCollection.InitiatePhase passes every phase to each group, and each roving property
 * redraws only at its own phase. Reads in between return the stored or per-thread value.
 */
using System;
using System.Threading;

namespace Stimuli
{
    [PropertyChoiceTitle("Fixed")]
    public class SimpleValueStore<T> : StimulusPropertyGroup
    {
        [DisplayInputField("Value")]
        public T Value { get; set; }
    }

    /// <summary>A fixed value for the target, with a standard (reference) that mirrors it or is set apart.</summary>
    public class SimpleDoubleValueStore : SimpleValueStore<double>
    {
        [AppendSelection(typeof(MirroredStandardBehavior<double>), typeof(SplitStandardBehavior<double>))]
        public IStandardBehavior<double> StandardBehavior { get; set; }

        /// <summary>
        /// The standard behavior receives the target Value: Mirrored returns it as it is, while
        /// Split ignores it and returns its own StandardValue.
        /// </summary>
        public double GetValue(bool target) => target ? Value : StandardBehavior.GetStandard(Value);
    }

    [PropertyChoiceTitle("Same As Target")]
    public class MirroredStandardBehavior<T> : StimulusPropertyGroup, IStandardBehavior<T>
    {
        T IStandardBehavior<T>.GetStandard(T value) => value;
    }

    [PropertyChoiceTitle("Separate Standard")]
    public class SplitStandardBehavior<T> : StimulusPropertyGroup, IStandardBehavior<T>
    {
        [DisplayInputField("StandardValue")]
        public T StandardValue { get; set; }

        T IStandardBehavior<T>.GetStandard(T value) => StandardValue;
    }

    public class FixedSimpleValueBehavior<T> : SimpleValueStore<T>, ISimpleValueBehavior<T>
    {
        T ISimpleValueBehavior<T>.GetValue() => Value;
    }

    /// <summary>
    /// A value drawn again at the chosen generation phase: Instance draws on every read, Interval keeps
    /// one value per building thread, Trial and Task keep one stored value. Task always redraws.
    /// (The property is not named GenerationFrequency: that name is the enum used in the subclasses' attributes.)
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    public abstract class RovingProperty<T> : RandomizingStimulusPropertyGroup
    {
        private T storedValue;
        /// <summary>
        /// A ThreadLocal created without a factory: a thread that never received the Interval phase
        /// reads default(T), which is 0 for the numeric subclasses. The phase must therefore be
        /// initiated on the thread that builds the interval.
        /// </summary>
        private readonly ThreadLocal<T> intervalValue = new ThreadLocal<T>();

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationPhase { get; set; }

        protected abstract T Draw();

        protected T CurrentValue
        {
            get
            {
                switch (GenerationPhase)
                {
                    // Draws afresh on every read, so two reads within one interval can differ.
                    case GenerationPhase.Instance: return Draw();
                    case GenerationPhase.Interval: return intervalValue.Value;
                    default: return storedValue;
                }
            }
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            // Goes on to draw on Task, or on the property's own phase unless that phase is
            // Instance. Example: a Trial setting redraws on Trial and on Task and ignores
            // Interval; an Instance setting ignores every phase but Task.
            if (phase != GenerationPhase.Task && (phase == GenerationPhase.Instance || phase != GenerationPhase))
            {
                return;
            }

            if (GenerationPhase == GenerationPhase.Interval)
            {
                // Sets only the calling thread's value; other building threads keep their own.
                intervalValue.Value = Draw();
            }
            else
            {
                // An Instance setting also reaches this on the Task phase, yet its reads keep
                // drawing afresh.
                storedValue = Draw();
            }
        }
    }

    public abstract class RandomizingDoubleProperty : RovingProperty<double>
    {
        [AppendSelection(typeof(BoundedRovingRange), typeof(RadialRovingRange), typeof(FactorRovingRange))]
        public IRovingRange RovingRange { get; set; }

        public double DoubleValue => CurrentValue;

        /// <summary>The largest value the active range can give.</summary>
        public double UpperBound => RovingRange.GetMaximum();

        protected override double Draw() => RovingRange.Draw(Randomizer);
    }

    public abstract class RandomizingLinearDoubleProperty : RovingProperty<double>
    {
        /// <summary>
        /// Offers only the additive ranges; the factor range is not among the choices.
        /// </summary>
        [AppendSelection(typeof(BoundedRovingRange), typeof(RadialRovingRange))]
        public IRovingRange RovingRange { get; set; }

        public double DoubleValue => CurrentValue;

        protected override double Draw() => RovingRange.Draw(Randomizer);
    }

    public abstract class RandomizingIntProperty : RovingProperty<int>
    {
        [AppendSelection(typeof(BoundedIntRovingRange), typeof(RadialIntRovingRange))]
        public IIntRovingRange RovingRange { get; set; }

        public int IntValue => CurrentValue;

        protected override int Draw() => RovingRange.Draw(Randomizer);
    }

    public class RovingSimpleDoubleValueBehavior : RandomizingDoubleProperty, ISimpleValueBehavior<double>
    {
        double ISimpleValueBehavior<double>.GetValue() => DoubleValue;
    }

    public class RovingIntValueBehavior : RandomizingIntProperty, ISimpleValueBehavior<int>
    {
        int ISimpleValueBehavior<int>.GetValue() => IntValue;
    }

    // Roving modes. Their display keys are declared on the roving setting that holds them.

    public interface IRovingRange
    {
        double Draw(Random randomizer);
        /// <summary>
        /// The largest value Draw can approach; RandomizingDoubleProperty.UpperBound reports it.
        /// </summary>
        double GetMaximum();
    }

    public interface IIntRovingRange
    {
        int Draw(Random randomizer);
    }

    [PropertyChoiceTitle("Bounds")]
    public class BoundedRovingRange : StimulusPropertyGroup, IRovingRange
    {
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }

        /// <summary>
        /// Uniform over [LowerBound, UpperBound), since NextDouble stays below 1. Example: bounds
        /// 3.2 and 4.8 give values from 3.2 up to 4.8.
        /// </summary>
        double IRovingRange.Draw(Random randomizer) => LowerBound + randomizer.NextDouble() * (UpperBound - LowerBound);
        double IRovingRange.GetMaximum() => UpperBound;
    }

    [PropertyChoiceTitle("Central Value and Radius")]
    public class RadialRovingRange : StimulusPropertyGroup, IRovingRange
    {
        [DisplayInputField("CentralValue")]
        public double CentralValue { get; set; }

        [DisplayInputField("RovingRadius")]
        public double RovingRadius { get; set; }

        /// <summary>
        /// Uniform over [Central - Radius, Central + Radius). Example: 4.0 and 0.8 give values from
        /// 3.2 up to 4.8, and GetMaximum reports 4.8.
        /// </summary>
        double IRovingRange.Draw(Random randomizer) => CentralValue + (2.0 * randomizer.NextDouble() - 1.0) * RovingRadius;
        double IRovingRange.GetMaximum() => CentralValue + RovingRadius;
    }

    /// <summary>Log-uniform between CentralValue / factor and CentralValue * factor.</summary>
    [PropertyChoiceTitle("Central Value and Radial Factor")]
    public class FactorRovingRange : StimulusPropertyGroup, IRovingRange
    {
        [DisplayInputField("CentralValue")]
        public double CentralValue { get; set; }

        [DisplayInputField("RovingRadialFactor")]
        public double RovingRadialFactor { get; set; }

        /// <summary>
        /// The exponent is uniform in [-1, 1). Example: CentralValue 4 and factor 2 give values
        /// from 2 up to 8, as likely below 4 as above it. A factor of 1 always gives CentralValue.
        /// </summary>
        double IRovingRange.Draw(Random randomizer) =>
            CentralValue * Math.Pow(RovingRadialFactor, 2.0 * randomizer.NextDouble() - 1.0);
        double IRovingRange.GetMaximum() => CentralValue * RovingRadialFactor;
    }

    [PropertyChoiceTitle("Bounds")]
    public class BoundedIntRovingRange : StimulusPropertyGroup, IIntRovingRange
    {
        [DisplayInputField("LowerBound")]
        public int LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public int UpperBound { get; set; }

        /// <summary>
        /// Random.Next excludes its upper argument, hence the +1: bounds 8 and 12 draw 8 to 12
        /// inclusive. An UpperBound more than one below LowerBound makes Next throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        int IIntRovingRange.Draw(Random randomizer) => randomizer.Next(LowerBound, UpperBound + 1);
    }

    [PropertyChoiceTitle("Central Value and Radius")]
    public class RadialIntRovingRange : StimulusPropertyGroup, IIntRovingRange
    {
        [DisplayInputField("CentralValue")]
        public int CentralValue { get; set; }

        [DisplayInputField("RovingRadius")]
        public int RovingRadius { get; set; }

        /// <summary>
        /// Central 10 and radius 2 draw 8 to 12 inclusive. A radius of 0 always gives CentralValue,
        /// and a negative radius makes Next throw.
        /// </summary>
        int IIntRovingRange.Draw(Random randomizer) => randomizer.Next(CentralValue - RovingRadius, CentralValue + RovingRadius + 1);
    }
}
