/*
 * Picks at most one popup to show after a level ends, then advances the level outro state machine.
 * TriggerAutoPopup checks candidates in a fixed priority order: bonus-level mode or bonus-level
 * eligibility skips all popups; otherwise it tries the daily challenge unlock intro, then rate-us,
 * then login, then the next-sticker intro, and completes immediately if none applies. Each popup
 * it shows receives TriggerAutoPopupSurfacingComplete as its callback, so the state machine
 * advances only when that popup finishes. The constructor resolves shared singletons and creates
 * two surfacing managers, and Dispose releases only those two.
 */
using System;
using Data.Download;
using ObsaRio.DependencyManagement;
using TripleRoyale.DailyChallenge.Popups;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard;
using TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine;
using Managers;
using TripleRoyale.Popup.Login;
using TripleRoyale.Popup.RateUs;

namespace TripleRoyale.Popup.LevelOutro
{
    public class LevelCompleteAutoPopupManager : IDisposable
    {
        private readonly RateUsPopupSurfaceManager _rateUsPopupSurfaceManager;
        private readonly LoginPopupSurfacingManager _loginPopupSurfacingManager;
        private readonly BaseLevelCompletePopup _levelCompletePopup;
        private readonly GameModeManager _gameModeManager;
        private readonly LevelManager _levelManager;
        private readonly DailyChallengeUtilities _dailyChallengeUtilities;
        private readonly DailyChallengeContentDownloader _dailyChallengeContentDownloader;

        /// <summary>
        /// The popup is the one dependency passed in: it answers whether the level was won and
        /// receives the completion transition.
        /// </summary>
        public LevelCompleteAutoPopupManager(BaseLevelCompletePopup levelCompletePopup)
        {
            _dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            _dailyChallengeContentDownloader = DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
            _levelCompletePopup = levelCompletePopup;
            _rateUsPopupSurfaceManager = new RateUsPopupSurfaceManager();
            _loginPopupSurfacingManager = new LoginPopupSurfacingManager();
        }

        /// <summary>
        /// Callers cannot await this method. Control returns to them at the first await, and the
        /// rest of the checks run after DoesContentRequireDownload completes.
        /// </summary>
        public async void TriggerAutoPopup()
        {
            // Bonus-level play skips every popup and advances the outro straight away.
            if (_gameModeManager.GetGameMode() == GameplayModes.BonusLevel)
            {
                TriggerAutoPopupSurfacingComplete();
                return;
            }

            if (_levelCompletePopup.IsLevelEligibleToSurfaceBonusLevel())
            {
                TriggerAutoPopupSurfacingComplete();
                return;
            }

            // The download check runs before any popup is chosen. Both daily challenge popups
            // below require that the latest group's content needs no download.
            var latestGroupForDailyChallenge = _levelManager.GetLatestGroupForDailyChallenge();
            var doesContentRequireDownload = await _dailyChallengeContentDownloader.DoesContentRequireDownload(latestGroupForDailyChallenge);

            if (ShouldShowDailyChallengePopup() && !doesContentRequireDownload)
            {
                var dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
                PSScreenManager.ShowPopup<DailyChallengeIntroPopup>(IntroType.Intro,
                    "dc_unlock",
                    "puzzle",
                    true,
                    new Action(TriggerAutoPopupSurfacingComplete));
                // Setting this flag after showing the intro makes ShouldShowDailyChallengePopup
                // false from then on, so the intro appears once.
                dailyChallengeUtilities.SetDailyChallengeIntroPopupOnLevelOutroShown(true);
                return;
            }

            if (ShouldShowRateUsPopup())
            {
                // The rate-us popup is checked only when the daily challenge intro was not shown,
                // because each branch returns after showing its popup.
                PSScreenManager.ShowPopup<RateUsPopup>("level_outro", new Action(TriggerAutoPopupSurfacingComplete));
                return;
            }

            if (IsLoginPopupEligible())
            {
                PSScreenManager.ShowPopup<LoginPopup>("outro", new Action(TriggerAutoPopupSurfacingComplete));
                return;
            }

            if (ShouldShowDailyChallengeNextStickerPopup() && !doesContentRequireDownload)
            {
                PSScreenManager.ShowPopup<DailyChallengeIntroPopup>(IntroType.NextStickerOnOutro,
                    "next_sticker",
                    "daily_challenge",
                    false,
                    new Action(TriggerAutoPopupSurfacingComplete));
                // Marks the sticker intro as shown today. ShouldShowDailyChallengeNextStickerPopup
                // checks this, so the popup appears at most once per day.
                _dailyChallengeUtilities.SetStickerIntroPopupShownToday(true);
                return;
            }

            // Reached when no popup qualified, so the outro still advances.
            TriggerAutoPopupSurfacingComplete();
        }

        /// <summary>
        /// Reads the "dcr" runtime value as a colon-separated int list and takes index 3 as the
        /// minimum number of levels won this session. If the list has fewer than four entries, it
        /// parses the same field from the default string: "3:30:1:3" splits to 3, 30, 1, 3, giving
        /// a threshold of 3.
        /// </summary>
        private bool ShouldShowDailyChallengeNextStickerPopup()
        {
            var nextStickerRuntime = RuntimeWrapper.GetRuntimeAsList<int>("dcr", "3:30:1:3");
            var nextStickerRuntimeLevelCount = 0;
            if (nextStickerRuntime.Count > 3)
            {
                nextStickerRuntimeLevelCount = nextStickerRuntime[3];
            }
            else
            {
                var nextStickerRuntimeSplit = "3:30:1:3".Split(':');
                nextStickerRuntimeLevelCount = int.Parse(nextStickerRuntimeSplit[3]);
            }
            
            // All conditions must hold: normal gameplay, a won level, a non-zero "daily_challenge"
            // variant, a non-zero first-opened value, no daily challenge played today, enough wins
            // this session, not the last level of a chapter, no sticker intro shown today, content
            // not exhausted, and an internet connection.
            return _gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay && _levelCompletePopup.HasLevelWon()
                                                                                && ExperimentWrapper.Instance.GetChosenVariant("daily_challenge") != 0
                                                                                && _dailyChallengeUtilities.GetDailyChallengeFirstOpened() != 0
                                                                                && !_dailyChallengeUtilities.GetIsDailyChallengePlayedToday()
                                                                                && _levelManager.GetLevelsWonInCurrentSession() >=
                                                                                nextStickerRuntimeLevelCount
                                                                                && !_levelManager
                                                                                    .IsLevelLastLevelOfChapter(
                                                                                        _levelManager
                                                                                            .GetCurrentLevel())
                                                                                && !_dailyChallengeUtilities
                                                                                    .GetStickerIntroPopupShownToday()
                                                                                && !_dailyChallengeUtilities
                                                                                    .DidReachEndOfContent()
                                                                                && ConnectionWrapper
                                                                                    .IsInternetConnected();
        }

        /// <summary>
        /// Shared completion path: every popup callback and every skip branch sends the
        /// AutoPopupSurfacingComplete transition through the popup.
        /// </summary>
        private void TriggerAutoPopupSurfacingComplete()
        {
            _levelCompletePopup.RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.AutoPopupSurfacingComplete);
        }

        private bool ShouldShowRateUsPopup()
        {
            // Rate-us, login and both daily challenge checks all require a won level, so a lost
            // level always falls through to immediate completion.
            return _rateUsPopupSurfaceManager.ShouldShowRateUsPopup() && _levelCompletePopup.HasLevelWon();
        }

        /// <summary>
        /// Unlike the sticker check, this needs the daily challenge to be unlocked, and it stays
        /// false after the intro has been shown once on a level outro.
        /// </summary>
        private bool ShouldShowDailyChallengePopup()
        {
            return _levelCompletePopup.HasLevelWon() && _gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay &&
                   ExperimentWrapper.Instance
                       .GetChosenVariant("daily_challenge") != 0
                   && _dailyChallengeUtilities.IsDailyChallengeUnlocked()
                   && !_dailyChallengeUtilities
                       .GetDailyChallengeIntroPopupOnLevelOutroShown()
                   && ConnectionWrapper
                       .IsInternetConnected();
        }

        private bool IsLoginPopupEligible()
        {
            return _levelCompletePopup.HasLevelWon() && _loginPopupSurfacingManager.IsLoginPopupEligible();
        }

        /// <summary>
        /// Disposes only the two managers this class created; the singletons from
        /// DependencyProvider are left alone.
        /// </summary>
        public void Dispose()
        {
            _rateUsPopupSurfaceManager.Dispose();
            _loginPopupSurfacingManager.Dispose();
        }
    }
}
