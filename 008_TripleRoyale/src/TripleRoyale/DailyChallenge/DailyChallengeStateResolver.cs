/*
 * States and triggers for the daily challenge screen flow, suited as type parameters for the
 * imported Appccelerate state machine.
 */
using Appccelerate.StateMachine;
using TripleRoyale.HomeScreen;
using UnityEngine;

namespace TripleRoyale.DailyChallenge
{
    /// <summary>
    /// This shares its type name with the game board States in another namespace, so code importing
    /// both namespaces must qualify it.
    /// </summary>
    public enum States
    {
        Idle,
        PreloadDailyChallengeAssets,
        InitializeStickerPage,
        UpdateDailyChallengeUI,
        CheckForStickerGrant,
        CheckForRewardGrant,
        DailyChallengeInitialize,
        StickerReveal,
    }

    public enum Transitions
    {
        Start,
        PreloadDailyChallengeAssetsComplete,
        InitializeStickerPageComplete,
        UpdateDailyChallengeUIComplete,
        CheckForRewardGrant,
        CheckForRewardGrantComplete,
        RevealSticker,
        CloseRevealedSticker,
        DailyChallengeInitialize
    }
}
