using System;
using UnityEngine;

namespace TripleRoyale.Popup.RateUs
{
    /// <summary>
    /// Drives one emoticon's animation sequence.
    /// </summary>
    public class EmoticonManager : MonoBehaviour
    {
        [SerializeField] private WELREREN.WELRERENText description;
        [SerializeField] private DoTweenAnimationSequencer primaryAnimationSequencer;

        public void Initialise()
        {
            primaryAnimationSequencer.isOnCompleteEvent = true;
        }
        
        /// <summary>
        /// AddListener is not removed, so each call adds one more callback to run on every later
        /// completion.
        /// </summary>
        public void PlayAnimationOnce(Action callback = null)
        {
            primaryAnimationSequencer.onComplete.AddListener(() =>
            {
                callback?.Invoke();
            });

            primaryAnimationSequencer.Play();
        }

        /// <summary>
        /// Clears all listeners, including PlayAnimationOnce callbacks, then re-adds itself so the
        /// sequence replays after each completion.
        /// </summary>
        public void PlayLoopedAnimation()
        {
            if (gameObject == null)
            {
                return;
            }
            
            primaryAnimationSequencer.onComplete.RemoveAllListeners();
            primaryAnimationSequencer.onComplete.AddListener(PlayLoopedAnimation);

            primaryAnimationSequencer.Play();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void HideText()
        {
            description.enabled = false;
        }
    }
}
