/*
 * Drives the middle section of the chapter-complete outro panel, passing almost every call through
 * to a primary polaroid view handler. It also keeps a secondary polaroid for the next chapter and
 * a separate tween for the chapter change. Initialize has to run before anything else, because it
 * sets up the polaroid and stores the popup that SetupView queries. The Play methods return either
 * a float from the polaroid handler or a Unity YieldInstruction, so a coroutine caller can wait
 * for each animation before starting the next.
 */
using System.Threading.Tasks;
using Core;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1
{
    public class ChapterCompletePanelMidSectionViewHandler : MonoBehaviour
    {
        /// <summary>
        /// Primary polaroid: it receives Initialize, the slider, gift box, stamp and in/out
        /// animations, and Dispose.
        /// </summary>
        [SerializeField] private LevelOutroPolaroidViewHandler levelOutroPolaroidViewHandler;
        /// <summary>
        /// Secondary polaroid: it is only updated through UpdateSecondaryPolaroidImage and is never
        /// initialized here.
        /// </summary>
        [SerializeField] private LevelOutroPolaroidViewHandler levelOutroPolaroidViewHandlerSecondary;
        [SerializeField] private DoTweenAnimationSequencer changeChapterPolaroidTween;
        
        private LevelCompletePopup.LevelCompletePopup _levelCompletePopup;
        private GameplayModes _gameplayModes;
        private OutroModes _outroModes;

        /// <summary>
        /// The polaroid is initialized and the popup reference assigned before SetupView, because
        /// SetupView calls into _levelCompletePopup.
        /// </summary>
        public void Initialize(LevelCompletePopup.LevelCompletePopup levelCompletePopup,
            bool levelWon, int currentLevel, OutroModes outroModes, GameplayModes gameplayModes)
        {
            _outroModes = outroModes;
            _gameplayModes = gameplayModes;
            levelOutroPolaroidViewHandler.Initialize(currentLevel,gameplayModes);
            _levelCompletePopup = levelCompletePopup;
            SetupView(levelWon);
        }

        private void SetupView(bool levelWon)
        {
            // The polaroid is visible on a win. On a loss it is visible only when the popup cannot
            // show the leaderboard star; a lost level with the star available hides it.
            levelOutroPolaroidViewHandler.gameObject.SetActive(levelWon ||
                                                        !_levelCompletePopup.CanShowLeaderboardStar());
        }

        public void UpdateSecondaryPolaroidImage()
        {
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            // The chapter index passed is the current normal-challenge group plus one. For
            // example, group 3 gives index 4.
            levelOutroPolaroidViewHandlerSecondary.UpdatePolaroidAndSliderWithChapterIndex(
                levelManager.GetCurrentGroupForNormalChallenge() +1);
        }

        public async Task UpdateSlider(int value)
        {
            await levelOutroPolaroidViewHandler.UpdateSlider(value);
        }

        public void GiftBoxSetup(bool isChapterRewardCollected)
        {
            levelOutroPolaroidViewHandler.SetupGiftBox(isChapterRewardCollected);
        }
        
        /// <summary>
        /// The returned float comes straight from the polaroid handler. The regular outro panel
        /// uses the same value as a WaitForSeconds duration.
        /// </summary>
        public float PlayGiftBoxJumpIn()
        {
            return levelOutroPolaroidViewHandler.PlayGiftBoxJumpIn();
        }
        
        public float PlayGiftBoxOpen()
        {
            return levelOutroPolaroidViewHandler.PlayGiftBoxOpen();
        }
        
        /// <summary>
        /// The returned YieldInstruction lets a coroutine yield until the chapter-change sequence
        /// reports its completion.
        /// </summary>
        public YieldInstruction PlayChangeChapterPolaroidTween()
        {
            return changeChapterPolaroidTween.Play();
        }

        public YieldInstruction PlayPolaroidIn()
        {
            return levelOutroPolaroidViewHandler.PlayPolaroidIn();
        }
        public YieldInstruction PlayPolaroidOut()
        {
            return levelOutroPolaroidViewHandler.PlayPolaroidOut();
        }

        /// <summary>
        /// Only the primary polaroid handler is disposed here.
        /// </summary>
        public void Dispose()
        {
            levelOutroPolaroidViewHandler.Dispose();
        }

        public void PlayGiftBoxFadeOut()
        {
            levelOutroPolaroidViewHandler.PlayGiftBoxFadeOut();
        }
        
        public YieldInstruction PlayStampIn()
        {
            return levelOutroPolaroidViewHandler.PlayStampIn();
        }
        public YieldInstruction PlayStampOut()
        {
            return levelOutroPolaroidViewHandler.PlayStampOut();
        }
    }
}
