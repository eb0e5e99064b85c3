namespace TripleRoyale.DailyChallenge.StickerPage.Sticker
{
    public enum StickerState
    {
        /// <summary>
        /// Active is 0, so a default sticker state is Active, not Locked.
        /// </summary>
        Active,
        Locked,
        Completed,
        Lapsed
    }
}
