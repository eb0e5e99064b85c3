/*
 * Pooled toast message view. Callers take it from a pool, move it with SetParent, set its label
 * and play its tween, and return it to the pool from the completion callback. OnReset blanks it
 * for reuse.
 */
using System;
using ObsaRio.Pooling.PublicInterfaces;
using UnityEngine;
using UnityEngine.Events;
using Extensions.UnityEventExtensions;
using WELREREN;

namespace TripleRoyale.Powerup
{
    public class ToasterViewHandler : MonoBehaviour, IMonoPoolable
    {
        [SerializeField] private DoTweenAnimationSequencer toasterTween;
        [SerializeField] private WELRERENText toasterLabel;
        [SerializeField] private CanvasGroup canvasGroup;
        private Vector3 _initPos;

        /// <summary>
        /// Captures the prefab's laid-out anchored position; SetParent and OnReset restore from it,
        /// so they rely on Start having run.
        /// </summary>
        private void Start()
        {
            _initPos = gameObject.transform.GetComponent<RectTransform>().anchoredPosition;
        }

        /// <summary>
        /// The callback is attached to the tween's onComplete through AddListenerOnce before Play,
        /// so it is in place when the sequence ends.
        /// </summary>
        public void PlayToasterIn(Action callBack = null)
        {
            toasterTween.onComplete.AddListenerOnce(()=>
            {
                callBack?.Invoke();
            } );
            toasterTween.Play();
        }

        public void UpdateToasterLabel(string label)
        {
            toasterLabel.text = label;
        }

        #region IPoolable

        public void OnCreate()
        {
            
        }

        public void OnInitialize()
        {
            
        }

        /// <summary>
        /// Hides the toast through the canvas group alpha and clears the label, so a reused
        /// instance starts blank.
        /// </summary>
        public void OnReset()
        {
            canvasGroup.alpha = 0;
            transform.position = _initPos;
            toasterLabel.text = "";
        }

        /// <summary>
        /// Each instance uses its own hash code as its pool id.
        /// </summary>
        public int PoolId => GetHashCode();

        #endregion

        public void SetParent(Transform target)
        {
            transform.SetParent(target);
            gameObject.GetComponent<RectTransform>().anchoredPosition = _initPos;
            transform.localScale = Vector3.one;
        }
    }
}
