/*
 * Runs the chapter-complete version of the level outro panel. It plays the popup's in and out
 * tweens, moves the chapter slider after a first clear, and plays the chapter reward reveal, stamp
 * and chapter change. LevelCompletePopup must call Initialize first, because every other method
 * uses the managers, popup and parameters stored there. Each later step reports back through the
 * callback it was given, or by raising a level-outro transition on the popup.
 * OnChapterCompleteFlowComplete ends the flow and hands control to the gameplay state machine.
 */
using System;
using System.Collections;
using DG.Tweening;
using Extensions.UnityEventExtensions;
using ObsaRio.DependencyManagement;
using WELREREN;
using static Signals.GameBoardSignals;
using Core;
using TripleRoyale.GameBoard;
using TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine;
using TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.LevelCompletePopup
{
    public class ChapterCompletePanelViewHandler : MonoBehaviour, ILevelOutroPanel
    {
        #region Serialized Fields

        [SerializeField] private TweenAnimation popupIn;
        [SerializeField] private TweenAnimation popupOut;
        [SerializeField] private DoTweenAnimationSequencer popupElementsIn;
        [SerializeField] private DoTweenAnimationSequencer popupElementsOut;
        [SerializeField] private RewardPanel rewardPanel;
        [SerializeField] private LevelOutroBannerViewHandler _levelOutroBannerViewHandler;
        [SerializeField] private ChapterCompletePanelMidSectionViewHandler levelOutroPanelMidSectionViewHandler;
        [SerializeField] private WELRERENText newChapterHeader;

        #endregion

        #region Private Variables

        private Managers.GameModeManager _gameModeManager;
        private bool _levelWon;
        private int _currentLevel;
        private OutroModes _outroMode;
        private GameOverMode _gameOverMode;
        private GameplayModes _gameplayMode;
        private Managers.LevelManager _levelManager;
        private LevelCompletePopup _levelCompletePopup;
        private SignalBus.SignalBus _signalBus;

        #endregion

        #region Public Funtions

        /// <summary>
        /// Reads the parameters by position: won flag, level number, outro mode, game-over mode and
        /// gameplay mode. A shorter array or a wrong type throws on the index or the cast. The mid
        /// section and banner are set up here, so they are ready before the intro plays.
        /// </summary>
        public void Initialize(LevelCompletePopup levelCompletePopup, params object[] parameters)
        {
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<Managers.GameModeManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _levelWon = (bool)parameters[0];
            _currentLevel = (int)parameters[1];
            _outroMode = (OutroModes)parameters[2];
            _gameOverMode = (GameOverMode)parameters[3];
            _gameplayMode = (GameplayModes)parameters[4];
            _levelCompletePopup = levelCompletePopup;
            levelOutroPanelMidSectionViewHandler.Initialize(_levelCompletePopup, _levelWon, _currentLevel, _outroMode, _gameplayMode);
            _levelOutroBannerViewHandler.UpdateBanner(_levelWon, _gameOverMode, _gameplayMode);
        }

        public void PlayIntroAnimations(Action callBack = null)
        {
            StartCoroutine(PlayIntroSequence(callBack));
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// The popupIn tween is started but not awaited; only the element sequence is awaited.
        /// After it, the popup sets up its leaderboard section and the gift box is set up. The gift
        /// box setup depends on whether the current group's chapter reward is already collected.
        /// </summary>
        private IEnumerator PlayIntroSequence(Action callBack = null)
        {
            popupIn.PlayTween();
            yield return popupElementsIn.Play();
            _levelCompletePopup.HandleSectionAnimation(_levelWon);
            var isLastLevelOfGroup = _levelManager.IsChapterRewardCollected(_levelManager.GetCurrentGroup());
            levelOutroPanelMidSectionViewHandler.GiftBoxSetup(isLastLevelOfGroup);
            callBack?.Invoke();
        }

        public void UpdateProgressBar(Action callBack = null)
        {
            // The slider moves only on a win that is also this level's first clear. A replay or a
            // loss calls back at once, so the popup's state machine still advances.
            if (_levelManager.IsFirstClearForLevel(_currentLevel) && _levelWon)
            {
                UpdatedSliderValue(()=>
                    {
                        callBack?.Invoke();
                    }
                );
            }
            else
            {
                callBack?.Invoke();
            }
        }

        /// <summary>
        /// Awaits the mid section's slider tween before calling back. On a loss it returns early
        /// without calling back, so callers check the win first, as UpdateProgressBar does.
        /// </summary>
        private async void UpdatedSliderValue(Action callBack = null)
        {
            if (!_levelWon) return;
            await levelOutroPanelMidSectionViewHandler.UpdateSlider(GetUpdatedSliderValue());
            callBack?.Invoke();
        }

        /// <summary>
        /// Reveal timing: the first wait lasts as long as the duration PlayGiftBoxJumpIn returns.
        /// The box opens a frame after the reward panel is set up, rewards appear 0.2 s later, and
        /// the box fades 0.7 s after that. The coroutine raises no transition; the flow resumes
        /// only through OnRewardCollected.
        /// </summary>
        public IEnumerator GrantChapterCompleteRewards()
        {
            rewardPanel.PlayRewardPanelIn();
            yield return new WaitForSeconds(levelOutroPanelMidSectionViewHandler.PlayGiftBoxJumpIn());
            rewardPanel.Initialize(_levelManager.GetRewardsOnGroupCompletion(_levelManager.GetCurrentGroup()), "chapter_complete", "tap" ,OnRewardCollected);
            rewardPanel.SetButtonName("Continue");
            yield return new WaitForEndOfFrame();
            levelOutroPanelMidSectionViewHandler.PlayGiftBoxOpen();
            yield return new WaitForSeconds(0.2f);
            rewardPanel.InitializeReward(null);
            yield return new WaitForSeconds(0.7f);
            levelOutroPanelMidSectionViewHandler.PlayGiftBoxFadeOut();
            _levelManager.TryGrantRewardOnGroupComplete(_levelManager.GetCurrentGroup());
        }

        private void OnRewardCollected()
        {
            rewardPanel.ShowGrantRewardAnimation(OnRewardGrantAnimationComplete);
        }

        private void OnRewardGrantAnimationComplete()
        {
            rewardPanel.CloseRewardPanel();
            _levelCompletePopup.RemoveLeaderBoardIcon();
            StartCoroutine(PlayBackgroundChange());
        }

        /// <summary>
        /// At end of content, only the stamp plays. Otherwise the secondary polaroid changes before
        /// the stamp. After a 0.3 s pause, the elements leave and the new chapter header fades in
        /// over 0.4 s after a 0.2 s delay. Meanwhile the background change runs unawaited, and the
        /// polaroid tween plus 0.8 s is awaited. Both paths end by raising
        /// ChapterRewardGrantComplete.
        /// </summary>
        private IEnumerator PlayBackgroundChange()
        {
            if (!_levelManager.IsEndOfContentReached())
            {
                levelOutroPanelMidSectionViewHandler.UpdateSecondaryPolaroidImage();
            }

            yield return levelOutroPanelMidSectionViewHandler.PlayStampIn();
            yield return new WaitForSeconds(0.3f);

            if (!_levelManager.IsEndOfContentReached())
            {
                popupElementsOut.Play();
                _levelOutroBannerViewHandler.HeaderParticleSetActive(false);
                newChapterHeader.gameObject.SetActive(true);
                newChapterHeader.DOFade(1, 0.4f).SetDelay(0.2f);
                StartCoroutine(_levelCompletePopup.ChapterChangeBackgroundImage());
                yield return levelOutroPanelMidSectionViewHandler.PlayChangeChapterPolaroidTween();
                yield return new WaitForSeconds(0.8f);
            }

            OnChangeBackgroundComplete();
        }

        private void OnChangeBackgroundComplete()
        {
            _levelCompletePopup.RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.ChapterRewardGrantComplete);
        }

        /// <summary>
        /// Last step for this panel: gameplay mode goes back to normal play before the signal fires
        /// and the popup is asked to hide.
        /// </summary>
        public void OnChapterCompleteFlowComplete()
        {
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            // KillAll stops every running DOTween tween, not just this panel's.
            DOTween.KillAll();
            Track.TrackCounter("dialog", TrackingUtils.GetPackPuzzleId(), 
                TrackingUtils.GetSeedIdAttemptNumber(), "outro", "next", "clear");
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            _levelCompletePopup.CheckHide();
            // At end of content the gameplay state machine gets GameQuit instead of
            // NextLevel, because there is no next level to load.
            _levelCompletePopup.RaiseGamePlayStateMachineEvent(_levelManager.IsEndOfContentReached() ? Transitions.GameQuit : Transitions.NextLevel, "");
        }

        /// <summary>
        /// Gives the number of levels cleared in the current chapter: total levels cleared minus
        /// the levels counted for the previous group. Nothing is subtracted when the previous group
        /// is 0. Example: 27 cleared with 20 counted for the previous group gives 7; with previous
        /// group 0 it gives 27.
        /// </summary>
        private int GetUpdatedSliderValue()
        {
            var previousGroup = _levelManager.GetPreviousGroup();
            var totalLevelsOnPreviousGroup = previousGroup == 0 ? 0 : _levelManager.GetTotalLevels(previousGroup);
            return _levelManager.GetTotalLevelsCleared() - totalLevelsOnPreviousGroup;
        }

        public void PlayOutroAnimations(Action outroCallback)
        {
            popupOut.onComplete.AddListenerOnce(() =>
            {
                outroCallback?.Invoke();
            });
            popupOut.PlayTween();
        }

        public void PlayPopupIn(Action callBack = null)
        {
            popupIn.onComplete.AddListenerOnce(() =>
            {
                callBack?.Invoke();
            });
            popupIn.PlayTween();
        }

        public void PlayPopupOut(Action callBack = null)
        {
            popupOut.onComplete.AddListenerOnce(() =>
            {
                callBack?.Invoke();
            });
            popupOut.PlayTween();
        }

        public void Dispose()
        {
            levelOutroPanelMidSectionViewHandler.Dispose();
        }

        #endregion
    }
}
