/*
 * Decides whether the login popup may surface. It requires an internet connection, no Facebook
 * connection, a latest level of at least 66, fewer than 4 earlier showings, and at least 4 levels
 * won this session. On top of that, a cooldown doubles with each showing. It only reads the count
 * and day that LoginPopup writes.
 */
using System;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.DependencyManagement;
using UserLogin;

namespace TripleRoyale.Popup.Login
{
    public class LoginPopupSurfacingManager: IDisposable
    {
        private readonly GameStateManager _gameStateManager;
        private readonly LevelManager _levelManager;
        public LoginPopupSurfacingManager()
        {
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
        }
        private const int UNLOCK_LEVEL = 66;
        private const int MAXIMUM_CAP = 4;
        private const int COOLDOWN_BASE = 2;
        private const int LEVELS_TO_WIN_FOR_POPUP = 4;
        public bool IsLoginPopupEligible()
        {
            if (ConnectionWrapper.IsInternetConnected() == false)
                return false;

            if (LoginManager.Instance.IsUserFbConnected() == true)
                return false;

            if (_levelManager.GetLatestLevel() < UNLOCK_LEVEL)
                return false;
            
            var loginPopupSeenCount = _gameStateManager.GetLoginPopupAppearanceCount();
            if (loginPopupSeenCount >= 4)
                return false;
                
            if (_levelManager.GetLevelsWonInCurrentSession() < LEVELS_TO_WIN_FOR_POPUP)
                return false;

            // Check for the cooldown
            var cooldownDays = loginPopupSeenCount == 0 ? 
                0 : Math.Pow(COOLDOWN_BASE, loginPopupSeenCount);
            
            // The cooldown is 0 days before any showing and 2^n days after n showings: 2, 4, then
            // 8.
            var daysSinceLastSeen = PSUtil.GetAbsoluteDayFromEpoch() - _gameStateManager.GetLastSeenLoginPopupDay();

            // The comparison is strict. After one showing the cooldown is 2 days, so at least 3
            // days must have passed; after three showings, at least 9.
            return daysSinceLastSeen > cooldownDays;
        }

        public void Dispose()
        {

        }
    }
}
