/*
 * Shows a popup that pages through tutorial video clips using two video players in turn, sliding
 * the outgoing player off one side and the incoming one in from the other. Playback needs two
 * things: the intro animation has finished and the current player has prepared its clip.
 * TryPlayVideo is called when either of these completes, so whichever finishes second starts the
 * video. The navigation buttons are ignored while a clip is preparing. On hide, the popup may
 * unpause the gameplay screen, disposes the players and the button, and sets close tracking that
 * includes the time since playback began.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WellaLor;
using SignalBus;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TripleRoyale;
using TripleRoyale.Common_UI.ButtonController;
using ObsaRio.DependencyManagement;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard;
using DG.Tweening;
using Core;
using common_infra.Unity.UI.ScreenManager.Engine;
using TripleRoyale.Tutorial.OverlayStylePopup;

namespace TripleRoyale.Popup {
    using VideoPlayerController = TripleRoyale.VideoPlayerController.VideoPlayerController;

    public class HowToPlayPopup : PopupScreen {
        [SerializeField] private ImageTextButtonController buttonController;
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private List<VideoPlayerController> videoPlayerControllerList;
        [SerializeField] private List<VideoClip> videoClips;
        [SerializeField] private WELRERENButton leftButton;
        [SerializeField] private WELRERENButton rightButton;
        private SignalBus.SignalBus _signalBus;
        private bool _isPopupIntroAnimCompleted;
        private long _videoStartTimeStamp;
        /// <summary>
        /// Index into videoClips; the left and right handlers move it by one, and
        /// SetupNavigationButtons hides the arrow that would take it out of range.
        /// </summary>
        private int _currentVideoIndex;
        /// <summary>
        /// Toggles between 0 and 1, so videoPlayerControllerList needs at least two players.
        /// </summary>
        private int _currentVideoPlayerIndex;
        /// <summary>
        /// False while a clip is preparing, so a second click cannot swap players before the
        /// current load finishes.
        /// </summary>
        private bool _navigationButtonInteractable;

        /// <summary>
        /// Both indices start at zero, so the first clip loads into the first player. The idle
        /// timer is paused before loading.
        /// </summary>
        public override BaseScreen Initialize(params object[] parameters) {
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _signalBus.Fire(new Signals.GameBoardSignals.SignalPauseIdleTimer());
            SetupNavigationButtons();
            LoadTutorialVideo(_currentVideoIndex, _currentVideoPlayerIndex);
            buttonController.SetButtonState(ButtonState.Active, "Continue");
            return base.Initialize(parameters);
        }

        private void SetupNavigationButtons() {
            leftButton.gameObject.SetActive(true);
            rightButton.gameObject.SetActive(true);
            // With a single clip, both arrows end up hidden. With three clips at index 2, only the
            // right arrow is hidden.
            if (_currentVideoIndex == 0) {
                leftButton.gameObject.SetActive(false);
            }

            if (_currentVideoIndex == videoClips.Count - 1) {
                rightButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the navigation flag before changing the clip. If the player already reports the
        /// clip as prepared, OnVideoPrepareCompleted runs at once instead of waiting for a
        /// callback.
        /// </summary>
        private void LoadTutorialVideo(int videoIndex, int videoPlayerIndex) {
            _navigationButtonInteractable = false;
            videoPlayerControllerList[videoPlayerIndex].ChangeClip(videoClips[videoIndex]);
            if (!videoPlayerControllerList[videoPlayerIndex].IsVideoPrepared()) {
                videoPlayerControllerList[videoPlayerIndex].PrepareVideo(OnVideoPrepareCompleted);
            }
            else {
                OnVideoPrepareCompleted();
            }
        }
        
        private void OnVideoPrepareCompleted() {
            _navigationButtonInteractable = true;
            TryPlayVideo();
        }

        public override void IntroAnimation() {
            popupIn.isOnCompleteEvent = true;
            // Covers the case where preparation finished before the intro animation did; the retry
            // here then starts playback.
            popupIn.onComplete.AddListener(() => {
                _isPopupIntroAnimCompleted = true;
                TryPlayVideo();
            });
            popupIn.Play();
            base.IntroAnimation();
        }

        private void TryPlayVideo() {
            // Returns early unless both the intro animation and preparation have finished, which
            // lets both completion paths call this safely.
            if (!_isPopupIntroAnimCompleted || !videoPlayerControllerList[_currentVideoPlayerIndex].IsVideoPrepared()) return;
            // Marks when playback starts; GetVideoTimePlayed measures from here in the units of
            // GetCurrentTimestamp.
            _videoStartTimeStamp = PSUtil.GetCurrentTimestamp();
            videoPlayerControllerList[_currentVideoPlayerIndex].TryPlayVideo();
        }

        public void ClosePopup() {
            CheckHide();
        }

        public void OnClickContinue() {
            FireContinueButtonTracking();
            CheckHide();
        }
            
        public void OnClickKnowMore() {
            UserPrivacy.SupportCenter.OpenGameplaySection();
            CheckHide();
        }

        private long GetVideoTimePlayed() {
            return (PSUtil.GetCurrentTimestamp() - _videoStartTimeStamp);
        }

        /// <summary>
        /// Unpauses gameplay only if this popup is the parent's only popup, or one of two where the
        /// other is an overlay tutorial popup. For example, two popups with a tutorial present
        /// triggers GameUnPause, while two popups without one leaves the game paused.
        /// </summary>
        public override bool CheckHide() {
            if (ParentScreen is GameplayScreen) {
                var gameplayScreen = (GameplayScreen)ParentScreen;
                var popupsCount = ParentScreen.Popups.Count;
                var tutorialPopupPresent = IsTutorialPopupPresent();
                if (popupsCount == 1 || (popupsCount == 2 && tutorialPopupPresent)) {
                    gameplayScreen.RaiseStateMachineTransition(Transitions.GameUnPause, "");
                }
            }

            // Disposes every player in the list, including the one currently slid offscreen.
            foreach (VideoPlayerController videoPlayer in videoPlayerControllerList) {
                videoPlayer.Dispose();
            }

            buttonController.Dispose();
            // The assigned delegate reads the elapsed time when it is invoked, not at this point.
            SetCloseTracking();
            return base.CheckHide();
        }

        private bool IsTutorialPopupPresent() {
            var tutorialPresent = false;
            foreach (var popup in ParentScreen.Popups) {
                if(popup is OverlapStyleTutorialPopup) {
                    tutorialPresent = true;
                }
            }
            return tutorialPresent;
        }

        public override void OutroAnimation(Action outroCallback) {
            popupOut.isOnCompleteEvent = true;
            // Defers the base outro, and therefore outroCallback, until the out animation
            // completes.
            popupOut.onComplete.AddListener(() => {
                base.OutroAnimation(outroCallback);
            });
            popupOut.Play();
        }

        public override void SetViewTracking() {
            ViewDelegate = GetBaseTracking;
        }

        public override void SetCloseTracking() {
            CloseDelegate = () => {
                var t = GetBaseTracking();
                t.S = GetVideoTimePlayed().ToString(CultureInfo.InvariantCulture);
                return t;
            };
        }

        private void FireContinueButtonTracking() {
            var t = GetBaseTracking();
            t.F = Constants.TRACK_CONTINUE;
            t.S = GetVideoTimePlayed().ToString(CultureInfo.InvariantCulture);
            Track.TrackCounter(t, "");
        }

        private void FireKnowMoreButtonTracking() {
            var t = GetBaseTracking();
            t.F = "know_more";
            t.S = GetVideoTimePlayed().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Supplies the shared fields for the view, close and button events of this popup.
        /// </summary>
        private Tracking GetBaseTracking() {
            return new Tracking() {
                K = "dialog", P = TrackingUtils.GetPackPuzzleId(), C = TrackingUtils.GetSeedIdAttemptNumber(),
                O = Constants.TRACK_HOW_TO_PLAY
            };
        }
        
         /// <summary>
         /// Steps back one clip. The current player slides right to x=700 and is disabled, while
         /// the other player is placed at x=-700 and slides to 0 over 0.5 seconds. The clip then
         /// loads into the incoming player.
         /// </summary>
         public void OnLeftButtonClick() {
            if (!_navigationButtonInteractable) return;

            _currentVideoIndex--;
            var exitPlayer = videoPlayerControllerList[_currentVideoPlayerIndex];
            exitPlayer.gameObject.transform.DOLocalMoveX(700, 0.5f).SetEase(Ease.OutQuad);
            exitPlayer.DisableVideoPlayer();

            // Alternates between the two players: 0 becomes 1 and 1 becomes 0.
            _currentVideoPlayerIndex = (_currentVideoPlayerIndex +1) % 2;
            var entryPlayer = videoPlayerControllerList[_currentVideoPlayerIndex];
            entryPlayer.EnableVideoPlayer();
            entryPlayer.gameObject.transform.localPosition = new Vector3(-700, 0, 0);
            entryPlayer.gameObject.transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.OutQuad);
            LoadTutorialVideo(_currentVideoIndex, _currentVideoPlayerIndex);
            
            // Runs after the index change, so the left arrow hides once the first clip is reached.
            SetupNavigationButtons();
        }

        /// <summary>
        /// Mirror of OnLeftButtonClick: the outgoing player slides to x=-700 and the incoming one
        /// enters from x=700.
        /// </summary>
        public void OnRightButtonClick() {
            if (!_navigationButtonInteractable) return;

            _currentVideoIndex++;
            var exitPlayer = videoPlayerControllerList[_currentVideoPlayerIndex];
            exitPlayer.gameObject.transform.DOLocalMoveX(-700, 0.5f).SetEase(Ease.OutQuad);
            exitPlayer.DisableVideoPlayer();

            _currentVideoPlayerIndex = (_currentVideoPlayerIndex +1) % 2;
            var entryPlayer = videoPlayerControllerList[_currentVideoPlayerIndex];
            entryPlayer.EnableVideoPlayer();
            entryPlayer.gameObject.transform.localPosition = new Vector3(700, 0, 0);
            entryPlayer.gameObject.transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.OutQuad);
            LoadTutorialVideo(_currentVideoIndex, _currentVideoPlayerIndex);
            
            // Hides the right arrow when the new index reaches the last clip.
            SetupNavigationButtons();
        }
    }
}
