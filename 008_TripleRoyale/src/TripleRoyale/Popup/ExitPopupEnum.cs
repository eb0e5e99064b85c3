/*
 * Names the quit context an exit popup handles; GameQuit is 0, the default value.
 */
using UnityEngine;

namespace TripleRoyale.Popup
{
    public enum ExitPopupEnum
    {
        GameQuit,
        DailyChallengeQuit,
        BonusLevelQuit
    }
}
