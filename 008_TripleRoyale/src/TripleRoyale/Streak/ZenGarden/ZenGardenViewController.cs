/*
 * Shows the zen points counter counting up as petals land. Initialise must run first, because
 * setup reads the attributes manager. StartInitialSetupAnimation rolls the counter back by the
 * points just scored, fades the garden in and starts the ripples. Each PostEachPetalFlyComplete
 * adds an equal share and punches the holder. The last petal shows the stored total.
 */
using System.Collections;
using WELREREN;
using TMPro;
using UnityEngine;

namespace TripleRoyale.Streak.ZenGarden
{
    public class ZenGardenViewController:MonoBehaviour
    {
        [SerializeField] private DoTweenAnimationSequencer holderPunchScale;
        [SerializeField] private DoTweenAnimationSequencer[] rippleDoTweenAnimationSequencers;
        [SerializeField] private DoTweenAnimationSequencer fadeInZenGarden;
        [SerializeField] private WELRERENText zenPointsText;
        [SerializeField] private Transform outroPetalAnimationTarget;
        
        private Managers.AttributesManager _attributesManager;
        private int _focusPointVisible;
        private int _pointsToAddOnEachFly;

        public void Initialise()
        {
            _attributesManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<Managers.AttributesManager>();
        }
        public void StartInitialSetupAnimation( int zenPointsScored, int petalsToBeFlown)
        {
            SetupZenGardenView(zenPointsScored,petalsToBeFlown);
            fadeInZenGarden.Play();
            // The coroutine is started by its string name, so renaming PlayRippleAnimation would
            // stop the ripples from starting.
            StartCoroutine("PlayRippleAnimation");
        }

        /// <summary>
        /// The ripples start at 0.5, 0.9 and 1.3 seconds, so the array needs at least three
        /// entries.
        /// </summary>
        private IEnumerator PlayRippleAnimation()
        {
             yield return new WaitForSeconds(0.5f);
            rippleDoTweenAnimationSequencers[0].Play();
            yield return new WaitForSeconds(0.4f);
            rippleDoTweenAnimationSequencers[1].Play();
            yield return new WaitForSeconds(0.4f);
            rippleDoTweenAnimationSequencers[2].Play();
            
        }

        private void SetupZenGardenView( int zenPointsScored, int petalsToBeFlown)
        {
            // petalsToBeFlown must not be zero, or the integer division throws.
            _pointsToAddOnEachFly = zenPointsScored / petalsToBeFlown;
            _focusPointVisible =  _attributesManager.ZenPoints - zenPointsScored;
            zenPointsText.text = _focusPointVisible.ToString();
        }

        public void PostEachPetalFlyComplete( bool isLastPetalToFly)
        {
            if (isLastPetalToFly)
            {
                // Showing the stored total here covers the remainder the division dropped. For
                // example, with 10 points over 3 petals, two flies add 3 each, and the last jumps
                // the counter up by the remaining 4.
                zenPointsText.text = _attributesManager.ZenPoints.ToString();
            }
            else
            {
                _focusPointVisible += _pointsToAddOnEachFly;
                zenPointsText.text = _focusPointVisible.ToString();
            }

            // The punch restarts only once the previous one ends, so petals landing close together
            // don't cut it short.
            if (!holderPunchScale.IsPlaying())
            {
                holderPunchScale.Play();
            }
        }

        public void HandleVisibility( bool isFirstClearForLevel)
        {
            gameObject.SetActive(isFirstClearForLevel);
        }

        public Vector3 GetOutroPetalTargetPosition()
        {
            return outroPetalAnimationTarget.position;
        }

        public void Dispose()
        {
            foreach (DoTweenAnimationSequencer rippleDoTweenAnimationSequencer in rippleDoTweenAnimationSequencers)
            {
                rippleDoTweenAnimationSequencer.Stop();
            }
        }
        
    }
}
