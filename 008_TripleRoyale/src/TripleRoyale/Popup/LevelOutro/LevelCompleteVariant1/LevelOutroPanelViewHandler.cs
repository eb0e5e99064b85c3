/*
 * Runs the regular level outro panel behind ILevelOutroPanel. Initialize unpacks positional
 * parameters and configures the mid section, banner and bottom section. PlayIntroAnimations brings
 * in the buttons and popup, then sets up section animations and the gift box. UpdateProgressBar
 * animates the chapter slider after a first-time win. GrantChapterCompleteRewards runs the gift
 * box and reward panel, and the reward panel's callbacks end by raising ChapterRewardGrantComplete
 * on the outro state machine.
 */
using System;
using System.Collections;
using Extensions.UnityEventExtensions;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.Popup.LevelOutro.LevelCompletePopup;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1
{
    public class LevelOutroPanelViewHandler : MonoBehaviour, ILevelOutroPanel
    {
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private LevelOutroBannerViewHandler _levelOutroBannerViewHandler;
        [SerializeField] private LevelOutroPanelMidSectionViewHandler levelOutroPanelMidSectionViewHandler;
        [SerializeField] private RewardPanel rewardPanel;
        [SerializeField] private BottomSectionViewHandlerVariant1 bottomSectionViewHandler;
        
        private bool _levelWon;
        private int _currentLevel;
        private OutroModes _outroMode;
        private GameOverMode _gameOverMode;
        private GameplayModes _gameplayMode;
        
        private LevelManager _levelManager;
        private LevelCompletePopup.LevelCompletePopup _levelCompletePopup;
        
        /// <summary>
        /// Parameters are positional: [0] bool levelWon, [1] int level, [2] OutroModes, [3]
        /// GameOverMode, [4] GameplayModes. Fewer than five elements, or an incompatible element
        /// type, throws during the casts.
        /// </summary>
        public void Initialize(LevelCompletePopup.LevelCompletePopup levelCompletePopup, params object[] parameters)
        {
            _levelManager =
                DependencyProvider.GetInstanceAsSingle<LevelManager>();

            _levelWon = (bool)parameters[0];
            _currentLevel = (int)parameters[1];
            _outroMode = (OutroModes)parameters[2];
            _gameOverMode= (GameOverMode)parameters[3];
            _gameplayMode = (GameplayModes)parameters[4];
            _levelCompletePopup = levelCompletePopup;

            levelOutroPanelMidSectionViewHandler.Initialize(_levelCompletePopup,_levelWon, _currentLevel, _outroMode, _gameplayMode);
            _levelOutroBannerViewHandler.UpdateBanner(_levelWon, _gameOverMode, _gameplayMode);
            bottomSectionViewHandler.Initialize(_levelCompletePopup, _levelWon, _currentLevel, _outroMode, _gameOverMode, _gameplayMode);
        }

        /// <summary>
        /// The bottom panel animation and component visibility start at once; the rest waits in a
        /// coroutine, which Unity runs only while this GameObject is active.
        /// </summary>
        public void PlayIntroAnimations(Action callBack = null)
        {
            PlayButtonPanelIn();
            SetupPopupSections();
            StartCoroutine(PlayIntroSequence(callBack));
        }

        private void PlayButtonPanelIn()
        {
            bottomSectionViewHandler.PlayButtonPanelIn();
        }

        
        private void SetupPopupSections()
        {
            bottomSectionViewHandler.HandleComponentsVisibility();
        }

        /// <summary>
        /// The wait uses popupIn's total duration rather than its onComplete event, so section
        /// animations start once that time has passed.
        /// </summary>
        private IEnumerator PlayIntroSequence(Action callBack = null)
        {
            popupIn.Play();
            yield return new WaitForSeconds(popupIn.GetTotalDuration());
            _levelCompletePopup.HandleSectionAnimation(_levelWon);
           
            // The gift box is set up from the current group's reward-collected flag only after the
            // popup has finished coming in.
            bool isChapterRewardCollected = _levelManager.IsChapterRewardCollected(_levelManager.GetCurrentGroup());
            levelOutroPanelMidSectionViewHandler.GiftBoxSetup(isChapterRewardCollected);
            
            callBack?.Invoke();
        }

        /// <summary>
        /// The callback always fires: immediately unless this is the level's first clear and a win,
        /// and otherwise only after the slider finishes animating.
        /// </summary>
        public void UpdateProgressBar(Action callBack = null)
        {
            if (_levelManager.IsFirstClearForLevel(_currentLevel) && _levelWon)
            {
                UpdatedSliderValue(() =>
                {
                    callBack?.Invoke();
                });
            }
            else
            {
                callBack?.Invoke();
            }
        }

        /// <summary>
        /// The repeated win check means a loss returns without invoking the callback.
        /// </summary>
        private async void UpdatedSliderValue(Action callBack = null)
        {
            if (!_levelWon)
            {
                return;
            }

            await levelOutroPanelMidSectionViewHandler.UpdateSlider(GetUpdatedSliderValue());
            callBack?.Invoke();
        }

        /// <summary>
        /// Order: reward panel in, wait for the gift box jump-in duration, initialize the panel
        /// with this group's rewards and OnRewardCollected, wait a frame, open the box, wait 0.2s,
        /// show the reward, then grant it. The grant happens after the panel is already showing the
        /// rewards.
        /// </summary>
        public IEnumerator GrantChapterCompleteRewards()
        {
            rewardPanel.PlayRewardPanelIn();
            yield return new WaitForSeconds(levelOutroPanelMidSectionViewHandler.PlayGiftBoxJumpIn());
            rewardPanel.Initialize(_levelManager.GetRewardsOnGroupCompletion(_levelManager.GetCurrentGroup()), "chapter_complete",
                "tap", OnRewardCollected);
            yield return new WaitForEndOfFrame();
            levelOutroPanelMidSectionViewHandler.PlayGiftBoxOpen();
            yield return new WaitForSeconds(0.2f);
            
            rewardPanel.InitializeReward();
            _levelManager.TryGrantRewardOnGroupComplete(_levelManager.GetCurrentGroup());
        }

        private void OnRewardCollected()
        {
            rewardPanel.ShowGrantRewardAnimation(OnRewardGrantAnimationComplete);
        }

        /// <summary>
        /// Closing the panel and then raising ChapterRewardGrantComplete hands control back to the
        /// outro state machine.
        /// </summary>
        private void OnRewardGrantAnimationComplete()
        {
            rewardPanel.CloseRewardPanel();
            _levelCompletePopup.RaiseLevelOutroStateMachineTransition(LevelComplete.StateMachine.LevelCompleteStateMachineTransitions.ChapterRewardGrantComplete);
        }

        /// <summary>
        /// Counts levels cleared since the end of the previous group. Example: previous group 2
        /// with GetTotalLevels(2) = 40 and 47 total levels cleared gives 7. A previous group of 0
        /// uses an offset of 0.
        /// </summary>
        private int GetUpdatedSliderValue()
        {
            int currentGroup = _levelManager.GetPreviousGroup();
            int cumulativeLevelsAtPreviousGroup = currentGroup == 0 ? 0 : _levelManager.GetTotalLevels(currentGroup);
            int totalLevelsClearedInCurrentGroup = _levelManager.GetTotalLevelsCleared() - cumulativeLevelsAtPreviousGroup;
            return totalLevelsClearedInCurrentGroup;
        }


        /// <summary>
        /// The button panel and popupOut start together; outroCallback is tied only to popupOut's
        /// completion.
        /// </summary>
        public void PlayOutroAnimations(Action outroCallback)
        {
            bottomSectionViewHandler.PlayButtonPanelOut();
            popupOut.onComplete.AddListenerOnce(() =>
            {
                outroCallback?.Invoke();
            });
            popupOut.Play();
        }

        public void PlayPopupIn(Action callBack = null)
        {
            popupIn.onComplete.AddListenerOnce(() => { callBack?.Invoke(); });
            popupIn.Play();
        }

        public void PlayPopupOut(Action callBack = null)
        {
            popupOut.onComplete.AddListenerOnce(() => { callBack?.Invoke(); });
            popupOut.Play();
        }
        
        /// <summary>
        /// Re-enables the settings button once the chapter-complete flow has finished.
        /// </summary>
        public void OnChapterCompleteFlowComplete()
        {
            bottomSectionViewHandler.HandleSettingsButtonInteraction(true);
        }

        /// <summary>
        /// Disposes the mid section, bottom section and reward panel; the banner holds nothing to
        /// release.
        /// </summary>
        public void Dispose()
        {
            levelOutroPanelMidSectionViewHandler.Dispose();
            bottomSectionViewHandler.Dispose(); 
            rewardPanel.Dispose();
        }
    }
}
