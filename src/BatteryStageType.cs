/// <summary>
/// The kinds of battery stage, written to JSON by name. MAX marks an unknown type when parsing and
/// the absence of an editor in AddSpecialModeBase.
/// </summary>
public enum BatteryStageType
{
    SubBattery = 0,
    ConditionalSubBattery,
    SharedAssessment,
    AssessmentNotFound,
    LocalAssessment,
    Break,
    Input,
    Survey,
    Report,
    Script,
    Instructions,
    Visualization,
    MatrixReasoning,
    DogsAndMonkeys,

    MAX
}
