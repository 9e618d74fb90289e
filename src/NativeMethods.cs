using System;
using System.Globalization;

/// <summary>
/// Device settings read through the platform.
/// </summary>
public static class NativeMethods
{
    /// <summary>
    /// The device volume from 0 to 1. The stand-in device takes it from the environment variable DEVICE_VOLUME;
    /// full volume unless set.
    /// </summary>
    public static float GetVolume()
    {
        return float.TryParse(Environment.GetEnvironmentVariable("DEVICE_VOLUME"), NumberStyles.Float, CultureInfo.InvariantCulture, out float volume)
            ? volume
            : 1f;
    }
}

namespace Crossplatform
{
}
