/*
 * Names the kinds of play session the game board can run.
 */
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    public enum GameplayModes
    {
        Tutorial,
        NormalGamePlay,
        DailyChallenge,
        BonusLevel
    }
}
