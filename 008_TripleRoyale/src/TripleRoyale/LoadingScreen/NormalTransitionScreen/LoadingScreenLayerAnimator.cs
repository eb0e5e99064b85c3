/*
 * Drives one layer of the normal transition screen. Each method attaches the optional callback to
 * its sequencer's completion event through AddListenerOnce and then plays that sequencer; with no
 * callback, the listener does nothing.
 */
using System;
using Extensions.UnityEventExtensions;
using UnityEngine;

namespace TripleRoyale.LoadingScreen.NormalTransitionScreen
{
    public class LoadingScreenLayerAnimator : MonoBehaviour
    {
        [SerializeField] private DoTweenAnimationSequencer transitionIn;
        [SerializeField] private DoTweenAnimationSequencer transitionOut;

        public void PlayTransitionIn(Action callBack = null)
        {
            transitionIn.onComplete.AddListenerOnce(() =>
            {
                callBack?.Invoke();
            });
            transitionIn.Play();
        }

        public void PlayTransitionOut(Action callBack = null)
        {
            transitionOut.onComplete.AddListenerOnce(() =>
            {
                callBack?.Invoke();
            });
            transitionOut.Play();
        }
    }
}
