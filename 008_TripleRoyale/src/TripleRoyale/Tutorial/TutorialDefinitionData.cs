/*
 * Enums describing a tutorial: when it triggers, what it points at, where its marker sits, and how
 * it is marked seen, finished and dismissed. All but DismissalType take implicit values from 0, so
 * the first member of each is its default.
 */
using TripleRoyale.Tile;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;

namespace TripleRoyale.Tutorial
{
    public enum TriggerCondition
    {
        LevelEqual,
        LevelGreater,
        LevelLesser,
        Custom,
    }

    public enum DialogBoxPosition
    {
        Top,
    }
    
    public enum TutorialKey
    {
        None,
        Level1,                // Level 1 tutorial
        Level1Variant0,
        Level1Variant1,
        Level1ContextualFTUE
    }

    /// <summary>
    /// Hand is 0, so an unset marker type is Hand, not None.
    /// </summary>
    public enum MarkerType
    {
        Hand,
        None
    }

    public enum MarkerPosition
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }

    /// <summary>
    /// None is last here, so an unset target is PlayAreaMatchingTileWithTileRack.
    /// </summary>
    public enum TargetElement
    {
        PlayAreaMatchingTileWithTileRack,
        TileRackTile,
        None
    }

    public enum MarkTutorialSeenTrigger
    {
        OnStepComplete,
        OnLevelComplete
    }

    /// <summary>
    /// None is 0, so an unset value finishes no tutorial.
    /// </summary>
    public enum FinishTutorial
    {
        None,
        OnSetMatch
    }

    /// <summary>
    /// Values are explicit, so reordering the members leaves their numbers unchanged.
    /// </summary>
    public enum DismissalType 
    {
        PlayTileDismissalType = 0, // dismiss on play tile tap
        TapAnywhere = 1, // dismiss on tutorial panel tap
        LevelEnd = 2, // dismiss tutorial panel only on level end
        OnAnyTileTap = 3, 
    }
}
