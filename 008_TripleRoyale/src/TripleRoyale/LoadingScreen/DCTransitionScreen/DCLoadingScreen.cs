/*
 * Loading screen that fades in while scrolling its background and fades out at the end. Each phase
 * runs in a coroutine that registers a completion listener, starts the fade and yields once to the
 * end of the frame. The fade-in completion invokes the callback given to Initialize. The fade-out
 * completion invokes the outro callback and then stops the scroll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Extensions.UnityEventExtensions;
using TripleRoyale.Common_UI;
using TripleRoyale.LoadingScreen.BaseClasses;
using TripleRoyale.Popup;
using UnityEngine;

namespace TripleRoyale.LoadingScreen.DCTransitionScreen
{
    public class DCLoadingScreen: BaseClasses.LoadingScreen
    {
        [SerializeField] private DoTweenAnimationSequencer loadingScreenFadeIn;
        [SerializeField] private DoTweenAnimationSequencer loadingScreenFadeOut;
        [SerializeField] private BackgroundScroller backgroundScroller;

        private Action postLoadCallBack;
        public override BaseClasses.LoadingScreen Initialize(Action callBack)
        {
            // Set before base.Initialize, which triggers PlayLoadingIntro and therefore the
            // listener that reads this field.
            postLoadCallBack = callBack;
            return base.Initialize(callBack);
        }

        public override void PlayLoadingIntro()
        {
            StartCoroutine(PlayLoadingIn());
        }

        private IEnumerator PlayLoadingIn()
        {
            loadingScreenFadeIn.onComplete.AddListenerOnce(() =>
            {
                postLoadCallBack?.Invoke();
            });
            loadingScreenFadeIn.Play();
            backgroundScroller.BackgroundScroll();
            yield return new WaitForEndOfFrame();
        }

        public override void PlayLoadingOutro(Action callBack)
        {
            StartCoroutine(PlayLoadingOut(callBack));
        }

        private IEnumerator PlayLoadingOut(Action callBack)
        {
            loadingScreenFadeOut.onComplete.AddListenerOnce(() =>
            {
                // Runs before StopBackgroundScroll, so the base Hide callback and the asset
                // release both happen before the scroll is stopped.
                callBack?.Invoke();
                backgroundScroller.StopBackgroundScroll();
                
            });
            loadingScreenFadeOut.Play();
            yield return new WaitForEndOfFrame();
        }
    }
}
