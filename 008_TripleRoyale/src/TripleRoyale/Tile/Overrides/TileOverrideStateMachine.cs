/*
 * Declares the per-tile override states and transition triggers. Most triggers name a step from
 * one state to the next; OnUndo and OnWand are named for power-ups instead. Idle is the default.
 */
using Appccelerate.StateMachine;
using UnityEngine;

namespace TripleRoyale.Tile.Overrides
{
    public enum States
    {
        Idle,
        Initialize,
        Hidden,
        Revealed,
        Click,
        TileRack,
        Disappear,
    }

    public enum Transitions
    {
        OnInitialize,
        InitializeToHidden,
        HiddenToRevealed,
        RevealedToClick,
        ClickToTileRack,
        TileRackToDisappear,
        OnUndo,
        OnWand,
        TileToRevealed,
        InitializeToRevealed
    }
}
