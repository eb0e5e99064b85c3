/*
 * Declares the golden-tile progress states and their transition triggers; both are namespace-level
 * enums named States and Transitions, so another imported namespace with same-named enums makes
 * them ambiguous.
 */
using Appccelerate.StateMachine;
using UnityEngine;
using Utils;

namespace TripleRoyale.Popup.LevelOutro.GoldenTile
{
    public enum States
    {
        Idle,
        FillProgress,
        GrantReward,
        ProgressFillComplete,
    }
    
    public enum Transitions
    {
        StartFillProgress,
        ProgressBarFilled,
        OnRewardGrantComplete,
        ProgressFillComplete
    }
}
