/*
 * Reward kinds; NONE is 0, and UNDO, SHUFFLE and WAND equal the PowerUpType numbers.
 */
using UnityEngine.Rendering;

namespace TripleRoyale.Reward
{
    public enum GameRewardType
    {
        NONE,
        UNDO,
        SHUFFLE,
        WAND,
    }
}
