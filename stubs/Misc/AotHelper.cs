// Stand-in for Newtonsoft.Json-for-Unity's AotHelper (absent from the official package): the AOT hints are no-ops on .NET.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureType<T>() where T : new()
        {
        }

        public static void EnsureList<T>()
        {
        }

        public static void EnsureDictionary<TKey, TValue>()
        {
        }
    }
}
