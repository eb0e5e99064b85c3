// Stand-in for Cysharp UniTask: the game only imports the namespace, so it only has to exist.
namespace Cysharp.Threading.Tasks
{
    internal static class UniTaskNamespacePlaceholder
    {
    }
}
