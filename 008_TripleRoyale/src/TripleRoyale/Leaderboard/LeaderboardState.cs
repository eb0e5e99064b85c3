namespace TripleRoyale.Leaderboard
{
    /// <summary>
    /// Lifecycle of one leaderboard event, in time order. None is 0, the default: before the
    /// preparation window or with no event. Saved in LeaderboardProgressionData ("lbs") as its
    /// number, so the order must not change.
    /// </summary>
    public enum LeaderboardState
    {
        None,
        Preparation,
        Unlocked,
        Active,
        Completed,
        Claimed,
        Expired
    }
}
