/*
 * Declares the saga-map setup states and their transition triggers. Each trigger except Start ends
 * in "Complete". Values are implicit from 0, so Idle is the default state. These States and
 * Transitions enums share their names with others in different namespaces.
 */
using Appccelerate.StateMachine;
using UnityEngine;
using Utils;

namespace TripleRoyale.Sagamap
{
    public enum States
    {
        Idle,
        PreloadSagamapAssets,
        InitializeScrollView,
        LoadBackgroundImage,
        UpdateSagamapUI,
        CheckForChapterCompletionRewards,
        AutoPopup,
        SagamapInitialized
    }
    
    public enum Transitions
    {
        Start,
        PreloadSagamapAssetsComplete,
        LoadBackgroundImageComplete,
        InitializeScrollViewComplete,
        UpdateSagamapUIComplete,
        CheckForChapterCompletionRewardsComplete,
        AutoPopupSurfaceComplete
    }
}
