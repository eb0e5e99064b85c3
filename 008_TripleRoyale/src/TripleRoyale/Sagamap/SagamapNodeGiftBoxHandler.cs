/*
 * Drives a node's gift box. RefreshGiftBoxState shows either the open or the closed visual and
 * lets the box bounce only while open. The fade methods play their sequencer and run an optional
 * callback at the end. Dispose stops the bounce, pauses both fades, hides both visuals and kills
 * tweens on the tween target.
 */
using System;
using UnityEngine;
using DG.Tweening;
using TripleRoyale.Streak;
using Extensions.UnityEventExtensions;

namespace TripleRoyale.Sagamap
{
    public class SagamapNodeGiftBoxHandler : MonoBehaviour, IDisposable
    {
        [SerializeField] 
        private DoTweenAnimationSequencer fadeOutGiftBox;
        
        [SerializeField] 
        private DoTweenAnimationSequencer fadeInGiftBox;
        
        [SerializeField] 
        private GameObject giftBoxOpen;
        
        [SerializeField] 
        private GameObject giftBoxClose;
        
        [SerializeField] 
        private TweenAnimation giftBoxAnimations;
        
        [SerializeField] 
        private RectTransform tweenTarget;
        
        public void Initialize() { }
        
        public void PlayBounce()
        {
            // Bounce only when the open visual is showing and the closed one is hidden; any other
            // combination stops the animation instead.
            if (giftBoxOpen.activeSelf && !giftBoxClose.activeSelf)
            {
                giftBoxAnimations.PlayTween();
                return;
            }

            StopGiftBoxAnimation();
        }

        public void FadeInGiftBox(Action callBack = null)
        {
            fadeInGiftBox.onComplete.AddListenerOnce(()=>
            {
                callBack?.Invoke();
            });
            
            fadeInGiftBox.Play();
        }

        public void FadeOutGiftBox(Action callBack = null)
        {
            // The bounce is stopped first so it does not keep playing during the fade-out.
            StopGiftBoxAnimation();
            fadeOutGiftBox.onComplete.AddListenerOnce(() =>
            {
                callBack?.Invoke();
            });
            
            fadeOutGiftBox.Play();
        }

        public void RefreshGiftBoxState(bool isComplete)
        {
            // With isComplete true the closed box shows and the PlayBounce call below stops the
            // bounce; with false the open box shows and bounces.
            giftBoxOpen.SetActive(!isComplete);
            giftBoxClose.SetActive(isComplete);
            PlayBounce();
        }

        public void Dispose()
        {
            Debug.Log("Node Gift box disposed");
            StopGiftBoxAnimation();
            fadeInGiftBox.Pause();
            fadeOutGiftBox.Pause();
            giftBoxOpen.SetActive(false);
            giftBoxClose.SetActive(false);
            // Kills every DOTween tween whose target is tweenTarget.
            DOTween.Kill(tweenTarget);
        }
        
        private void StopGiftBoxAnimation()
        {
            giftBoxAnimations.ToggleTweenPause(true);
            giftBoxAnimations.KillTween();
        }
    }
}
