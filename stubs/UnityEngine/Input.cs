// Part of the plain stand-in for the Unity engine: pointer input, set by the host.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }
}
