// Working replacement of the maker's toolkit, called members only: time stamps and the logger type.
using System;

namespace BGC.Utility
{
    public static class Epoch
    {
        /// <summary>Seconds since the Unix epoch (UTC), sub-millisecond.</summary>
        public static double Time => (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
    }
}

namespace BGC.Debugging
{
    /// <summary>Only named through a using alias by the app.</summary>
    public static class Logger
    {
    }
}
