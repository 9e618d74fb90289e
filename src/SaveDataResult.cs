/// <summary>
/// Outcome of storing a battery or shared assessment under a name.
/// </summary>
public enum SaveDataResult
{
    None = 0,
    SavedNew,
    Overwritten,
    OverwriteLocked,
    OverwriteQuery
}
