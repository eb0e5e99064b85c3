/*
 * Base class for the transition screens. Initialize fetches the prefab provider singleton, sends
 * the start tracking event through Show, and starts the subclass intro. Hide starts the subclass
 * outro; when it completes, the caller's callback runs and then the asset is released through that
 * provider. Initialize has to run before Hide, because the outro callback uses the provider it
 * stores.
 */
using System;
using Core;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace TripleRoyale.LoadingScreen.BaseClasses
{
    public abstract class LoadingScreen : MonoBehaviour
    {
        private LoadingScreenPrefabProvider _loadingScreenPrefabProvider;
        /// <summary>
        /// Static, so it is shared by every screen instance and subclass. Once the first Hide sets
        /// it, no later Show or Hide sends tracking.
        /// </summary>
        private static bool _isTransitionTrackingSent;
        private long _startLoadingTimestamp;

        public abstract void PlayLoadingIntro();

        public abstract void PlayLoadingOutro(Action callBack);

        public virtual LoadingScreen Initialize(Action callBack)
        {
            _loadingScreenPrefabProvider = DependencyProvider.GetInstanceAsSingle<LoadingScreenPrefabProvider>();
            Show();
            PlayLoadingIntro();
            return this;
        }

        public virtual void Show()
        {
            if (!_isTransitionTrackingSent)
            {
                _startLoadingTimestamp = PSUtil.GetCurrentLocalTimestampInMs();
                Track.TrackCounter("dialog", TrackingUtils.GetPackId(),
                    TrackingUtils.GetPuzzleId(),
                 "transition_screen", "start", "", (_startLoadingTimestamp / 1000).ToString(), "", "", "");
            }
        }

        public virtual void Hide(Action callBack = null)
        {
            PlayLoadingOutro(() =>
            {
                callBack?.Invoke();
                _loadingScreenPrefabProvider.ReleaseAsset();
            });
            
            if (!_isTransitionTrackingSent)
            {
                
                // The sixth field is the elapsed milliseconds since Show and the seventh is the
                // start time in whole seconds. A start at 10,000 ms and a hide at 12,500 ms give
                // "2500" and "10".
                Track.TrackCounter("dialog", TrackingUtils.GetPackId(),
                    TrackingUtils.GetPuzzleId(),
                    "transition_screen", "end",
                    (PSUtil.GetCurrentLocalTimestampInMs() - _startLoadingTimestamp).ToString(),
                    (_startLoadingTimestamp / 1000).ToString(), "", "", "");
                _isTransitionTrackingSent = true;
                
            }
        }
    }
}
