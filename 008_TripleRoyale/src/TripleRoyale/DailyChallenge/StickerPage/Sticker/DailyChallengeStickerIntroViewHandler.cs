/*
 * Starts the scrolling background in Initialize and stops it in Dispose, so each Initialize should
 * be paired with a Dispose.
 */
using DG.Tweening;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyChallenge.RewardPanel;
using UnityEngine;

namespace TripleRoyale.DailyChallenge.StickerPage.Sticker
{
    public class DailyChallengeStickerIntroViewHandler : MonoBehaviour
    {
        [SerializeField] private BackgroundScroller scrollBackground;
        private Tween _tween;
        
        public void Initialize()
        {
            scrollBackground.BackgroundScroll();
        }

        public void Dispose()
        {
            scrollBackground.StopBackgroundScroll();
        }
    }
}
