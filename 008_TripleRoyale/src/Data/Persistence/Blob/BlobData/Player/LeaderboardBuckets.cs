/*
 * Names the three leaderboard buckets a player record can hold.
 */
namespace Data.Persistence.Blob.BlobData.Player
{
    public enum LeaderboardBuckets
    {
        A,
        B,
        C,
    }
}
