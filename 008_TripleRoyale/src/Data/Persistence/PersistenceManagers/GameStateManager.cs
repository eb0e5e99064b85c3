/*
 * Wraps one player game-state data object, handed in through SetContent, and exposes typed getters
 * and setters over its fields. Most accessors first call IsContentLoaded. When no object is set,
 * they log an error and either return a fixed fallback or skip the write. Setters write the field
 * and then call ContentUpdate, which asks the Game given to the constructor to save data, so the
 * timing of the save is left to Game. SetContent must run before use, because the session-counter
 * and first-screen accessors read and write the object with no such check.
 */
using DataManagers.DataPersistence;
using System;
using TripleRoyale;
using UnityEngine;

namespace Data.Persistence.PersistenceManagers
{
    /// <summary>
    /// Implements IDataPersistenceManager through SetContent, IsContentLoaded and ContentUpdate;
    /// Dispose has nothing to release.
    /// </summary>
    public class GameStateManager : IDataPersistenceManager, IDisposable
    {
        private const string TAG = "[GameStateManager]";
        private readonly Game _gameManager;
        /// <summary>
        /// Null until SetContent supplies an object; IsContentLoaded reports on it, and every
        /// accessor reads or writes through it.
        /// </summary>
        private Data.Persistence.Blob.BlobData.Player.GameStateData _gameStateData;

        /// <summary>
        /// The Game is kept only so ContentUpdate can forward save requests to it.
        /// </summary>
        public GameStateManager(Game game) => _gameManager = game;

        public void SetContent(params object[] arguments)
        {
            // Only the first argument is used. An empty array throws IndexOutOfRangeException and
            // an argument of another type throws InvalidCastException. Passing null succeeds but
            // leaves IsContentLoaded false.
            _gameStateData = (Data.Persistence.Blob.BlobData.Player.GameStateData)arguments[0];
        }

        public bool IsContentLoaded() => _gameStateData != null;

        public void ContentUpdate()
        {
            // Every successful setter ends here, so each single change issues its own save
            // request. A method that changes two fields, such as ResetPersistenceOnNewDay, issues
            // two.
            _gameManager.RequestDataSave();
        }

        /* PlayerId */
        public string GetPlayerId()
        {
            if (!IsContentLoaded())
            {
                // This guard recurs in the checked accessors: log and return a fallback instead of
                // throwing on a null data object. String getters fall back to an empty string.
                Debug.LogError($"[GameStateManager] content is not loaded");
                return string.Empty;
            }
            return _gameStateData.PlayerId;
        }

        public void SetPlayerId(string playerId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            // Setters keep one order: guard, write the field, then ContentUpdate, so a save is
            // requested only after a write has happened.
            _gameStateData.PlayerId = playerId;
            ContentUpdate();
        }
        /*~ PlayerId */
        
        /* TrackingId */
        public string GetTrackingId()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return string.Empty;
            }
            return _gameStateData.TrackingId;
        }
        
        public void SetTrackingId(string trackingId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.TrackingId = trackingId;
            ContentUpdate();
        }
        /*~ TrackingId */

        public bool GetMusicPreference()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                // Music, SFX and haptics read as on (true) while the data is absent.
                return true;
            }
            return _gameStateData.Music;
        }
        
        public void SetMusicPreference(bool music)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.Music = music;
            ContentUpdate();
        }

        public bool Music
        {
            // The property forms route through the getter and setter, so assigning Music = false
            // also triggers a save request; Sfx and Haptic work the same way.
            get => GetMusicPreference();
            set => SetMusicPreference(value);
        }

        public bool GetSfxPreference()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return true;
            }
            return _gameStateData.Sfx;
        }
        
        public void SetSfxPreference(bool sfx)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.Sfx = sfx;
            ContentUpdate();
        }
        
        public bool Sfx
        {
            get => GetSfxPreference();
            set => SetSfxPreference(value);
        }

        public bool GetHapticPreference()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return true;
            }
            return _gameStateData.Haptic;
        }
        
        public void SetHapticPreference(bool haptic)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.Haptic = haptic;
            ContentUpdate();
        }
        
        public bool Haptic
        {
            get => GetHapticPreference();
            set => SetHapticPreference(value);
        }

        public bool GetPayerStatus()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                // Payer status falls back to false, unlike the audio and haptic preferences.
                return false;
            }
            return _gameStateData.Payer;
        }
        
        public void SetPayerStatus(bool payer)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.Payer = payer;
            ContentUpdate();
        }

        public long GetCreatedTime()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                // This 0 fallback feeds GetDxValue and GetCohortDay, which then measure days from
                // timestamp 0.
                return 0;
            }
            return _gameStateData.CreatedTime;
        }

        /* LoginType */
        public UserWrapper.LoginTypeEnum GetLoginType()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                // Guest is the fallback. The stored int is cast straight to the enum and C# does
                // not validate such casts, so an out-of-range stored number comes back as an
                // undefined enum value instead of failing.
                return UserWrapper.LoginTypeEnum.LOGIN_TYPE_GUEST;
            }
            return (UserWrapper.LoginTypeEnum)_gameStateData.LoginType;
        }
        
        public void SetLoginType(UserWrapper.LoginTypeEnum loginType)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            // Stored as the enum's underlying int, which GetLoginType casts back.
            _gameStateData.LoginType = (int)loginType;
            ContentUpdate();
        }
        /*~ LoginType */
        
        /* SessionsForDay */
        public int GetSessionsForDay()
        {
            // The SessionsForDay methods have no loaded check, so calling them before SetContent
            // throws NullReferenceException. The increment and the reset also do not call
            // ContentUpdate themselves.
            return _gameStateData.SessionsForDay;
        }
        
        public void IncrementSessionsForDay()
        {
            _gameStateData.SessionsForDay += 1;
        }
        
        public void ResetSessionsForDay()
        {
            _gameStateData.SessionsForDay = 0;
        }
        /*~ SessionsForDay */
        
        public void ResetPersistenceOnNewDay()
        {
            // The daily reset clears the power-up tap counter and the IAP popup surfacing count,
            // each of which requests its own save. SessionsForDay is not touched here and has its
            // own reset.
            ResetNumberOfTapsOnPowerUps();
            ResetIAPPopupSurfacingCount();
        }
        
        public long GetDxValue()
        {
            long currentTimestamp = PSUtil.GetCurrentTimestamp();
            long createdTime = GetCreatedTime();
            
            // This and GetCohortDay compute the day difference between now and the created time,
            // with the current timestamp passed first. They differ only in the final flag passed
            // to PSUtil.GetDaysDiffBetweenTimestamps: false here, true there.
            return PSUtil.GetDaysDiffBetweenTimestamps(currentTimestamp, createdTime, false);
        }
        
        public long GetCohortDay()
        {
            long createdTime = GetCreatedTime();
            
            long currentTimestamp = PSUtil.GetCurrentTimestamp();
            
            // Same calculation as GetDxValue with the flag set to true.
            long daysDiff = PSUtil.GetDaysDiffBetweenTimestamps(currentTimestamp, createdTime, true);
            
            Debug.Log("Test : createdTime " + createdTime + " currentTime " + currentTimestamp + " diff " + daysDiff);
            
            return daysDiff;
        }

        /* PlayerName */
        public string GetPlayerName()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return string.Empty;
            }

            return _gameStateData.Name;
        }

        public void SetPlayerName(string name)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.Name = name;
            ContentUpdate();
        }
        /*~ PlayerName */
        
        /* RateUs */
        public bool HasPlayerRated()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return false;
            }
            
            // -1 marks a completed rating, and any other value is the time of the last appearance.
            // Example: after SetPlayerRatingAsDone the field is -1 and this returns true. A later
            // SetAppearanceTimeStamp overwrites it with the current time, and this returns false
            // again.
            return _gameStateData.RateUsLastAppearanceTimeStamp == -1;
        }
        
        public long GetRateUsAppearanceTimeStamp()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return 0;
            }
            
            // Returns 0 when unloaded and -1 once the player has rated, so callers that use the
            // value as a time need HasPlayerRated first.
            return _gameStateData.RateUsLastAppearanceTimeStamp;
        }
        
        public void SetPlayerRatingAsDone()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.RateUsLastAppearanceTimeStamp = -1;
            ContentUpdate();
        }
        
        public void SetAppearanceTimeStamp()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.RateUsLastAppearanceTimeStamp = PSUtil.GetCurrentTimestamp();
            ContentUpdate();
        }
        
        public int GetAppearanceCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                // -1 marks absent data for this count and for the IAP surfacing and power-up tap
                // counts, while the login popup count falls back to 0.
                return -1;
            }
            
            return _gameStateData.RateUsAppearanceCount;
        }
        
        public void IncrementAppearanceCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            // Counts up in place and saves; there is no upper bound.
            _gameStateData.RateUsAppearanceCount++;
            ContentUpdate();
        }
        /*~ RateUs */
        
        /* LoginPopup */
        public long GetLastSeenLoginPopupDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return 0;
            }
            return _gameStateData.LastSeenLoginPopupDay;
        }
        
        public void SetLastSeenLoginPopupDay(long day)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            // Stores whatever day number the caller computes; this class does not derive it.
            _gameStateData.LastSeenLoginPopupDay = day;
            ContentUpdate();
        }

        public int GetLoginPopupAppearanceCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return 0;
            }
            return _gameStateData.LoginPopupAppearanceCount;
        }
        
        public void SetLoginPopupAppearanceCount(int appearanceCount)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            // Overwrites with the absolute count the caller passes, rather than incrementing.
            _gameStateData.LoginPopupAppearanceCount = appearanceCount;
            ContentUpdate();
        }
        /*~ LoginPopup */
        
        /* ChapterContentExp */
        public void SetChapterContentExp(int chapterContentExp)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.ChapterContentExp = chapterContentExp;
            ContentUpdate();
        }

        public int GetChapterContentExp()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return 0;
            }
            
            return _gameStateData.ChapterContentExp;
        }
        /*~ ChapterContentExp */
        
        /* PowerUpStoreIAP */
        public int GetPowerUpIAPPopupSurfacingCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return -1;
            }
            
            return _gameStateData.IAPPopupAppearanceCount;
        }
        
        public void IncrementPowerUpIAPPopupSurfacingCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.IAPPopupAppearanceCount++;
            ContentUpdate();
        }

        public void DecrementIAPPopupSurfacingCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            // There is no lower bound, so decrementing from 0 stores -1.
            _gameStateData.IAPPopupAppearanceCount--;
            ContentUpdate();
        }

        public void ResetIAPPopupSurfacingCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.IAPPopupAppearanceCount = 0;
            ContentUpdate();
        }

        public int GetNumberOfTapsOnPowerUps()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return -1;
            }
            
            return _gameStateData.NumberOfTapsOnPowerUps;
        }
        
        public void IncrementNumberOfTapsOnPowerUps()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.NumberOfTapsOnPowerUps++;
            ContentUpdate();
        }

        public void ResetNumberOfTapsOnPowerUps()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.NumberOfTapsOnPowerUps = 0;
            ContentUpdate();
        }
        /*~ PowerUpStoreIAP */

        /* NotifsPermissions */
        public int GetNotifsPermissions()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                // The three notification-permission getters fall back to 1 rather than 0 while the
                // data is absent.
                return 1;
            }
            return _gameStateData.NotifPermissions;
        }

        public void SetNotifsPermissions(int notifPermissions)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.NotifPermissions = notifPermissions;
            ContentUpdate();
        }

        public long GetLastNotifPermissionsShownDauDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return 1;
            }
            return _gameStateData.LastNotifPermissionsShownDauDay;
        }

        public void SetLastNotifPermissionsShownDauDay(long lastNotifPermissionsShownDauDay)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.LastNotifPermissionsShownDauDay = lastNotifPermissionsShownDauDay;
            ContentUpdate();
        }

        public int GetNotifPermissionShownCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return 1;
            }
            return _gameStateData.NotifPermissionShownCount;
        }

        public void SetNotifPermissionShownCount(int notifPermissionShownCount)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.NotifPermissionShownCount = notifPermissionShownCount;
            ContentUpdate();
        }
        /*~ NotifsPermissions */
        
        /* CurrentContentId */
        public int GetCurrentContentId()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                // The content id also falls back to 1.
                return 1;
            }
            return _gameStateData.CurrentContentId;
        }

        public void SetCurrentContentId(int contentId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            _gameStateData.CurrentContentId = contentId;
            ContentUpdate();
        }
        /*~ CurrentContentId */

        public void SetFirstScreen(Data.Persistence.Blob.BlobData.Player.GameStateData.FirstScreenEnum firstScreen)
        {
            // The first-screen pair has no loaded check and no save request. The value goes
            // straight to the data object, so SetContent must have run first.
            _gameStateData.FirstScreen = firstScreen;
        }

        public Data.Persistence.Blob.BlobData.Player.GameStateData.FirstScreenEnum GetFirstScreen()
        {
            return _gameStateData.FirstScreen;
        }

        /* DailyChallenge */
        public int GetDailyChallengeUnlockLevel()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                // Unloaded data gives 0 here, whereas loaded data that was never set holds -1.
                return 0;
            }

            return _gameStateData.DailyChallengeUnlock;
        }
        
        public void SetDailyChallengeUnlockLevel(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }

            // -1 means not yet set, so only the first call stores a level; later calls leave the
            // value alone but still request a save. Example: stored -1, a call with 5 stores 5,
            // and a later call with 8 keeps 5.
            if (_gameStateData.DailyChallengeUnlock == -1)
            {
                _gameStateData.DailyChallengeUnlock = level;
            }
            
            ContentUpdate();
        }

        public int GetIsNewUserForDailyChallengeTimerExp()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return 0;
            }
            return _gameStateData.IsNewUserForDailyChallengeTimerExp;
        }

        public void SetIsNewUserForDailyChallengeTimerExp(int isNewUser)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[GameStateManager] content is not loaded");
                return;
            }
            
            // Same write-once rule as the unlock level: the value is stored only while the field
            // still holds -1.
            if (_gameStateData.IsNewUserForDailyChallengeTimerExp == -1)
            {
                _gameStateData.IsNewUserForDailyChallengeTimerExp = isNewUser;
            }
            
            ContentUpdate();
        }
        /*~ DailyChallenge */

        public void Dispose()
        {
            
        }
    }
}
