/*
 * Scrolls the texture of a RawImage by tweening its uvRect position toward (-1, 1) over 15 seconds
 * with a linear ease. The tween restarts forever until StopBackgroundScroll kills it. The RawImage
 * is looked up in Start, so calling BackgroundScroll before Start does nothing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Common_UI
{
    public class BackgroundScroller : MonoBehaviour
    {
        private RawImage _scrollBackground;
        private Tween _tween;

        private void Start()
        {
            _scrollBackground = GetComponent<RawImage>();
            if (_scrollBackground == null)
            {
                Debug.LogError("RawImage component missing!!!");
            }
        }

        public void BackgroundScroll()
        {
            if (_scrollBackground != null)
            {
                // The getter reads the current offset when the tween starts, so starting again
                // after a stop begins from where the last tween left the image.
                _tween = DOTween.To(()=> _scrollBackground.uvRect.position, SetOffset, new Vector2(-1, 1), 15)
                    .SetLoops(-1, LoopType.Restart)
                    .SetEase(Ease.Linear).Play();
            }
        }

        public void StopBackgroundScroll()
        {
            if (_scrollBackground != null)
            {
                // Passing false kills the tween without jumping it to its end value, so the
                // texture stays at its current offset.
                _tween.Kill(false);
            }
        }
        
        /// <summary>
        /// uvRect is a struct property, so a whole new Rect is assigned: only x and y take the
        /// tweened offset, and width and height are kept.
        /// </summary>
        private void SetOffset(Vector2 offset)
        {
            _scrollBackground.uvRect = new Rect(offset.x, offset.y, _scrollBackground.uvRect.width, _scrollBackground.uvRect.height);
        }
    }
}
