/*
 * Shows the leaderboard stars earned in a level outro popup, and animates them toward the popup's
 * leaderboard icon. SetupView shows the revive hint only for a lost level where the leaderboard
 * can be shown. SetupStarHolder must run before AnimateStarHolder: it stores the popup and the win
 * flag that the fly animation and the in/out animations rely on.
 */
using System;
using System.Collections;
using TripleRoyale.Leaderboard.ActiveLeaderboard;
using Managers;
using ObsaRio.AssetManagement;
using TripleRoyale.Popup.LevelOutro;
using WELREREN;
using Signals;
using TripleRoyale.Common.AnimationHelpers;
using UnityEngine;

namespace TripleRoyale.Leaderboard
{
    public class LeaderboardOutroStarHolderView : MonoBehaviour, IDisposable
    {
        private const string LEADERBOARD_REVIVE_TEXT = "Revive to keep stars!";

        [SerializeField] private WELRERENText titleText;

        [SerializeField] private DoTweenAnimationSequencer animateWinIn;
        [SerializeField] private DoTweenAnimationSequencer animateWinOut;
        [SerializeField] private DoTweenAnimationSequencer animateLoseIn;
        [SerializeField] private DoTweenAnimationSequencer animateLoseOut;

        [SerializeField] private WELRERENText scoreHolder;

        [SerializeField] private PrefabFlyAnimator prefabFlyAnimator;

        private BaseLevelCompletePopup _levelCompletePopup;
        private bool _isLevelWon;
        
        public void SetupView(bool levelWon, bool canLeaderboardBeShown)
        {
            titleText.text = LEADERBOARD_REVIVE_TEXT;
            // The revive text appears only when the level was lost and the leaderboard can be
            // shown; every other combination hides it.
            titleText.gameObject.SetActive(!levelWon && canLeaderboardBeShown);
        }
        
        /// <summary>
        /// Writes the live leaderboard's current score as "+N" and stores the popup and result. It
        /// then plays the win or lose in-animation, chosen by the stored flag.
        /// </summary>
        public void SetupStarHolder(BaseLevelCompletePopup levelCompletePopup,LiveLeaderboardManager liveLeaderboardManager, bool isLevelWon)
        {
            SetupStarHolderText(liveLeaderboardManager.GetCurrentLeaderboardScore());
            _levelCompletePopup = levelCompletePopup;
            _isLevelWon = isLevelWon;
            
            PlayInAnimation();
        }

        /// <summary>
        /// Waits half a second, then starts the star fly coroutine from this view toward the
        /// popup's leaderboard icon. The fly coroutine runs on its own, so this enumerator ends a
        /// frame later without waiting for it.
        /// </summary>
        public IEnumerator AnimateStarHolder(Action callback = null)
        {
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(prefabFlyAnimator.SpawnAndFlyPrefabInTrail(transform, _levelCompletePopup.GetLeaderboardIconManager().transform,
                new Vector2(1f, 1f), new Vector2(0.25f,0.25f),
                new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0, 0, -180),
                transform, "pf_StarIcon",
                4, 0.2f,-2f, 2f,
                null, null, _levelCompletePopup.GetLeaderboardIconManager().PlayStarAnim, callback));

            yield return new WaitForEndOfFrame();
        }
        
        private void SetupStarHolderText(int starsToAdd)
        {
            scoreHolder.SetText("+" + starsToAdd);
        }

        /// <summary>
        /// Plays the out-animation matching the win flag stored by SetupStarHolder.
        /// </summary>
        public void StarHolderAnimateOut()
        {
            PlayOutAnimation();
        }

        private void PlayInAnimation()
        {
            if (_isLevelWon)
            {
                animateWinIn.Play();
            }
            else
            {
                animateLoseIn.Play();
            }
        }
        
        private void PlayOutAnimation()
        {
            if (_isLevelWon)
            {
                animateWinOut.Play();
            }
            else
            {
                animateLoseOut.Play();
            }
        }
        
        /// <summary>
        /// Stops the coroutines started here, including the star flight, before disposing the fly
        /// animator.
        /// </summary>
        public void Dispose()
        {
            StopAllCoroutines();
            prefabFlyAnimator.Dispose();
        }
    }
}
