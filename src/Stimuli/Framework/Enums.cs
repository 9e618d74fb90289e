namespace Stimuli
{
    /// <summary>
    /// When a randomized value is drawn again. The order (Instance=0 .. Task=3) is relied on by the
    /// option lists and the attribute defaults. The six names after Task are only used by the
    /// test-duration rules of the algorithms.
    /// </summary>
    public enum GenerationPhase
    {
        Instance = 0,
        Interval,
        Trial,
        Task,
        Orientation,
        Transition,
        Instruction,
        Base,
        Practice,
        Probe
    }

    /// <summary>Numerically mirrors GenerationPhase; only used in attribute defaults.</summary>
    public enum GenerationFrequency
    {
        Generate_Per_Instance = 0,
        Generate_Per_Interval = 1,
        Generate_Per_Trial = 2,
        Generate_Once_Before_Block = 3
    }

    public enum TaskType
    {
        _4I2A,
        _4I2C,
        _3I2A,
        CRMGrid,
        REABX,
        DSI
    }

    public enum SwipeTargetDirection
    {
        Right,
        Left,
        Up,
        Down
    }

    public enum SwipeOrientation
    {
        LeftRight,
        UpDown
    }

    public enum CarrierScheme
    {
        Tone,
        ToneCollection,
        Stream
    }
}

namespace Stimuli.Synthesized
{
    public enum FrequencyDistribution
    {
        Exponential,
        Linear
    }
}

namespace Stimuli.Clicks
{
    public enum FollowingChannelBehavior
    {
        Same,
        Opposite,
        Both
    }
}

namespace Stimuli.FM
{
    public enum FMBehavior
    {
        Silence,
        Reference,
        Modulated,
        InverseModulated
    }

    public enum FMOtherEar
    {
        Reference,
        Silence
    }

    public enum FMBothEarsModulation
    {
        Inverted,
        Diotic,
        MAX
    }
}

namespace Stimuli.STM
{
    public enum RippleDirection
    {
        Up = 0,
        Down = 1,
        MAX
    }
}

namespace Stimuli.MultiBurst
{
    public enum DecoherencePattern
    {
        Rectangular,
        Diminishing
    }

    public enum ToneDistribution
    {
        Linear,
        Exponential
    }

    /// <summary>Order relied on: None and TargetExclusion come before MaskerSelection.</summary>
    public enum IntervalMirroring
    {
        None,
        TargetExclusion,
        MaskerSelection
    }
}

namespace Stimuli.SpatialRelease
{
    /// <summary>Values 0..7 name the audio files ("00".."07"); MAX means none.</summary>
    public enum Callsign
    {
        Charlie = 0,
        Ringo,
        Laker,
        Hopper,
        Arrow,
        Tiger,
        Eagle,
        Baron,
        MAX
    }

    public enum SelectionColor
    {
        Blue = 0,
        Red,
        White,
        Green,
        MAX
    }

    public enum SelectionNumber
    {
        _1 = 0,
        _2,
        _3,
        _4,
        _5,
        _6,
        _7,
        _8,
        MAX
    }

    /// <summary>Talkers 0-3 are male, 4-7 female.</summary>
    public enum Talker
    {
        _0 = 0,
        _1,
        _2,
        _3,
        _4,
        _5,
        _6,
        _7,
        MAX
    }
}

namespace Stimuli.Algorithms.SimpleStaircase
{
    public enum StaircaseParameter
    {
        Unassigned = 0,
        StaircaseParameter
    }
}

namespace Stimuli.Algorithms.AdaptiveScan
{
    public enum AdaptiveScanParameter
    {
        Unassigned = 0,
        ScanParameter
    }
}

namespace Stimuli.Algorithms.ConstantStimulus
{
    public enum ConstantStimulusParameter
    {
        Unassigned = 0,
        Dimension_1,
        Dimension_2,
        Dimension_3,
        Dimension_4,
        MAX
    }
}

namespace Stimuli.Algorithms.StagedStaircase
{
    public enum StaircaseStage
    {
        Stage1,
        Stage2,
        Stage3
    }
}
