/*
 * Runs Facebook and guest login and reports the outcome to the caller's callbacks. A login
 * registers success and failure callbacks under its login type and marks that type as in progress,
 * then the backend login job starts. Success is reported when the entities-synced event subscribed
 * in Initialize calls RaiseOnLoginSuccess. Facebook login first goes through FacebookLogin, and
 * the static RaiseFbLoginSuccess and RaiseFbLoginFailure continue it. After either outcome the
 * entry is removed, and the in-progress type falls back to the one saved in GameStateManager.
 */
using System;
using System.Collections.Generic;
using ObsaRio.DependencyManagement;
using SignalBus;
using Signals;
using UnityEngine;
using Data.Persistence.PersistenceManagers;

namespace UserLogin
{
    public class LoginManager : BaseManager
    {
        /// <summary>
        /// Stored by value in the dictionary, one pair per login type.
        /// </summary>
        private struct LoginCallbacks
        {
            public Action OnLoginSuccess;
            public Action OnLoginFailure;

            public LoginCallbacks(Action onLoginSuccess, Action onLoginFailure)
            {
                OnLoginSuccess = onLoginSuccess;
                OnLoginFailure = onLoginFailure;
            }
        }
        
        #region SingletonConstructors

        private static LoginManager _instance;

        private Dictionary<UserWrapper.LoginTypeEnum, LoginCallbacks> _loginCallbacks;
        /// <summary>
        /// Only one type is in progress at a time. The latest registration overwrites it, and the
        /// sync handler reports only to this type.
        /// </summary>
        private UserWrapper.LoginTypeEnum _loginTypeInProgress;

        private LoginManager()
        {
            _loginCallbacks = new Dictionary<UserWrapper.LoginTypeEnum, LoginCallbacks>();
        }
        
        /// Unsafe beacuse manager may or may not be initialized
        public static LoginManager Instance => _instance ?? (_instance = new LoginManager());

        #endregion

        #region Public Methods

        public override void Initialize()
        {
            // Success is driven by this event, so Initialize must run before any login can report
            // success.
            PrireBexEvents.onAllEntitiesSynced += RaiseOnLoginSuccess;

            base.Initialize();
        }

        private void RegisterForLoginCallbacks(UserWrapper.LoginTypeEnum loginType, Action onLoginSuccess, Action onLoginFailure)
        {
            // Drops the entry for the requested login type, so registering that type
            // again replaces its callbacks instead of making Add throw.
            _loginCallbacks.Remove(loginType);
            _loginCallbacks.Add(loginType, new LoginCallbacks(onLoginSuccess, onLoginFailure));
            _loginTypeInProgress = loginType;
        }

        private void ResetLoginCallbacks(UserWrapper.LoginTypeEnum loginType)
        {
            if (_loginCallbacks.ContainsKey(loginType))
            {
                _loginCallbacks.Remove(loginType);
            }
            
            GameStateManager gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            // Falls back to the saved login type, so a later sync event finds callbacks only if
            // that type was registered again.
            _loginTypeInProgress = gameStateManager.GetLoginType();
        }

        private void RaiseOnLoginSuccess(params object[] args)
        {
            if (_loginCallbacks.ContainsKey(_loginTypeInProgress))
            {
                LoginCallbacks successfulLoginCallbacks = _loginCallbacks[_loginTypeInProgress];
                // Callbacks run before the entry is cleared and before the LoginSuccess signal
                // fires.
                if (successfulLoginCallbacks.OnLoginSuccess != null) successfulLoginCallbacks.OnLoginSuccess();
            }
            ResetLoginCallbacks(_loginTypeInProgress);
            DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>().Fire(new SignalLogin.LoginSuccess());
            SetLoginName();
        }

        private void SetLoginName()
        {
            var playerName = UserWrapper.Instance.Name;
            if (!string.IsNullOrEmpty(playerName))
            {
                DependencyProvider.GetInstanceAsSingle<GameStateManager>().SetPlayerName(playerName);
            }
        }

        private void RaiseOnLoginFailure()
        {
            if (_loginCallbacks.ContainsKey(_loginTypeInProgress))
            {
                LoginCallbacks failedLoginCallbacks = _loginCallbacks[_loginTypeInProgress];
                if (failedLoginCallbacks.OnLoginFailure != null)
                {
                    PSScreenManager.BackActionOnFocus();
                    failedLoginCallbacks.OnLoginFailure();
                }
            }
            ResetLoginCallbacks(_loginTypeInProgress);
        }

        public void PerformFbLogin(Action onLoginSuccess, Action onLoginFailure)
        {
            // When offline, the failure callback runs at once and nothing is registered, so the
            // in-progress type stays unchanged.
            if (!ConnectionWrapper.IsInternetConnected(false))
            {
                if (onLoginFailure != null)
                {
                    onLoginFailure();
                }
                
                return;
            }
            
            RegisterForLoginCallbacks(UserWrapper.LoginTypeEnum.LOGIN_TYPE_FB, onLoginSuccess, onLoginFailure);
            FacebookLogin.Instance.LoginFb();
        }

        public void PerformGuestLogin(Action onLoginSuccess, Action onLoginFailure)
        {
            RegisterForLoginCallbacks(UserWrapper.LoginTypeEnum.LOGIN_TYPE_GUEST, onLoginSuccess, onLoginFailure);
            
            // A non-empty RefId counts as already logged in. Success is raised synchronously, so
            // onLoginSuccess runs before this method returns and no backend job starts.
            if (!string.IsNullOrEmpty(UserWrapper.Instance.RefId))
            {
                RaiseOnLoginSuccess();
                return;
            }
            
            PerformPSLogin(UserWrapper.LoginTypeEnum.LOGIN_TYPE_GUEST);
        }

        public static void RaiseFbLoginSuccess()
        {
            Track.TrackCounter(Core.TrackingUtils.GetCurrentScreen(), Constants.TRACK_FB_CONNECT, "success", "", 
                "", "", "", "", "", "");
            // The FB type is saved before the job starts, so ResetLoginCallbacks later falls back
            // to FB.
            DependencyProvider.GetInstanceAsSingle<GameStateManager>().SetLoginType(UserWrapper.LoginTypeEnum.LOGIN_TYPE_FB);

            // Uses _instance directly, so Instance must have been read before this static callback
            // arrives.
            _instance.PerformPSLogin(UserWrapper.LoginTypeEnum.LOGIN_TYPE_FB);
        }

        public static void RaiseFbLoginFailure(string error)
        {
            Track.TrackCounter(Core.TrackingUtils.GetCurrentScreen(), Constants.TRACK_FB_CONNECT, "fail", "", "", 
                "", "", "", "", "");
            Debug.LogError("Fb login failure: " + error);
            
            _instance.RaiseOnLoginFailure();
        }

        private void PerformPSLogin(UserWrapper.LoginTypeEnum loginType)
        {
            // Order: stop any current login job, reset the sync-complete state, then start the
            // restore for this login type.
            PSJobManager.CheckAndStopCurrentLoginJob();
            PSJobManager.ResetSyncComplete();
            PSJobManager.RunJobRestoreProgress(loginType);
        }

        public bool IsUserFbConnected()
        {
            return UserWrapper.Instance.IsFbLoggedIn();
        }

        public void LoadSelfFbProfilePicture(Action<Sprite> downloadSuccess, Action<string> downloadFailure)
        {
            // Returns without calling either callback when the user is not Facebook-connected.
            if (!IsUserFbConnected()) return;
            
            FacebookLogin.Instance.LoadSelfFbProfilePicture(downloadSuccess, downloadFailure);
        }
        
        #endregion
    }
}
