/*
 * Holds daily challenge rules shared across screens: when the mode unlocks, when the intro and
 * how-to-play popups show, how the challenge is opened, whether content has run out, and status
 * tracking. Three remote runtime values are read into fields at construction and can be re-read on
 * demand. The constructor fetches these values, resolves its managers, auto-claims stickers, hooks
 * day change to reset the sticker intro flag, sends a status event, and records one-time
 * unlock-level and timer-experiment flags. Most progress reads and writes forward to
 * DailyChallengeProgressionManager, and Dispose unhooks the day change handler.
 */
using System;
using Data.Persistence.PersistenceManagers;
using Core;
using Data.Download;
using Facebook.Unity;
using Managers;
using ObsaRio.DependencyManagement;
using ObsaRio.AssetManagement;
using System.Collections.Generic;
using DG.Tweening;
using ObsaRio.AudioManagement;
using UnityEngine;
using TripleRoyale.DailyChallenge.Popups;
using TripleRoyale.GameBoard;

namespace TripleRoyale.DailyChallenge.Utilities
{
    public class DailyChallengeUtilities : IDisposable
    {
        private readonly DailyChallengeProgressionManager _dailyChallengeProgressionManager;
        private readonly LevelManager _levelManager;
        
        private int _extraTime;
        private int _levelNumberSurfacingForDailyChallenge;
        private int _shouldShowCrossButtonOnIntroPopup;
        
        private readonly GameModeManager _gameModeManager;
        private readonly GameStateManager _gameStateManager;


        public DailyChallengeUtilities()
        {
            // Runs first and needs only the runtime wrapper, not the managers resolved below.
            FetchLatestRuntimes();
            
            _dailyChallengeProgressionManager = DependencyProvider.GetInstanceAsSingle<DailyChallengeProgressionManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();

            // Runs after the managers are resolved because it and the calls below use them.
            AutoClaimStickers();
            PrireBexEvents.RegisterForDayChange(OnDayChange);
            
            SendDailyChallengeStatusTracking();

            UpdateDailyChallengeUnlockLevelForPlayingUser();
            UpdateNewUserPostDailyChallengeExp();
        }

        private void OnDayChange(int dayChangeCount)
        {
            // Each new day clears the flag so the sticker intro popup may show again.
            SetStickerIntroPopupShownToday(false);
        }

        private void AutoClaimStickers()
        {
            _dailyChallengeProgressionManager.AutoClaimStickers();
        }

        public void FetchLatestRuntimes()
        {
            // The string is the default list for the "dcr" key; index 0 feeds the surfacing level,
            // 1 the extra time and 2 the cross-button setting.
            List<int> runtimeValues = RuntimeWrapper.GetRuntimeAsList<int>("dcr", "3:30:1:3");

            _levelNumberSurfacingForDailyChallenge = runtimeValues[0];
            _extraTime = runtimeValues[1];
            _shouldShowCrossButtonOnIntroPopup = runtimeValues[2];
        }

        public int GetExtraTime(bool fetchFromRuntime = false)
        {
            // With fetchFromRuntime set, the value is re-read and the cached field updated;
            // otherwise the last fetched value is returned, as in the two getters below.
            if(fetchFromRuntime)
            {
                List<int> runtimeValues = RuntimeWrapper.GetRuntimeAsList<int>("dcr", "3:30:1:3");
                _extraTime = runtimeValues[1];
            }
            return _extraTime;
        }

        public int GetLevelNumberForDailyChallengeSurfacing(bool fetchFromRuntime = false)
        {
            if(fetchFromRuntime)
            {
                List<int> runtimeValues = RuntimeWrapper.GetRuntimeAsList<int>("dcr", "3:30:1:3");
                _levelNumberSurfacingForDailyChallenge = runtimeValues[0];
            }
            return _levelNumberSurfacingForDailyChallenge;
        }

        public int GetShouldShowCrossButtonOnIntroPopup(bool fetchFromRuntime = false)
        {
            if(fetchFromRuntime)
            {
                List<int> runtimeValues = RuntimeWrapper.GetRuntimeAsList<int>("dcr", "3:30:1:3");
                _shouldShowCrossButtonOnIntroPopup = runtimeValues[2];
            }
            return _shouldShowCrossButtonOnIntroPopup;
        }

        public bool IsDailyChallengeUnlocked()
        {
            // Variant 0 of the daily_challenge experiment turns the mode off regardless of level.
            if (ExperimentWrapper.Instance.GetChosenVariant("daily_challenge") == 0)
            {
                return false;
            }
            // The comparison is strict: with unlock level 20 the mode opens once the latest normal
            // level is 21.
            return _levelManager.GetLatestLevelForNormalChallenge() > GetDailyChallengeUnlockLevel();
        }
        
        public int GetDailyChallengeUnlockLevel()
        {
            int result = _gameStateManager.GetDailyChallengeUnlockLevel();
            // -1 means no unlock level is stored yet; the experiment then picks 20 for variant 0
            // and 5 for any other, and the choice is saved so it stays fixed.
            if (result == -1)
            {
                result = ExperimentWrapper.Instance.GetChosenVariant("dc_unlock") == 0 ?
                    20 : 5;
                _gameStateManager.SetDailyChallengeUnlockLevel(result);
            }
            return result;
        }

        /// <summary>
        /// Needed for backward support and making sure for playing users daily challenge is unlocked.
        /// </summary>
        private void UpdateDailyChallengeUnlockLevelForPlayingUser()
        {
            int dailyChallengeUnlockLevel = _gameStateManager.GetDailyChallengeUnlockLevel();
            // Applies only to users who are not new and have no stored level; they are set to 20
            // before GetDailyChallengeUnlockLevel could assign a level from the experiment.
            if (dailyChallengeUnlockLevel == -1 && !_levelManager.IsNewUser())
            {
                dailyChallengeUnlockLevel = 20;
                _gameStateManager.SetDailyChallengeUnlockLevel(dailyChallengeUnlockLevel);
            }
        }

        /// <summary>
        /// in this exp new user gets time based loss and existing user gets game end loss, in initial variant both gets game end loss
        /// </summary>
        private void UpdateNewUserPostDailyChallengeExp()
        {
            // Written once: new users store 1 and others 0, and a stored value is not changed
            // here.
            if (_gameStateManager.GetIsNewUserForDailyChallengeTimerExp() == -1)
            {
                if (_levelManager.IsNewUser())
                {
                    _gameStateManager.SetIsNewUserForDailyChallengeTimerExp(1);
                }
                else
                {
                    _gameStateManager.SetIsNewUserForDailyChallengeTimerExp(0);
                }
            }
        }

        public bool TryShowDailyChallengeIntroPopup()
        {
            // All four must hold: never opened, fewer than 5 shows, content left, and mode
            // unlocked. The count rises with each show, so the popup appears at most 5 times.
            if (_dailyChallengeProgressionManager.GetDailyChallengeFirstOpened() == 0 
                && _dailyChallengeProgressionManager.GetDailyChallengeIntroPopupShowCount() < 5 
                && !DidReachEndOfContent() 
                && IsDailyChallengeUnlocked())
            {
                PSScreenManager.ShowPopup<DailyChallengeIntroPopup>(IntroType.Intro, "dc_unlock", "sagamap", false, null);
                _dailyChallengeProgressionManager.IncDailyChallengeIntroPopupShowCount();
                return true;
            }
            return false;
        }

        public void TryShowDailyChallengeHowToPlayPopup()
        {
            // Skipped only at the last week on day 7 or later; the stored flag then limits the
            // popup to one showing.
            if (_levelManager.GetLatestGroup() < _levelManager.GetTotalGroups() || _levelManager.GetLatestLevel() < 7)
            {
                if (!_dailyChallengeProgressionManager.GetDailyChallengeHowToPlayShow())
                {
                    PSScreenManager.ShowPopup<DailyChallengeHowToPlayPopup>();
                    _dailyChallengeProgressionManager.SetDailyChallengeHowToPlayShow(true);
                }
            }
        }

        public void SetStickerCollected(int groupNumber, int levenNumber)
        {
            _dailyChallengeProgressionManager.SetStickerCollected(groupNumber, levenNumber);
        }
        
        public bool GetStickerCollected(int groupNumber, int levelNumber)
        {
            return _dailyChallengeProgressionManager.GetStickerCollected(groupNumber, levelNumber);
        }

        public int GetTotalLevelsClearedForWeek(int weekNum)
        {
            return _dailyChallengeProgressionManager.GetTotalLevelsClearedForWeek(weekNum);
        }
        
        public int GetTotalSticketsCollectedForWeek(int weekNum)
        {
            return _dailyChallengeProgressionManager.GetTotalSticketsCollectedForWeek(weekNum);
        }

        public async void OpenDailyChallengeDirectFlow(string source)
        {
            _gameModeManager.ChangeGameMode(GameplayModes.DailyChallenge);
            // The first open, or a pending challenge for today with content left, heads toward
            // play; anything else shows the daily challenge screen.
            int contentLatestWeek = _levelManager.GetLatestGroup();
            //User open daily challenge first time or user have not played todays daily challenge level or reached end of content
            if (_dailyChallengeProgressionManager.GetDailyChallengeFirstOpened() == 0 ||
                (_levelManager.GetIsTodaysDailyChallengeCompleted() == false && !DidReachEndOfContent()))
            {
                SetDailyChallengeFirstOpened();
                _levelManager.SetCurrentGroup(contentLatestWeek);
                _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
                // Play starts directly only when the latest week needs no download; otherwise the
                // daily challenge screen opens.
                if (!await DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>().DoesContentRequireDownload(contentLatestWeek))
                {
                    PSScreenManager.ShowScreenWithTransition<GameplayScreen>(source, GameplayModes.DailyChallenge);
                }
                else
                {
                    PSScreenManager.ShowScreenWithTransition<DailyChallengeScreen>(source);    
                }   
            }
            else
            {
                // Both paths point the level manager at the latest week and day before a screen
                // opens.
                _levelManager.SetCurrentGroup(contentLatestWeek);
                _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
                PSScreenManager.ShowScreenWithTransition<DailyChallengeScreen>(source);
            }
        }

        private void SetDailyChallengeFirstOpened()
        {
            _dailyChallengeProgressionManager.SetDailyChallengeFirstOpened();
            // The status event is sent again after the first-open mark is stored.
            SendDailyChallengeStatusTracking();
        }

        public void SetLastDailyChallengePlayed()
        {
            if (_gameModeManager.GetGameMode() == GameplayModes.DailyChallenge)
            {
                // Recorded only in daily challenge mode, as the day count between timestamp 0 and
                // now.
                _dailyChallengeProgressionManager.SetLastDailyChallengePlayed((int)PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), 0L, true));
            }
        }

        public bool GetIsDailyChallengePlayedToday()
        {
            // Compares the same day count with the stored one, so it is true only on the day it
            // was recorded.
            return ((int)PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), 0L, true)
                    == _dailyChallengeProgressionManager.GetLastDailyChallengePlayed());
        }

        public bool DidReachEndOfContent()
        {
            // True past the last week, or when today's challenge is done on day 7 of the last
            // week; with 10 weeks, latest week 10 with day 7 completed gives true, and week 11
            // gives true by itself.
            return _levelManager.GetLatestGroupForDailyChallenge() > _levelManager.GetTotalGroupsForDailyChallenge() ||
                   (_levelManager.GetIsTodaysDailyChallengeCompleted() &&
                    _levelManager.GetLatestGroupForDailyChallenge() == _levelManager.GetTotalGroupsForDailyChallenge() &&
                    _levelManager.GetLatestLevelForDailyChallenge() == 7);
        }

        public bool GetStickerIntroPopupShownToday()
        {
            return _dailyChallengeProgressionManager.GetDailyChallengeStickerPopupShownToday();
        }

        public long GetDailyChallengeFirstOpened()
        {
            return _dailyChallengeProgressionManager.GetDailyChallengeFirstOpened();
        }
        
        public void SetStickerIntroPopupShownToday(bool stickerIntroPopupShownToday)
        {
            _dailyChallengeProgressionManager.SetDailyChallengeStickerPopupShownToday(stickerIntroPopupShownToday);
        }

        public bool GetDailyChallengeIntroPopupOnLevelOutroShown()
        {
            return _dailyChallengeProgressionManager.GetDailyChallengeIntroPopupOnLevelOutroShown();
        }

        public void SetDailyChallengeIntroPopupOnLevelOutroShown(bool val)
        {
            _dailyChallengeProgressionManager.SetDailyChallengeIntroPopupOnLevelOutroShown(val);
        }

        public void SendDailyChallengeStatusTracking()
        {
            int contentLatestWeek = _levelManager.GetLatestGroupForDailyChallenge();
            int contentLatestLevel = _levelManager.GetLatestLevelForDailyChallenge();
            string packStatus = "";
            // One digit per day: 1 won, 2 the latest day, 0 an earlier unwon day, 3 a later day,
            // with a win taking priority; with latest day 4 and days 1 and 2 won this builds
            // 1_1_0_2_3_3_3.
            for (int i = 1; i <= 7; ++i)
            {
                if (_dailyChallengeProgressionManager.IsLevelWon(contentLatestWeek, i))
                {
                    packStatus += "1";//win
                }
                else if (i == contentLatestLevel)
                {
                    packStatus += "2";//active
                }
                else if (i < contentLatestLevel)
                {
                    packStatus += "0";//played
                }
                else
                {
                    packStatus += "3";//locked
                }
                packStatus += "_";
            }
            // Drops the underscore appended after day 7.
            packStatus = packStatus.Remove(packStatus.Length - 1, 1);
            
            Track.TrackCounter("daily_challenge", 
                TrackingUtils.GetPackId(), 
                TrackingUtils.GetPuzzleId(), 
                "dp_status", 
                PSUtil.GetTimeRemainingForDayComplete().ToString(),
                packStatus,
                TrackingUtils.GetLatestWeekAndLevelForDailyChallenge());
        }

        public void Dispose()
        {
            // Undoes the day change registration from the constructor.
            PrireBexEvents.UnregisterFromDayChange(OnDayChange);
        }
    }
}
