using System.Collections;
using Core;
using Google.Play.Review;
using UnityEngine;

namespace Core.GooglePlayInAppReview
{
    /// <summary>
    /// Fetches review info at start so that showing the review prompt later does not wait on a
    /// network request.
    /// </summary>
    public class GooglePlayInAppReviewManager : MonoBehaviour
    {
        private ReviewManager _reviewManager;
        private System.Action _failureCallback;
        private System.Action _successCallback;
        
        private PlayReviewInfo _playReviewInfo;

        // Start is called before the first frame update
        private void Start()
        {
            _reviewManager = new ReviewManager(); 
            _playReviewInfo = null;
            // Request review info object in advance so that it is available when we are ready to show the review widget and we don't have to wait for it then
            StartCoroutine(RequestReviewInfoObject());
        }

        private IEnumerator RequestReviewInfoObject()
        {
            var requestFlowOperation = _reviewManager.RequestReviewFlow();
            yield return requestFlowOperation;
            if (requestFlowOperation.Error != ReviewErrorCode.NoError)
            {
                Debug.LogError("Request Review flow operation error : " + requestFlowOperation.Error);
                // On a request failure _playReviewInfo stays null, so any later show attempt fails
                // immediately.
                TrackingUtils.SendDebugTracking(Constants.TRACK_WIDGET_FAIL, requestFlowOperation.Error.ToString(), TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId());
                yield break;
            }
            TrackingUtils.SendDebugTracking(Constants.TRACK_WIDGET_REQUEST_SUCCESS, Constants.TRACK_STEP1, TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId());
            _playReviewInfo = requestFlowOperation.GetResult();
        }
        
        /// <summary>
        /// Stores the callbacks for the coroutine. A second call before the first finishes
        /// overwrites them, so both runs invoke the newer pair.
        /// </summary>
        public void TryShowGooglePlayInAppReview(System.Action successCallback, System.Action failureCallback)
        {
            _successCallback = successCallback;
            _failureCallback = failureCallback;
            
            // Started by method name, so renaming TriggerInAppReviewCoroutine breaks this call
            // silently.
            StartCoroutine("TriggerInAppReviewCoroutine");
        }

        private IEnumerator TriggerInAppReviewCoroutine()
        {
            // Info can still be null if the prefetch has not finished, if it failed, or if it was
            // already used by an earlier launch.
            if (_playReviewInfo == null)
            {
                TrackingUtils.SendDebugTracking(Constants.TRACK_WIDGET_FAIL, "null", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId());
                Debug.LogError("Play review info object is null");
                _failureCallback?.Invoke();
                yield break;
            }
            TrackingUtils.SendDebugTracking(Constants.TRACK_WIDGET_REQUEST_SENT, "", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId());
            var launchFlowOperation = _reviewManager.LaunchReviewFlow(_playReviewInfo);
            yield return launchFlowOperation;
            // Review info is used once, and nothing here requests a new one. Later attempts hit
            // the null branch until Start runs again on a new instance.
            _playReviewInfo = null; // Reset the object
            if (launchFlowOperation.Error != ReviewErrorCode.NoError)
            {
                Debug.LogError("Launch flow operation error : " + launchFlowOperation.Error);
                TrackingUtils.SendDebugTracking(Constants.TRACK_WIDGET_FAIL, launchFlowOperation.Error.ToString(), TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId());
                _failureCallback?.Invoke();
                yield break;
            }
            // The flow has finished. The API does not indicate whether the user
            // reviewed or not, or even whether the review dialog was shown. Thus, no
            // matter the result, we continue our app flow.
            TrackingUtils.SendDebugTracking(Constants.TRACK_WIDGET_REQUEST_SUCCESS, Constants.TRACK_STEP2, TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId());
            _successCallback?.Invoke();
        }
    }
}
