/*
 * Holds one StickerState that callers set and read back. It keeps the enum's default until
 * SetStickerState is first called.
 */
namespace TripleRoyale.DailyChallenge.StickerPage.Sticker
{
    public class DailyChallengeStickerManager
    {
        private StickerState _currentStickerState;

        public void SetStickerState(StickerState newStickerState)
        {
            _currentStickerState = newStickerState;
        }

        public StickerState GetStickerState()
        {
            return _currentStickerState;
        }
    }
}
