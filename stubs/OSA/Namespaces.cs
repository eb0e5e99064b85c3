// Stand-in for OSA: namespaces the game imports. A namespace exists for a referencing assembly only while it
// holds a public type, so each gets one.
using Com.TheFallenGames.OSA.Core;

namespace Com.TheFallenGames.OSA.CustomAdapters.DateTimePicker
{
    /// <summary>The date-time picker's item views holder; the leaderboard's pinned overlay row uses it.</summary>
    public class MyItemViewsHolder : BaseItemViewsHolder
    {
    }
}

namespace OSA
{
    /// <summary>Placeholder: the game imports this namespace and uses nothing from it.</summary>
    public static class OsaNamespacePlaceholder
    {
    }
}
