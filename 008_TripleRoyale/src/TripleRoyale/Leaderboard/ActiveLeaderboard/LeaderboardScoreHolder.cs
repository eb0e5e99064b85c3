/*
 * Shows the leaderboard stars earned in the current level on a panel that slides in, counts up and
 * slides out. Initialize must be called first: it subscribes to the live leaderboard manager's
 * change notifications and seeds the counter with the starting points. Each change of the level
 * score starts a coroutine that slides the panel in and, after a delay, adds the difference to the
 * counter. It then replays the star effects and slides the panel out, while a shared count keeps
 * the panel in place as long as overlapping grants are still running.
 */
using System.Collections;
using System.ComponentModel;
using Core;
using ObsaRio.DependencyManagement;
using DG.Tweening;
using WELREREN;
using TripleRoyale.Common_UI;
using UnityEngine;

namespace TripleRoyale.Leaderboard.ActiveLeaderboard
{
    /// <summary>
    /// Controller for the leaderboard stars collected in the current level
    /// </summary>
    public class LeaderboardScoreHolder : MonoBehaviour
    {
        [SerializeField]
        private WELRERENText scoreText;

        [SerializeField]
        private ParticleSystem starParticleEffects;

        [SerializeField]
        private DoTweenAnimationSequencer starPulseAnim;

        private const float DURATION_SLIDE = 0.5f;

        private const float DURATION_IN = 0.6f;

        private const float DURATION_OUT = 1.0f;

        private Tween _currentTween;

        private CounterText _counterText;

        private RectTransform _rectTransform;
        
        private int _currentCollectionCount;

        private int _pointsCollected;

        private LeaderboardManager _leaderboardManager;

        private LiveLeaderboardManager _liveLeaderboardManager;

        public void Initialize(int points)
        {
            _leaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
            _liveLeaderboardManager = _leaderboardManager.GetLiveLeaderboardManager();
            _liveLeaderboardManager.PropertyChanged += OnLeaderboardScoreChanged;
            _pointsCollected = points;
            _counterText = new CounterText(scoreText, 5, 1);
            _counterText.UpdateCountImmediate(points);
            _rectTransform = GetComponent<RectTransform>();
            _currentCollectionCount = 0;
        }

        private void OnLeaderboardScoreChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the level score property starts the animation; rank changes raised through the
            // same event are ignored.
            if (e.PropertyName == "CurrentLevelLeaderboardScore")
            {
                StartCoroutine(GrantLeaderBoardScore(_liveLeaderboardManager.CurrentLevelLeaderboardScore));
            }
        }

        private IEnumerator GrantLeaderBoardScore(int score)
        {
            StartCoroutine(PlayInAnimation());
            yield return new WaitForSeconds(DURATION_IN);
            // Only the difference from what is already shown is granted; example: with 6 shown, a
            // new score of 9 adds 3 and the counter rolls to 9.
            GrantScore(score - _pointsCollected);
            starParticleEffects.Stop();
            starParticleEffects.Play();
            starPulseAnim.Stop();
            starPulseAnim.Play();
            yield return new WaitForSeconds(1);
            StartCoroutine(PlayOutAnimation());
            yield return new WaitForEndOfFrame();
        }

        private IEnumerator PlayInAnimation()
        {
            if (_currentTween != null)
            {
                // Kill(true) completes the running slide before the new one starts, so the panel
                // jumps to that slide's end position instead of stopping midway.
                _currentTween.Kill(true);
                _currentTween = null;
            }
            _currentCollectionCount++;
            _currentTween = _rectTransform.DOAnchorPosX(-65, DURATION_SLIDE);
            yield return new WaitForEndOfFrame();
            // The tween reference is held for one frame only, so the later slide-out of the same
            // grant is not blocked by it.
            _currentTween = null;
        }

        private IEnumerator PlayOutAnimation()
        {
            _currentCollectionCount--;
            // Each slide-in raises the count and each slide-out lowers it; example: two
            // overlapping grants push it to 2, the first to finish leaves 1 and skips the slide,
            // and the second reaches 0 and slides the panel out.
            if (_currentTween != null || _currentCollectionCount > 0)
            {
                yield break;
            }
            _currentTween = _rectTransform.DOAnchorPosX(200, DURATION_SLIDE);
            yield return _currentTween.WaitForCompletion();
        }

        private void GrantScore(int leaderboardScore)
        {
            _pointsCollected += leaderboardScore;
            _counterText.UpdateCount(_pointsCollected);
        }

        public void LeaderboardWalletClick()
        {
            Track.TrackCounter("puzzle", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "star_wallet", _liveLeaderboardManager.CurrentRank.ToString(), _liveLeaderboardManager.CurrentLevelLeaderboardScore.ToString(), "", "", "", "");
        }

        public void Dispose()
        {
            _liveLeaderboardManager.PropertyChanged -= OnLeaderboardScoreChanged;
        }
    }
}
