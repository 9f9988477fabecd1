// Stand-in for the Unity engine's UnityEngine.Animations namespace: the code imports it but uses none of its types.
namespace UnityEngine.Animations
{
    /// <summary>Internal placeholder: a namespace only exists in a compiled assembly when some type is in it.</summary>
    internal static class NamespaceAnchor
    {
    }
}
