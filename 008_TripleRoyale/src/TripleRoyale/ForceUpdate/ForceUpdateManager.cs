using Managers;
using ObsaRio.DependencyManagement;
using Core;

namespace TripleRoyale.ForceUpdate
{
    /// <summary>
    /// Decides when to show the update popup, capped at five showings with cooldowns that double
    /// each time.
    /// </summary>
    public class ForceUpdateManager
    {
        private const int FORCE_UPDATE_SURFACING_CAP = 5;
        private const int COOLDOWN_MULITPLIER = 2;

        private readonly AttributesManager _attributesManager;
        private readonly GameVersionManager _gameVersionManager;


        public ForceUpdateManager()
        {
            _attributesManager = DependencyProvider.GetInstanceAsSingle<AttributesManager>();
            _gameVersionManager = new GameVersionManager();

            TryResetForceUpdateData();
        }

        /// <summary>
        /// resets local attributes on game update or a fresh soft force update 
        /// </summary>
        private void TryResetForceUpdateData()
        {
            int[] remoteMinimumBuildVersion = _gameVersionManager.GetMinimumSupportedBuildVersion();

            //It resets the local attributes if new remote soft force update pops up, including(for buildversion, for popupsurfacing) does not reset (surfacing since newbuild)
            if (remoteMinimumBuildVersion[0] != 0 && remoteMinimumBuildVersion[0] != _attributesManager.SoftForceUpdateSavedRuntimeValue)
            {
                ResetAttributesData(remoteMinimumBuildVersion[0]);
            }
            //It resets the local attributes on game update, incase the game was updated after a pop up surfaced, as those values were saved against an older buildversion
            else if (_gameVersionManager.HasGameUpdated())
            {
                ResetAttributesData(remoteMinimumBuildVersion[0]);
            }

            // Saving the build version after the check means the game-updated branch fires once
            // per update.
            _gameVersionManager.UpdateSavedBuildVersion();
        }

        private void ResetAttributesData(int softUpdateBuildVersion)
        {
           _attributesManager.ForceUpdatePopupSurfacingCount = 0;
           _attributesManager.SoftForceUpdateSavedRuntimeValue = softUpdateBuildVersion;
           _attributesManager.LastSeenForceUpdatePopup = 0;
        }

        /// <summary>
        /// Checks if any update is available, with force update popup cap and cooldown between 
        /// </summary>
        public bool[] IsUpdateAvailable()
        {
            if (!ConnectionWrapper.IsInternetConnected())
                return new[] { false, false };
            
            // Only the first flag is limited by cap and cooldown; the others pass through.
            bool[] isForceUpdateNeeded = _gameVersionManager.CheckIfForcedUpdateNeeded();

            if (isForceUpdateNeeded[0])
            {
                var todayAbsDayValue = PSUtil.GetAbsoluteDayFromEpoch(true);
                var lastSeenForceUpdatePopup = _attributesManager.LastSeenForceUpdatePopup;

                var isForcedUpdateAvailable = _attributesManager.ForceUpdatePopupSurfacingCount < FORCE_UPDATE_SURFACING_CAP;

                // The cooldown in days is 2 to the power of the count: more than 1, 2, 4, 8 then
                // 16 days after each showing.
                var isForceUpdateCooldownOver = ((todayAbsDayValue - lastSeenForceUpdatePopup) >
                                                 System.Math.Pow(COOLDOWN_MULITPLIER,
                                                     _attributesManager.ForceUpdatePopupSurfacingCount));

                isForceUpdateNeeded[0] = isForcedUpdateAvailable && isForceUpdateCooldownOver;
            }

            return isForceUpdateNeeded;
        }

        public int[] GetMinimumSupportedBuildVersion()
        {
            return _gameVersionManager.GetMinimumSupportedBuildVersion();
        }

        public int GetForceUpdatePopupSurfacingCount()
        {
            // Returns the number the next showing would be, one above the stored count.
            return _attributesManager.ForceUpdatePopupSurfacingCount + 1;
        }
    }
}
