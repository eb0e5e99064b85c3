using UnityEngine;

namespace TripleRoyale.DailyChallenge.RewardPanel
{
    public enum SlotType
    {
        /// <summary>
        /// NormalSlot is 0, the default for an unset slot.
        /// </summary>
        NormalSlot,
        RewardSlot
    }
}
