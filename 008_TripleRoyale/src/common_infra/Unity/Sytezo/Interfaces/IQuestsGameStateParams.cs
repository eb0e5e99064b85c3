/*
 * Player and device state queried by the quest system. Counts, versions, timestamps, rewards and
 * status values are all plain ints, and flags such as online, payer and unlocked are bools.
 */
namespace common_infra.Unity.Sytezo.Interfaces
{
    public interface IQuestsGameStateParams
    {
        int GetUserLevel();
        int GetConsecutiveLoginCount();
        int GetAppVersion();
        int GetRatedVersion();
        int GetUserCreatedTimestamp();
        bool IsFbConnected();
        bool IsNotificationPermissionGranted();
        bool IsOnline();
        bool IsPayer();
        bool AreQuestsUnlocked();
        int GetCurrentCoins();

        /// <summary>
        /// Tracking classifiers are returned as strings.
        /// </summary>
        string GetTrackingPhylum();
        string GetTrackingClass();
        int GetFbConnectCoinReward();
        int GetInviteCoinReward();
        int GetDollarOverride();
        int GetSubscriptionStatus();
    }
}
