/*
 * Runs a timed golden-tile unlock toaster. AnimateToaster, started as a coroutine, logs a view,
 * waits two seconds, slides the toaster in, holds it for two seconds, slides it out and logs a
 * close. OnToasterClick logs taps.
 */
using System.Collections;
using Core;
using UnityEngine;

namespace TripleRoyale.GoldenTileEvent
{
    public class GoldenTileToasterHandler : MonoBehaviour
    {
        [SerializeField]
        private  DoTweenAnimationSequencer toasterAnimationIn;
        
        [SerializeField]
        private  DoTweenAnimationSequencer toasterAnimationOut;

        /// <summary>
        /// Must be driven by StartCoroutine. The close is logged as soon as the out animation
        /// starts, about four seconds after the view.
        /// </summary>
        public IEnumerator AnimateToaster()
        {
            Track.TrackCounter("dialog",TrackingUtils.GetPackPuzzleId(),TrackingUtils.GetSeedIdAttemptNumber(),
                               "golden_tile_unlock","view", "",TrackingUtils.GetGoldenTileEventNum());

            yield return new WaitForSeconds(2f);
            toasterAnimationIn.Play();
            yield return new WaitForSeconds(2f);
            toasterAnimationOut.Play();
            Track.TrackCounter("dialog",TrackingUtils.GetPackPuzzleId(),TrackingUtils.GetSeedIdAttemptNumber(),
                               "golden_tile_unlock","close", "",TrackingUtils.GetGoldenTileEventNum());
        }

        public void OnToasterClick()
        {
            Track.TrackCounter ("dialog", TrackingUtils.GetPackPuzzleId (), TrackingUtils.GetSeedIdAttemptNumber (),
                                "golden_tile_unlock", "click", "", TrackingUtils.GetGoldenTileEventNum ());
        }
    }
}
