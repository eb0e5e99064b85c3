/*
 * Fills and animates the outro's banner, title and chapter texts, the chapter progress slider, the
 * zen garden view and the leaderboard star holder. Initialize must run first. It fetches the
 * managers and stores the win flag, outro mode, game-over mode and star eligibility that the text
 * choices and later animation calls read. Callers then drive the sequence through separate calls
 * such as PlaySliderIn, UpdateSlider, AnimateBannerText and HandleSectionAnimation. Two of them,
 * the zen garden outro and the star animation, invoke their callback directly when their feature
 * is skipped. Dispose blanks the texts and disposes the zen garden and star views.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using DG.Tweening;
using DS.CommonUI;
using Extensions.UnityEventExtensions;
using Managers;
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard;
using TripleRoyale.Streak;
using TripleRoyale.Streak.ZenGarden;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.LevelComplete
{
    internal class LevelCompleteMiddleSectionViewHandler : MonoBehaviour, IDisposable
    {
        const string LEVEL_CLEARED_BANNER_TEXT = "CONGRATULATIONS!";
        const string LEVEL_FAILED_BANNER_TEXT = "NO MORE MOVES";
        const string LEVEL_FAILED_TIME_OVER_TEXT = "OUT OF TIME!";
        const string TUTORIAL_COMPLETE = "Tutorial Complete";
        const string LEVEL_CLEAR_TITLE = "Level {0} Cleared";
        const string DAILY_CHALLENGE_LEVEL_CLEAR = "Challenge Completed";
        const string REPLAY_LEVELS_CHAPTER_COMPLETE_TEXT = "Chapter {0} Complete!";
        const string CHAPTER_COMPLETE = "Chapter Complete!";
        const string CHAPTER_INDEX = "Chapter {0}";
        const string LEADERBOARD_REVIVE_TEXT = "Revive to keep stars!";

        [SerializeField] WELRERENText titleText, bannerText, unlockText;
        [SerializeField] CurrentMaxSlider slider;
        [SerializeField] ParticleSystem giftBoxParticle;
        [SerializeField] private GameObject sliderGameObject;
        [SerializeField] private ZenGardenViewController zenGardenViewController;
        [SerializeField] private LeaderboardOutroStarHolderView leaderboardOutroStarHolderView;
        [SerializeField] DoTweenAnimationSequencer sliderIn, sliderOut;

        private LevelManager _levelManager;
        private LevelCompletePopupDailyChallenge _levelCompletePopupDailyChallenge;
        private OutroModes _outroMode;
        private GameOverMode _gameOverMode;
        private ZenGardenManager _zenGardenManager;
        private LeaderboardManager _leaderboardManager;
        private GameplayModes _gameplayModes;
        private int _llpScreenVariant;

        private bool _canShowLeaderboardStar, _levelWon;

        /// <summary>
        /// _gameplayModes is assigned before SetUpSlider because the slider setup reads it. The
        /// daily-challenge object is queried for star eligibility here, so it must be non-null. The
        /// title shows the clear text on a win and the revive prompt on a loss with star
        /// eligibility, and is hidden otherwise.
        /// </summary>
        public void Initialize(LevelCompletePopupDailyChallenge levelCompletePopupDailyChallenge, bool levelWon, int currentLevel, OutroModes outroModes, GameOverMode gameOverMode,GameplayModes gameplayModes)
        {
            // When this experiment returns variant 1, GetUnlockedLevelText returns an empty
            // string.
            _llpScreenVariant = ExperimentWrapper.Instance.GetChosenVariant("llpscreen");
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _zenGardenManager = DependencyProvider.GetInstanceAsSingle<ZenGardenManager>();
            _leaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
            _gameplayModes = gameplayModes;
            SetUpSlider(currentLevel);
            _levelCompletePopupDailyChallenge = levelCompletePopupDailyChallenge;
            _outroMode = outroModes;
            _gameOverMode = gameOverMode;
            _canShowLeaderboardStar = _levelCompletePopupDailyChallenge.CanShowLeaderboardStar();
            _levelWon = levelWon;

            bannerText.text = GetBannerText(levelWon);
            unlockText.gameObject.SetActive(levelWon);
            unlockText.text = levelWon ? GetUnlockedLevelText() : "";

            zenGardenViewController.Initialise();

            if (levelWon)
            {
                titleText.gameObject.SetActive(true);
                titleText.text = GetTitleText(currentLevel);
            }
            else if (_canShowLeaderboardStar)
            {
                titleText.gameObject.SetActive(true);
                titleText.text = LEADERBOARD_REVIVE_TEXT;
            }
            else
            {
                titleText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The slider's start value is the number of levels cleared minus the total reported for
        /// the previous group (0 when there is none), and its maximum is the level count of the
        /// current group. Example: with a previous-group total of 20 and 25 levels cleared, a first
        /// clear of level 25 gives Setup(4, n), while replaying an earlier level gives Setup(5, n).
        /// </summary>
        private void SetUpSlider(int currentLevel)
        {
            var group = _levelManager.GetCurrentGroup();
            var prevGroup = _levelManager.GetPreviousGroup();
            var totalLevelCleared = prevGroup == 0 ? 0 : _levelManager.GetTotalLevels(prevGroup);
            var newClearLevels = _levelManager.GetTotalLevelInGroup(group);
            var totalLevelsCleared = _levelManager.GetTotalLevelsCleared();
            if (currentLevel == totalLevelsCleared && _levelManager.IsFirstClearForLevel(currentLevel))
            {
                slider.Setup(totalLevelsCleared - totalLevelCleared - 1, newClearLevels);
            }
            else
            {
                slider.Setup(totalLevelsCleared - totalLevelCleared, newClearLevels);
            }
            // In normal play, the progress text is hidden only while exactly one level has been
            // cleared.
            if (_gameplayModes == GameplayModes.NormalGamePlay && _levelManager.GetTotalLevelsCleared() == 1)
            {
                slider.HideProgressText();
            }
        }

        /// <summary>
        /// The checks run in priority order: the experiment variant, then a collected chapter
        /// reward (which beats the chapter-complete outro mode), then the plain chapter index.
        /// </summary>
        private string GetUnlockedLevelText()
        {
            if (_llpScreenVariant == 1)
            {
                return String.Empty;
            }
            var group = _levelManager.GetCurrentGroup();
            if (_levelManager.IsChapterRewardCollected(group))
            {
                return string.Format(REPLAY_LEVELS_CHAPTER_COMPLETE_TEXT, group);
            }
            if (_outroMode == OutroModes.ChapterComplete)
            {
                return CHAPTER_COMPLETE;
            }
            return string.Format(CHAPTER_INDEX, group);
        }

        /// <summary>
        /// The gift box effect plays only after the transition finishes. It also needs a full
        /// slider, an uncollected reward for the current chapter, and an assigned particle.
        /// </summary>
        public async Task UpdateSlider(int value)
        {
            await slider.TransitionTo(value, 0);
            var group = _levelManager.GetCurrentGroup();
            var isChapterRewardCollected = _levelManager.IsChapterRewardCollected(group);
            if (slider.IsSliderFilled() && !isChapterRewardCollected && giftBoxParticle != null)
            {
                giftBoxParticle.Play();
            }
        }

        string GetBannerText(bool levelWon)
        {
            if (levelWon)
                return LEVEL_CLEARED_BANNER_TEXT;
            // A loss reads the game-over mode stored at Initialize: a timer run-out gets its own
            // text, and every other mode gets the no-moves text.
            return _gameOverMode == GameOverMode.TimerOver ? LEVEL_FAILED_TIME_OVER_TEXT : LEVEL_FAILED_BANNER_TEXT;
        }
        
        string GetTitleText(int currentLevel)
        {
            // The tutorial outro takes precedence over the daily challenge, which takes precedence
            // over the numbered level title.
            if(_outroMode == OutroModes.Tutorial) return TUTORIAL_COMPLETE;
            if (_gameplayModes == GameplayModes.DailyChallenge) return DAILY_CHALLENGE_LEVEL_CLEAR;
            return string.Format(LEVEL_CLEAR_TITLE, currentLevel);
        }
        
        public void PlaySliderIn(Action callBack = null)
        {
            sliderGameObject.SetActive(true);
            // The callback fires when the slide-in completes, not immediately, and a null callback
            // is allowed.
            sliderIn.onComplete.AddListenerOnce(() => { callBack?.Invoke(); });
            sliderIn.Play();
        }

        public void AnimateBannerText(bool isWon)
        {
            StartCoroutine(AnimateBannerTextCoroutine(isWon));
        }

        /// <summary>
        /// On a win, each character starts its own fade and punch-scale sequence 0.03 s after the
        /// previous one. For the 16 characters of the win banner, the last starts at 0.45 s and its
        /// 0.4 s punch ends near 0.85 s. On a loss, the whole text waits 0.15 s and then fades in
        /// over 0.3 s.
        /// </summary>
        private IEnumerator AnimateBannerTextCoroutine(bool isWon)
        {
            var tmpAnimator = new DOTweenTMPAnimator(bannerText);
            
            if (isWon)
            {
                for (var i = 0; i < tmpAnimator.textInfo.characterCount; i++)
                {
                    var sequence = DOTween.Sequence();

                    // Append fade animation for fade in effect
                    sequence.Append(tmpAnimator.DOFadeChar(i, 1f, 0.2f));

                    // Join punch scale animation for bounce effect
                    sequence.Join(tmpAnimator.DOPunchCharScale(i, 2, 0.4f, 1, 2f));

                    sequence.Play();

                    yield return new WaitForSeconds(0.03f);
                }
            }
            else
            {
                yield return new WaitForSeconds(0.15f);
                bannerText.DOFade(1, 0.3f);
            }
        }

        
        public void HandleSectionAnimation(bool isWon)
        {
            // The star holder is set up whenever stars may be shown, win or lose, before the early
            // return. The title animation below runs only for a win or a loss with star
            // eligibility.
            if (_canShowLeaderboardStar)
            {
                leaderboardOutroStarHolderView.SetupStarHolder(_levelCompletePopupDailyChallenge, _leaderboardManager.GetLiveLeaderboardManager(),isWon);
            }
            
            if (!isWon &&!_canShowLeaderboardStar)
            {
                return;
            }

            if (isWon && IsZenGardenEligibleForOutro()) StartZenGardenRippleAnimation();

            var tmpAnimator = new DOTweenTMPAnimator(titleText);
            // Each non-space title character is made transparent and moved 100 units down. It then
            // fades back in over 0.2 s while returning to its original offset over 0.3 s with a
            // bounce. The InSine ease lands on the whole sequence, since Append returns the
            // sequence itself.
            for (var i = 0; i < tmpAnimator.textInfo.characterCount; i++)
            {
                if (tmpAnimator.textInfo.characterInfo[i].character == ' ') continue;

                var charOffset = tmpAnimator.GetCharOffset(i);

                var color = tmpAnimator.GetCharColor(i);
                color.a = 0;
                tmpAnimator.SetCharColor(i, color);
                tmpAnimator.SetCharOffset(i, new Vector3(charOffset.x, charOffset.y - 100f, charOffset.z));

                var sequence = DOTween.Sequence();

                sequence.Append(tmpAnimator.DOFadeChar(i, 1, 0.2f)).SetEase(Ease.InSine);
                sequence.Join(tmpAnimator.DOOffsetChar(i, charOffset, 0.3f).SetEase(Ease.OutBounce));
                // Each completion sets the alpha of the whole text component to 1, whichever
                // character finishes last.
                sequence.OnComplete(() =>
                {
                    var color = titleText.color;
                    color.a = 1;
                    titleText.color = color;
                });

                sequence.Play();
            }
        }

        void StartZenGardenRippleAnimation()
        {
            zenGardenViewController.StartInitialSetupAnimation(_zenGardenManager.GetZenPointsScored(),_zenGardenManager.GetNumberOfPetalsToAnimate());
        }
        
        /// <summary>
        /// On a win with zen points, the completion callback is handed to the manager's coroutine,
        /// which also reports each petal flight to the view; otherwise it is invoked at once.
        /// </summary>
        public void StartLevelOutroZenGardenAnimation(bool levelWon,Action onAnimationFullyComplete)
        {
            if (levelWon && IsZenGardenEligibleForOutro())
            {
                StartCoroutine(_zenGardenManager.StartOutroAnimationCoroutine(
                    zenGardenViewController.GetOutroPetalTargetPosition(),
                isLastPetalToFly => { zenGardenViewController.PostEachPetalFlyComplete(isLastPetalToFly); }, onAnimationFullyComplete));
            }
            else
            {
                onAnimationFullyComplete?.Invoke();
            }
        }

        /// <summary>
        /// Eligibility needs an active garden and more than zero points reported by the manager.
        /// </summary>
        bool IsZenGardenEligibleForOutro() => _zenGardenManager.IsZenGardenActive() && _zenGardenManager.GetZenPointsScored() > 0;

        public void LevelClearTextSetActive(bool isActive)
        {
            titleText.gameObject.SetActive(isActive);
        }

        public void HandleOutAnimation()
        {
            PlaySliderOut();
        }

        /// <summary>
        /// The slider object is deactivated only after the slide-out completes, so it stays visible
        /// while the animation plays.
        /// </summary>
        public void PlaySliderOut()
        {
            sliderOut.onComplete.AddListenerOnce(() =>
            {
                sliderGameObject.SetActive(false);
            });
            sliderOut.Play();
        }

        public void Dispose()
        {
            titleText.text = "";
            bannerText.text = "";
            unlockText.text = "";
            zenGardenViewController.Dispose();
            leaderboardOutroStarHolderView.Dispose();
        }

        public void HandleComponentVisibilty(bool levelWon)
        {
            // The single & evaluates both operands, and the garden view is shown only when the
            // garden is active and the level was won.
            zenGardenViewController.HandleVisibility(_zenGardenManager.IsZenGardenActive() & levelWon);
        }

        public void SetComponentVisibility(bool state)
        {
            zenGardenViewController.HandleVisibility(state);
        }

        /// <summary>
        /// The star animation runs only for a win with star eligibility, and the callback then goes
        /// to its coroutine; otherwise the callback is invoked immediately.
        /// </summary>
        public void AnimateLeaderboardStar(Action callback)
        {
            if (_levelWon && _canShowLeaderboardStar)
            {
                StartCoroutine(leaderboardOutroStarHolderView.AnimateStarHolder(callback));
            }
            else
            {
                callback?.Invoke();
            }
        }

        public void AnimateOutLeaderboardStar()
        {
            // Animating out depends only on eligibility, not on the result, just as the setup in
            // HandleSectionAnimation does.
            if (_canShowLeaderboardStar)
            {
                leaderboardOutroStarHolderView.StarHolderAnimateOut();
            }
        }
    }
}
