// Stand-in for the Unity engine: the UnityEngine.Assertions namespace, which the game imports without using.
namespace UnityEngine.Assertions
{
    /// <summary>Placeholder: a namespace exists for a referencing assembly only while it holds a public type.</summary>
    public static class AssertionsNamespacePlaceholder
    {
    }
}
