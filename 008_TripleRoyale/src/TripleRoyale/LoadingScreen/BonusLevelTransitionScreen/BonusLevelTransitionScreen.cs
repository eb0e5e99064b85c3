/*
 * Bonus-level screen that plays one sequencer for the intro and another for the outro, calling
 * Initialize's callback when the intro finishes and the outro's callback when the outro finishes.
 */
using System;
using TripleRoyale.LoadingScreen.BaseClasses;
using UnityEngine;

namespace TripleRoyale.LoadingScreen.BonusLevelTransitionScreen
{
    public class BonusLevelTransitionScreen: BaseClasses.LoadingScreen
    {
        [SerializeField] private DoTweenAnimationSequencer transitionScreenIn;
        [SerializeField] private DoTweenAnimationSequencer transitionScreenOut;

        private Action _onIntroAnimationComplete;
        public override BaseClasses.LoadingScreen Initialize(Action callBack)
        {
            // Stored before base.Initialize, because the base calls PlayLoadingIntro, which reads
            // this field.
            _onIntroAnimationComplete = callBack;
            return base.Initialize(callBack);
        }

        public override void PlayLoadingIntro()
        {
            // Uses AddListener, so each intro played on this instance adds one more listener to
            // the same event.
            transitionScreenIn.onComplete.AddListener(() =>
            {
                _onIntroAnimationComplete?.Invoke();
            });
            transitionScreenIn.Play();
        }

        public override void PlayLoadingOutro(Action callBack)
        {
            transitionScreenOut.onComplete.AddListener(() =>{
                callBack?.Invoke();
            });
            transitionScreenOut.Play();
        }
    }
}
