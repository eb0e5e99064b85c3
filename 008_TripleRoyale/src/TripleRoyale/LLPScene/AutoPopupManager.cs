/*
 * Decides which single automatic popup, if any, to show when this screen surfaces, and then
 * reports back through the callback given to the constructor. SurfaceAutoPopup tries candidates in
 * a fixed priority order: force update, then leaderboard final view, then daily login reward, then
 * the daily challenge intro. Each check both tests eligibility and shows its popup, returning true
 * when it did so. That return value stops the later checks. The constructor callback runs after
 * the sequence whether or not anything was shown.
 */
using System;
using Core;
using ObsaRio.DependencyManagement;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.DailyLoginReward;
using TripleRoyale.ForceUpdate;
using TripleRoyale.Leaderboard;
using TripleRoyale.Popup;
using TripleRoyale.Popup.LeaderBoard;

namespace TripleRoyale.LLPScene
{
    public class AutoPopupManager
    {
        /// <summary>
        /// Both indices address the same slot in the arrays returned by ForceUpdateManager, for the
        /// update flags and the minimum build versions alike.
        /// </summary>
        private const int AndroidPlatformIndex = 0;
        private const int IOSPlatformIndex = 1;

        private readonly Action _callback;
        public AutoPopupManager(Action callback)
        {
            _callback = callback;
        }

        public void SurfaceAutoPopup()
        {
            // When the force update popup is shown, the leaderboard check is handed to it as its
            // close callback, so the leaderboard popup can still follow later. The bool that check
            // returns is discarded there.
            bool isPopupActive = CheckForForceUpdate(() => CheckForLeaderBoardFinalView());
            if (!isPopupActive)
            {
                isPopupActive = CheckForLeaderBoardFinalView();
            }

            if (!isPopupActive)
            {
                isPopupActive = CheckForDailyLoginRewards();
            }
            
            if (!isPopupActive)
            {
                isPopupActive = CheckForDailyLoginRewards();
            }

            if (!isPopupActive)
            {
                isPopupActive = CheckForDailyChallengeIntroPopupShow();
            }

            // Runs immediately after the checks. It does not wait for any popup shown above to
            // close.
            _callback?.Invoke();
        }

        private bool CheckForLeaderBoardFinalView()
        {
            // Showing the popup is a side effect of the check, so a true result means the
            // leaderboard popup is already on screen.
            bool isShown = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>().IsLeaderBoardFinalViewEligible();
            if (isShown)
            {
                PSScreenManager.ShowPopup<LeaderboardPopup>(TrackingUtils.GetCurrentScreen());
            }

            return isShown;
        }

        private bool CheckForDailyLoginRewards()
        {
            // TryClaimDailyLoginReward both decides and acts, and its bool is used as "a popup is
            // now active".
            return DependencyProvider.GetInstanceAsSingle<DailyLoginRewardManager>().TryClaimDailyLoginReward();
        }
        

        private bool CheckForForceUpdate(Action callback)
        {
            ForceUpdateManager forceUpdateManager = new ForceUpdateManager();
            
            var isUpdateAvailable = forceUpdateManager.IsUpdateAvailable();
            // An update flagged for either platform is enough to show the popup.
            var updateAvailable = isUpdateAvailable[AndroidPlatformIndex] ||
                                  isUpdateAvailable[IOSPlatformIndex];
            
            if (updateAvailable)
            {
                var globalMinBuildVersions = forceUpdateManager.GetMinimumSupportedBuildVersion();

                // Takes the iOS minimum build version when the iOS flag is set, and the Android
                // one otherwise, then turns it into a string for the popup.
                var forceUpdateAssetPrice =
                    (isUpdateAvailable[IOSPlatformIndex] ? globalMinBuildVersions[IOSPlatformIndex] 
                        : globalMinBuildVersions[AndroidPlatformIndex]).ToString();

                var forceUpdatePopupSurfacingCount = forceUpdateManager.GetForceUpdatePopupSurfacingCount().ToString();

                // The iOS flag is passed on, and callback is forwarded so the popup can run the
                // next check itself.
                PSScreenManager.ShowPopup<ForceUpdatePopup>(forceUpdateAssetPrice, forceUpdatePopupSurfacingCount, isUpdateAvailable[IOSPlatformIndex], callback);
            }

            return updateAvailable;
        }

        private bool CheckForDailyChallengeIntroPopupShow()
        {
            // Offline, the intro popup is never attempted.
            if (!ConnectionWrapper.IsInternetConnected())
            {
                return false;
            }
            
            var levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            var dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();

            var totalLevelsCleared = levelManager.GetTotalLevelsCleared();

            //Minimum levels to cleared for surfacing Daily Challenge popup
            var levelNumberForDailyChallengeSurfacing = dailyChallengeUtilities.GetLevelNumberForDailyChallengeSurfacing();
            // The && short-circuits, so TryShowDailyChallengeIntroPopup (the only part that shows
            // anything) runs only with a nonzero variant and enough cleared levels. For example,
            // with a surfacing level of 10 and 9 levels cleared, it returns false without trying.
            return ExperimentWrapper.Instance.GetChosenVariant("daily_challenge") != 0 &&
                   totalLevelsCleared >= levelNumberForDailyChallengeSurfacing &&
                   dailyChallengeUtilities.TryShowDailyChallengeIntroPopup();
        }
    }
}
