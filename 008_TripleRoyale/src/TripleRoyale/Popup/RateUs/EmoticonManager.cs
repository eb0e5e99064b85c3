/*
 * Plays the rate-us emoticon's tween sequence, either once with a completion callback or in an
 * endless loop, and can hide the emoticon or its caption. Both play modes rely on the sequencer's
 * onComplete event, so Initialise must run before either one.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TripleRoyale.Popup.RateUs
{
    public class EmoticonManager : MonoBehaviour
    {
        [SerializeField] private WELREREN.WELRERENText description;
        [SerializeField] private DoTweenAnimationSequencer primaryAnimationSequencer;

        /// <summary>
        /// Call this before either play method: both of them hook onComplete, and this switches on
        /// the sequencer's isOnCompleteEvent flag.
        /// </summary>
        public void Initialise()
        {
            primaryAnimationSequencer.isOnCompleteEvent = true;
        }
        
        /// <summary>
        /// The listener removes itself on completion, so each callback runs once.
        /// </summary>
        public void PlayAnimationOnce(Action callback = null)
        {
            // The listener is declared as null first so that the lambda can refer to itself when
            // it removes itself.
            UnityAction listener = null;
            listener = () =>
            {
                primaryAnimationSequencer.onComplete.RemoveListener(listener);
                callback?.Invoke();
            };
            primaryAnimationSequencer.onComplete.AddListener(listener);

            primaryAnimationSequencer.Play();
        }

        /// <summary>
        /// Each completion calls this method again, which replays the sequence and keeps it looping
        /// until the object is gone.
        /// </summary>
        public void PlayLoopedAnimation()
        {
            if (gameObject == null)
            {
                return;
            }
            
            // Clearing every listener drops any pending one-shot callback and the previous loop
            // hook, so only one loop listener is ever registered.
            primaryAnimationSequencer.onComplete.RemoveAllListeners();
            primaryAnimationSequencer.onComplete.AddListener(PlayLoopedAnimation);

            primaryAnimationSequencer.Play();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the text component is disabled; the emoticon itself stays visible.
        /// </summary>
        public void HideText()
        {
            description.enabled = false;
        }
    }
}
