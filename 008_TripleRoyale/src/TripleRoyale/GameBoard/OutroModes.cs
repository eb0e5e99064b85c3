/*
 * Names the variants of the end of level screen.
 */
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    public enum OutroModes
    {
        NormalOutro,
        Tutorial,
        ChapterComplete,
        BonusLevel
    }
}
