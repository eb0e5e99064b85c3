/*
 * Shows the zen point total on a panel that slides in to x -65 and out to x 200. A counter tracks
 * overlapping users: each PlayInAnimation increments it and each PlayOutAnimation decrements it.
 * Initialize must run first, since it caches the RectTransform and creates the counter text.
 */
using DG.Tweening;
using WELREREN;
using TripleRoyale.Common_UI;
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.Events;

namespace TripleRoyale.Streak.ZenGarden
{
    public class ZenPointHolder : MonoBehaviour
    {
        private const float DURATION = 0.5f;
        
        [SerializeField] private WELRERENText zenPointText;
        [SerializeField] private Transform petalTransform;
        
        [SerializeField] private DoTweenAnimationSequencer petalCollectedAnimation;
        
        private Tween _currentTween;
        
        private CounterText _counterText;
        private RectTransform _rectTransform;
        
        private int _currentCollectionCount;
        private int _pointsCollected;
        
        public void Initialize(int points)
        {
            _pointsCollected = points;
            _counterText = new CounterText(zenPointText);
            _counterText.UpdateCountImmediate(points);
            _rectTransform = GetComponent<RectTransform>();
            _currentCollectionCount = 0;
        }
        
        public IEnumerator PlayInAnimation(UnityAction onComplete = null)
        {
            if (_currentTween != null)
            {
                // Kill(true) completes the running slide at once before the new one starts.
                _currentTween.Kill(true);
                _currentTween = null;
            }

            _currentCollectionCount++;
            _currentTween = _rectTransform.DOAnchorPosX(-65, DURATION);
            yield return _currentTween.WaitForCompletion();
            _currentTween = null;
        }
        
        public IEnumerator PlayOutAnimation(UnityAction onComplete = null)
        {
            _currentCollectionCount--;
            // With two grant animations overlapping, the first out call leaves the count at 1 and
            // returns; only the second slides out, and only when no slide is running.
            if (_currentTween != null || _currentCollectionCount > 0)
                yield break;

            _currentTween = _rectTransform.DOAnchorPosX(200, DURATION);
            yield return _currentTween.WaitForCompletion();
        }

        public void PlayPetalCollectedAnimation()
        {
            petalCollectedAnimation.Play();
        }

        public Transform GetPetalTransform() => petalTransform;

        public void GrantZenPoints(int zenPointsScored)
        {
            _pointsCollected += zenPointsScored;
            // Shows the sum of the starting total and every grant so far.
            _counterText.UpdateCountImmediate(_pointsCollected);
        }
        
        public void ReduceZenPointText(int delta)
        {
            // Works from the displayed text rather than _pointsCollected and stops at zero: "23"
            // minus 7 gives "16". The text must hold a plain integer for int.Parse.
            zenPointText.text = Math.Max(int.Parse(zenPointText.text) - delta, 0).ToString();
        }
    }
}
