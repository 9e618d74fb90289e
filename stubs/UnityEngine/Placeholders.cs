// Part of the plain stand-in for the Unity engine: namespaces the app imports without using any of their types.
namespace UnityEngine.Assertions
{
    internal static class Assert
    {
    }
}

namespace TMPro
{
    internal class TMP_Text
    {
    }
}
