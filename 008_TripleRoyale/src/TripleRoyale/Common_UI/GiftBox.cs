/*
 * Drives a gift box UI object through its presentation: it places the box closed or open at a
 * start anchor, idles, fades, jumps to an end anchor along a Bezier curve, and opens with a ray
 * particle. Initialize must run before SetGiftBoxClosed or PlayGiftBoxJumpIn, because those read
 * the stored lid position and the curve mover it creates. Each step plays one of the serialized
 * DoTween sequencers. The play methods return durations or yield instructions so callers can wait
 * on them, and Dispose kills tweens on all five sequencers.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Extensions.UnityEventExtensions;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using Object = System.Object;

namespace TripleRoyale.Common_UI
{
    public class GiftBox : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// Selects the resting scale: 0.3 for Small, 0.4 for Big, and 0.5 for Non or any other
        /// value.
        /// </summary>
        [SerializeField]
        GiftBoxType giftBoxType;

        #region REFACTOR: this part of the code is acting like a View , Control and Data element 

        #region Serialized Fields

        [SerializeField]
        DoTweenAnimationSequencer boxStaticAnimation;
        [SerializeField]
        DoTweenAnimationSequencer giftBoxFadeIn;
        [SerializeField]
        DoTweenAnimationSequencer giftBoxFadeOut;
        [SerializeField]
        DoTweenAnimationSequencer giftBoxJumpIn;
        [SerializeField]
        DoTweenAnimationSequencer giftBoxOpen;
        [SerializeField]
        ParticleSystem giftBoxRayParticle;

        [SerializeField]
        Transform boxBase;
        [SerializeField]
        Transform lid;
        [SerializeField]
        Transform openLid;

        [SerializeField]
        Transform startPos;
        [SerializeField]
        Transform endPos;

        #endregion

        #region Control logic

        BezierCurveMover _bezierCurve;
        /// <summary>
        /// Lid anchored position captured in Initialize and restored by SetGiftBoxClosed, undoing
        /// the pose that SetGiftBoxOpen copies in.
        /// </summary>
        Vector2 _initLidPos;

        public void Initialize()
        {
            _initLidPos = lid.GetComponent<RectTransform>().anchoredPosition;

            _bezierCurve = new BezierCurveMover();
            // The curve mover is created once here and reused for every jump; its endpoints are
            // set per jump in PlayGiftBoxJumpIn.
            _bezierCurve.Initialize(6f, 2f, BezierCurveMode.NormalQuadraticCurve, null);
        }
        
        public void SetGiftBoxClosed()
        {
            giftBoxRayParticle.Stop();
            // Reparenting under startPos and zeroing local position puts the box on that anchor,
            // wherever a previous jump left it.
            transform.SetParent(startPos);
            transform.localPosition = Vector3.zero;

            switch (giftBoxType)
            {
                case GiftBoxType.Small:
                    transform.localScale = Vector3.one * 0.3f;
                    break;
                case GiftBoxType.Big:
                    transform.localScale = Vector3.one * 0.4f;
                    break;
                case GiftBoxType.Non:
                default:
                    transform.localScale = Vector3.one * 0.5f;
                    break;
            }

            lid.GetComponent<RectTransform>().anchoredPosition = _initLidPos;

            lid.localEulerAngles = Vector3.zero;
        }

        public void SetGiftBoxOpen()
        {
            transform.SetParent(startPos);
            giftBoxRayParticle.Stop();
            transform.localPosition = Vector3.zero;

            switch (giftBoxType)
            {
                case GiftBoxType.Small:
                    transform.localScale = Vector3.one * 0.3f;
                    break;
                case GiftBoxType.Big:
                    transform.localScale = Vector3.one * 0.4f;
                    break;
                case GiftBoxType.Non:
                default:
                    transform.localScale = Vector3.one * 0.5f;
                    break;
            }

            // Copies the pose of the openLid reference transform directly, so the box appears
            // already open without animation.
            lid.localPosition = openLid.localPosition;
            lid.localEulerAngles = openLid.localEulerAngles;
        }

        public void PlayBoxStaticAnimation()
        {
            boxStaticAnimation.Play();
        }

        private void ResetBoxScale()
        {
            boxBase.localScale = Vector3.one;
            lid.localScale = Vector3.one;
        }

        public YieldInstruction GiftBoxFadeIn()
        {
            return giftBoxFadeIn.Play();
        }

        public YieldInstruction GiftBoxFadeOut()
        {
            return giftBoxFadeOut.Play();
        }

        public float PlayGiftBoxJumpIn()
        {
            // A running idle animation is stopped and the base and lid scales are reset to one, so
            // the jump starts from an unscaled box.
            if (boxStaticAnimation.IsPlaying())
            {
                boxStaticAnimation.Stop();

                ResetBoxScale();
            }

            // Reparenting to endPos happens before the curve is set up, and the curve runs from
            // the current world position to endPos.position.
            transform.SetParent(endPos);
            _bezierCurve.SetupBezierCurveMover(transform.position, endPos.position, gameObject.transform);

            // The Bezier coroutine is started from the sequence's onStart, so the path movement
            // begins together with the jump tween.
            giftBoxJumpIn.onStart.AddListenerOnce(() =>
            {
                StartCoroutine(_bezierCurve.StartAnimation());
            });

            giftBoxJumpIn.Play();
            
            // Returns the jump sequence's total duration for callers to wait on.
            return giftBoxJumpIn.GetTotalDuration();
        }

        public float PlayChestBoxOpen()
        {
            giftBoxRayParticle.Play();
            giftBoxOpen.Play();

            return giftBoxOpen.GetTotalDuration();
        }

        #endregion

        #endregion REFACTOR

        public void Dispose()
        {
            boxStaticAnimation.DOKill();
            giftBoxFadeIn.DOKill();
            giftBoxFadeOut.DOKill();
            giftBoxJumpIn.DOKill();
            giftBoxOpen.DOKill();
        }
    }
}
