// Stand-in for the Google Play In-App Review plugin (Google.Play.Review, Google.Play.Common): there is no
// Play Store on this machine, so every review operation completes at once with PlayStoreNotFound.
using Google.Play.Common;
using UnityEngine;

namespace Google.Play.Common
{
    /// <summary>A yieldable operation; these ones are finished when they are made.</summary>
    public class PlayAsyncOperation<TResult, TError> : CustomYieldInstruction
    {
        private readonly TResult _result;

        internal PlayAsyncOperation(TResult result, TError error)
        {
            _result = result;
            Error = error;
        }

        public TError Error { get; }

        public override bool keepWaiting => false;

        public TResult GetResult()
        {
            return _result;
        }
    }

    /// <summary>The result type of an operation that has none.</summary>
    public class VoidResult
    {
        internal VoidResult()
        {
        }
    }
}

namespace Google.Play.Review
{
    public enum ReviewErrorCode
    {
        NoError,
        PlayStoreNotFound
    }

    public class PlayReviewInfo
    {
        internal PlayReviewInfo()
        {
        }
    }

    public class ReviewManager
    {
        public PlayAsyncOperation<PlayReviewInfo, ReviewErrorCode> RequestReviewFlow()
        {
            return new PlayAsyncOperation<PlayReviewInfo, ReviewErrorCode>(null, ReviewErrorCode.PlayStoreNotFound);
        }

        public PlayAsyncOperation<VoidResult, ReviewErrorCode> LaunchReviewFlow(PlayReviewInfo reviewInfo)
        {
            return new PlayAsyncOperation<VoidResult, ReviewErrorCode>(null, ReviewErrorCode.PlayStoreNotFound);
        }
    }
}
