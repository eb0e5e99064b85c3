/*
 * Normal transition screen that hands its intro and outro to the sequence animator, passing
 * Initialize's callback to the intro so that it fires when the animator's final intro layer
 * completes.
 */
using System;
using Core;
using TripleRoyale.LoadingScreen.BaseClasses;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TripleRoyale.LoadingScreen.NormalTransitionScreen
{
    public class TransitionScreen : BaseClasses.LoadingScreen
    {
        [SerializeField] private LoadingScreenSequenceAnimator loadingScreen;

        private Action _postLoadCallBack;

        public override BaseClasses.LoadingScreen Initialize(Action callBack)
        {
            // Must be set before base.Initialize, which calls PlayLoadingIntro.
            _postLoadCallBack = callBack;
            return base.Initialize(callBack);
        }


        public override void PlayLoadingIntro()
        {
            loadingScreen.PlayLoadingScreenIn(_postLoadCallBack);
        }

        public override void PlayLoadingOutro(Action callBack)
        {
            loadingScreen.PlayLoadingScreenOut(callBack);
        }
    }
}
