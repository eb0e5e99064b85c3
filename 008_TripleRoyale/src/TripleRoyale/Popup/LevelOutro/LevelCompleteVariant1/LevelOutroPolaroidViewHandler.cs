/*
 * Runs the polaroid panel of the level-complete popup. Initialize resolves the background asset
 * provider and level manager, decides whether the gift box is shown, fills the progress slider for
 * the current group and assigns the polaroid picture. The other public methods wrap tween
 * sequences and gift-box animations, returning their YieldInstruction or float so the popup can
 * wait on each step. UpdatePolaroidImage uses the provider cached by Initialize or
 * UpdatePolaroidAndSliderWithChapterIndex, so one of those must run first.
 */
using System.Threading.Tasks;
using ObsaRio.DependencyManagement;
using WELREREN;
using TripleRoyale.Common;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard;
using UnityEngine;
using DS.CommonUI;
using Managers;

namespace TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1 {
    public class LevelOutroPolaroidViewHandler : MonoBehaviour {
        [SerializeField] DoTweenAnimationSequencer polaroidIn;
        [SerializeField] DoTweenAnimationSequencer polaroidOut;
        [SerializeField] DoTweenAnimationSequencer polaroidStampIn;
        [SerializeField] DoTweenAnimationSequencer polaroidStampOut;
        [SerializeField] WELRERENImage polaroidImage;
        [SerializeField] CurrentMaxSlider slider;
        [SerializeField] GiftBox levelCompleteGiftBox;
        
        BackgroundImageAssetProvider _backgroundImageAssetProvider;
        LevelManager _levelManager;
        GameplayModes _gameplayModes;
        public void Initialize(int currentLevel, GameplayModes gameplayModes) {
            _backgroundImageAssetProvider = DependencyProvider.GetInstanceAsSingle<BackgroundImageAssetProvider>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameplayModes = gameplayModes;
            // Tutorial and BonusLevel runs never show the gift box. In other modes it is
            // initialized only when this is the level's first clear, and hidden on replays.
            switch (_gameplayModes) {
                case GameplayModes.Tutorial:
                case GameplayModes.BonusLevel:
                    levelCompleteGiftBox.gameObject.SetActive(false);
                    break;
                default:
                    if (!_levelManager.IsFirstClearForLevel(currentLevel)) {
                        levelCompleteGiftBox.gameObject.SetActive(false);    
                    }
                    else {
                        levelCompleteGiftBox.Initialize();
                    }
                    break;
            }
            SetUpSlider(currentLevel);
            UpdatePolaroidImage();
        }

        void SetUpSlider(int currentLevel) {
            var currentGroup = _levelManager.GetCurrentGroup();
            var prevGroup = _levelManager.GetPreviousGroup();
            // A previous group of 0 counts as no earlier group, so no level offset is subtracted.
            var prevGroupLevelsTotal = prevGroup == 0 ? 0 : _levelManager.GetTotalLevels(prevGroup);
            var totalLevels = _levelManager.GetTotalLevelInGroup(currentGroup);
            var levelsCleared = _levelManager.GetTotalLevelsCleared();
            // Progress is counted within the current group. For example, with 10 levels in earlier
            // groups and 12 cleared: if level 12 was just cleared for the first time, the slider
            // starts at 1 (12 - 10 - 1), leaving out the new clear; otherwise it starts at 2.
            if (currentLevel == levelsCleared && _levelManager.IsFirstClearForLevel(currentLevel)) {
                slider.Setup(levelsCleared - prevGroupLevelsTotal -1, totalLevels);
            }
            else {
                slider.Setup(levelsCleared - prevGroupLevelsTotal, totalLevels);
            }

            switch (_gameplayModes) {
                case GameplayModes.Tutorial:
                case GameplayModes.BonusLevel:
                    // In these modes the progress text is hidden only when exactly one level has
                    // been cleared in total.
                    if (_levelManager.GetTotalLevelsCleared() == 1) {
                        slider.HideProgressText();
                    }

                    break;
            }
        }

        public void UpdatePolaroidImage() {
            _backgroundImageAssetProvider.AssignPolaroidBackgroundToImage(-1, polaroidImage);
        }
        public void UpdatePolaroidAndSliderWithChapterIndex(int index) {
            // Resolves the provider here as well, so this path works without the cache from
            // Initialize.
            _backgroundImageAssetProvider = DependencyProvider.GetInstanceAsSingle<BackgroundImageAssetProvider>();
            _backgroundImageAssetProvider.LoadPolaroidImage(index, polaroidImage);
            
            var totalLevels = DependencyProvider.GetInstanceAsSingle<LevelManager>().GetTotalLevelInGroup(index);
            // The slider restarts at 0 out of the chosen chapter's level count.
            slider.Setup(0, totalLevels);
        }
        public async Task UpdateSlider(int value) {
            await slider.TransitionTo(value, 0f);
        }

        /// <summary>
        /// Sets the open or closed state before fading in. The fade's YieldInstruction is dropped
        /// here, so callers cannot wait on it.
        /// </summary>
        public void SetupGiftBox(bool isChapterRewardCollected) {
            if (isChapterRewardCollected) {
                levelCompleteGiftBox.SetGiftBoxOpen();
            }
            else {
                levelCompleteGiftBox.SetGiftBoxClosed();
            }
            
            levelCompleteGiftBox.GiftBoxFadeIn();
        }

        public Vector3 GetGiftBoxPos() {
            return levelCompleteGiftBox.GetComponent<RectTransform>().anchoredPosition;
        }

        public float PlayGiftBoxJumpIn() {
            return levelCompleteGiftBox.PlayGiftBoxJumpIn();
        }        
        
        public YieldInstruction PlayGiftBoxFadeIn() {
            return levelCompleteGiftBox.GiftBoxFadeIn();
        }        
        
        public YieldInstruction PlayGiftBoxFadeOut() {
            return levelCompleteGiftBox.GiftBoxFadeOut();
        }
        
        public YieldInstruction PlayStampIn() {
            // Stamp sequencers may be left unassigned. Returning null then lets a coroutine yield
            // without an animation.
            return polaroidStampIn != null ? polaroidStampIn.Play() : null;
        }
        
        public YieldInstruction PlayStampOut() {
            return polaroidStampOut != null ? polaroidStampOut.Play() : null;
        }
        
        public float PlayGiftBoxOpen() {
            return levelCompleteGiftBox.PlayChestBoxOpen();
        }
        
        public YieldInstruction PlayPolaroidIn() {
            // Unlike the stamp methods, this assumes the sequencer is assigned.
            return polaroidIn.Play();
        }
        
        public YieldInstruction PlayPolaroidOut() {
            return polaroidOut.Play();
        }

        public void Dispose() {
            levelCompleteGiftBox.Dispose();
        }
    }
}
