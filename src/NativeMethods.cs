/// <summary>
/// Device settings read through the platform.
/// </summary>
public static class NativeMethods
{
    /// <summary>
    /// The device volume from 0 to 1; full volume unless set.
    /// </summary>
    public static float Volume { get; set; } = 1f;

    public static float GetVolume()
    {
        return Volume;
    }
}

namespace Crossplatform
{
}
