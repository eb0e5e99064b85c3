/*
 * Mascot component that fires its idle animation trigger on request and sends a tracking counter
 * each time it is clicked.
 */
using TripleRoyale.LevelGenerator;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TripleRoyale.Mascot
{
    public class MascotManager : MonoBehaviour, IPointerClickHandler
    {
        private const string IDLE_ANIMATION_STATE_KEY = "IdleStateAnimation";
        [SerializeField] private Animator mascotAnimator;

        public void PlayMascotIdleAnimation()
        {
            // The Animator controller must define a trigger parameter named by this key.
            mascotAnimator.SetTrigger(IDLE_ANIMATION_STATE_KEY);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Track.TrackCounter("home", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(),
                "hamster_tap", "", "", "", "", "", "");
        }
    }
}
