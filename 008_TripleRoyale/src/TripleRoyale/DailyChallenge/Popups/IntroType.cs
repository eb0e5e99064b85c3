using UnityEngine;

namespace TripleRoyale.DailyChallenge.Popups
{
    /// <summary>
    /// Two of the values cover the next sticker, each reached through a different trigger.
    /// </summary>
    public enum IntroType
    {
        Intro,
        NextStickerOnLockedStickerClick,
        NextStickerOnOutro
    }
}
