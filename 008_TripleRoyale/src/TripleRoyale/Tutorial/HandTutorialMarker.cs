/*
 * Component on the tutorial hand prefab. Initialise moves the hand to one corner of its parent by
 * a half-unit offset, and FireEventOnHandIn plays its DoTween animation sequence.
 */
using Extensions;
using UnityEngine;

namespace TripleRoyale.Tutorial
{
    public class HandTutorialMarker : MonoBehaviour
    {
        [SerializeField] private DoTweenAnimationSequencer doTweenAnimationSequencer;
        public void Initialise(MarkerPosition infoMarkerPosition)
        {
            SetHandPosition(infoMarkerPosition);
        }

        private void SetHandPosition(MarkerPosition infoMarkerPosition)
        {
            // Offsets are in the parent's local space, and TileMarker makes the tile the parent.
            // For example, TopLeft gives (-0.5, 0.5, 0). Any other MarkerPosition value keeps the
            // prefab's own position.
            switch (infoMarkerPosition)
            {
                case MarkerPosition.BottomRight:
                    transform.localPosition = new Vector3(0.5f, -0.5f, 0f);
                    break;
                case MarkerPosition.BottomLeft:
                    transform.localPosition = new Vector3(-0.5f, -0.5f, 0f);
                    break;
                case MarkerPosition.TopRight:
                    transform.localPosition = new Vector3(0.5f, 0.5f, 0f);
                    break;
                case MarkerPosition.TopLeft:
                    transform.localPosition = new Vector3(-0.5f, 0.5f, 0f);
                    break;
            }
        }

        public void FireEventOnHandIn()
        {
            doTweenAnimationSequencer.Play();
        }

        public void Dispose()
        {
            
        }
    }
}
