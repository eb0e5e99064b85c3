namespace TripleRoyale.Leaderboard
{
    /// <summary>
    /// Model of a leaderboard row, holding the data needed to display an item
    /// without creating a MyListItemViewsHolder instance for it.
    /// </summary>
    public class MyListItemModel
    {
        /// <summary>
        /// Rank is 1-based and matches the row's position in the list.
        /// </summary>
        public long PlayerRank;
        public string PlayerName;
        public long PlayerScore;
        public string PlayerId;
    }
}
