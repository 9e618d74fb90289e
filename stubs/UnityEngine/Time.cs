// Part of the plain stand-in for the Unity engine: the clock, advanced by the host's frame loop.
namespace UnityEngine
{
    public static class Time
    {
        internal static int frame;

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }
    }
}
