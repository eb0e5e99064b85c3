/*
 * Keeps static per-level tracking state and builds the text fields sent with analytics counters.
 * Setter methods named Reset store the current pack, puzzle, seed, attempt, cleared flag and
 * difficulty preset. Getters either join those values with underscores or read live values from
 * singletons resolved through DependencyProvider, such as the game-mode, level, tile and power-up
 * managers. Many getters branch on the game mode and return daily-challenge or bonus-level values
 * instead of pack and puzzle ids. SendDebugTracking and FirePowerUpInventoryTracking pass the
 * built strings to Track.TrackCounter, so the setters have to run when a level starts, or the
 * previous level's values go out.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.BonusLevels;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard;
using TripleRoyale.Powerup;
using TripleRoyale.Tile;
using UnityEngine;

namespace Core
{
    public static class TrackingUtils
    {
        /// <summary>
        /// These fields are shared by every caller for the life of the process. The ints start at 0
        /// and _goldenTileEventNum starts at null until their setters run.
        /// </summary>
        private static int _puzzleId = 0;
        private static int _packId = 0;
        private static int _seedId = 0;
        private static int _attemptNumber;
        private static bool _levelClearedStatus = false;
        private static string _goldenTileEventNum;
        private static int _difficultyPreset = 0;

        /// <summary>
        /// Despite the parameter names, the level goes to _puzzleId and the chapter goes to
        /// _packId; GetPackPuzzleId later joins them in pack_puzzle order.
        /// </summary>
        public static void ResetCurrentLevelAndChapter(int getCurrentLevel, int getCurrentChapter)
        {
            _puzzleId = getCurrentLevel;
            _packId = getCurrentChapter;
        }

        public static void ResetChosenSeed(int getSelectedLevelChosenSeed)
        {
            _seedId = getSelectedLevelChosenSeed;
        }

        public static int GetCurrentLevelSeed()
        {
            return _seedId;
        }

        public static void ResetAttemptNumberForLevel(int attemptNumber)
        {
            _attemptNumber = attemptNumber;
        }

        public static void ResetPuzzleClearedStatus(bool status)
        {
            _levelClearedStatus = status;
        }
        
        public static void ResetDifficultyPreset(int chosenDifficultyPresetForCurrentLevel)
        {
            _difficultyPreset = chosenDifficultyPresetForCurrentLevel;
        }

        public static long GetCurrentDownloadSizeInMb()
        {
            return 0;
        }

        public static string GetCurrentScreen()
        {
            // Only the topmost tweened screen is matched. Any screen type not listed, including
            // null, falls to the default and yields an empty string.
            var currentMostTweenedScreen = PSScreenManager.GetTopMostTweenedScreen();
            switch (currentMostTweenedScreen)
            {
                case GameplayScreen:
                    return "puzzle";

                case TripleRoyale.Sagamap.SagamapScreen:
                    return "sagamap";

                case TripleRoyale.HomeScreen.HomeScreen:
                    return "home";

                default:
                    return string.Empty;
            }
        }

        public static string GetPackPuzzleId()
        {
            var gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            // Daily challenge reports the current group_level, and bonus level reports only the
            // latest bonus level number. Every other mode reports the stored pack and puzzle; for
            // example, pack 3 and puzzle 12 give "3_12".
            if(gameModeManager.GetGameMode() == GameplayModes.DailyChallenge)
            {
               return GetCurrentWeekAndLevelForDailyChallenge();
            }else if (gameModeManager.GetGameMode() == GameplayModes.BonusLevel)
            {
                return DependencyProvider.GetInstanceAsSingle<BonusLevelUtilities>().GetLatestLevel().ToString();
            }else
            {
                return _packId + "_" + _puzzleId;
            }
        }
        
        public static string GetSeedIdAttemptNumber()
        {
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            // Joins five fields with underscores: seed, attempt, content id, a fixed 0 and the
            // difficulty preset. For example, seed 7, attempt 2, content id 15 and preset 1 give
            // "7_2_15_0_1".
            return _seedId + "_" + _attemptNumber + "_" + gameStateManager.GetCurrentContentId() + "_" + 0 + "_" + _difficultyPreset.ToString();//Last(0) is for the order id. It's hardcoded for standard gameplay
        }

        public static string GetNumberOfTileLeftInLevel()
        {
            // TryGet lets this return an empty string when no TileRegistry is registered, rather
            // than resolving one.
            if (DependencyProvider.TryGetInstanceAsSingle<TileRegistry>(out var tileRegistry))
            {
                return tileRegistry.GetPlayAreaTiles().Count.ToString();
            }

            return "";
        }

        public static string GetClearsForLevel()
        {
            var gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            // The LevelManager lookup gates all three branches, so the result is empty if
            // LevelManager isn't registered, even in daily-challenge mode. In daily challenge the
            // result is active or lapsed rather than a clear count.
            if (DependencyProvider.TryGetInstanceAsSingle<LevelManager>(out var levelManager))
            {
                if(gameModeManager.GetGameMode() == GameplayModes.DailyChallenge)
                {
                   return GetDailyChallengeActiveOrLapsed();
                }else if (gameModeManager.GetGameMode() == GameplayModes.BonusLevel)
                {
                    return string.Empty;
                }else
                {
                    return levelManager.GetLevelClearsForLevel(levelManager.GetCurrentGroup(), levelManager.GetCurrentLevel()).ToString();
                }
            }
            
            return "";
        }

        public static string GetPuzzleClearedStatus()
        {
            // In daily challenge the stored flag is ignored, and the value is "active" or "lapsed"
            // rather than a cleared status.
            if (DependencyProvider.GetInstanceAsSingle<GameModeManager>().GetGameMode() == GameplayModes.DailyChallenge)
            {
                return GetDailyChallengeActiveOrLapsed();
            }
            if(!_levelClearedStatus)
                return "not_cleared";
            return "cleared";
        }

        public static string GetPackId()
        {
            // Concatenating with "" turns the stored int into its decimal text; it is "0" before
            // any ResetCurrentLevelAndChapter call.
            return "" + _packId;
        }

        public static string GetPuzzleId()
        {
            return "" + _puzzleId;
        }

        public static string GetTileFrequencyInPlayArea()
        {
            string valueToTrack = "";
            TileRegistry tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();

            // Counts tiles per type across the play area and emits type_count_ pairs with a
            // trailing underscore. For example, two tiles of type A and one of type B give
            // "A_2_B_1_". Pairs appear in the dictionary's enumeration order, and an empty play
            // area gives an empty string.
            Dictionary<Tiletype, int> tileTypesFrequency = new();
            foreach (var tileType in tileRegistry.GetPlayAreaTiles()
                         .Select(tile => tile.TileModel.Tiletype)) {
                if (!tileTypesFrequency.ContainsKey(tileType))
                    tileTypesFrequency.Add(tileType, 1);
                else
                    tileTypesFrequency[tileType]++;
            }

            foreach (var (tileType, count) in tileTypesFrequency)
            {
                valueToTrack = valueToTrack + tileType + "_" + count + "_";
            }
            return valueToTrack;
        }

        public static string GetPowerUpsUsedInLevel()
        {
            var powerUpManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
            // Reports the counts used this level for undo, shuffle and wand, always in that order,
            // for example "1_0_2".
            return powerUpManager.UndoUsedCount + "_" + powerUpManager.ShuffleUsedCount + "_" + powerUpManager.WandUsedCount;
        }
    
        public static int GetPowerUpsSumInInventory()
        {
            var powerUpManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
            // Gives one total across the three power-up types, so the per-type split is lost: 2
            // undo, 1 shuffle and 0 wand report 3, as do 0, 0 and 3.
            return powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Undo) + powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Shuffle) + powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Wand);
        }

        public static string GetNumberOfTilesInTileRackOfType(Tiletype tileType)
        {
            if (DependencyProvider.TryGetInstanceAsSingle<TileRegistry>(out var tileRegistry))
            {
                // Counts rack tiles whose Tiletype equals the argument. The result is "0" when
                // none match and empty when no TileRegistry is registered.
                return tileRegistry.GetTilesOfTileRack().Count(tile => tile.Tiletype == tileType).ToString();
            }
            return "";
        }

        public static string GetNumberOfTilesInTileRack()
        {
            if (DependencyProvider.TryGetInstanceAsSingle<TileRegistry>(out var tileRegistry))
            {
                return tileRegistry.GetTilesOfTileRack().Count.ToString();
            }
            return "";
        }


        public static string GetDailyChallengeStatus()
        {
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            var dcUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            // The locked check comes first, so a locked daily challenge reports "locked" even if
            // today's completion flag is set.
            if(!dcUtilities.IsDailyChallengeUnlocked())
            {
                return "locked";
            }else
            {
                if(!levelManager.GetIsTodaysDailyChallengeCompleted())
                {
                    return "unlocked";
                }else
                {
                    return "completed";
                }
            }
        }

        public static string GetDailyChallengePuzzleStatus()
        {
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            if(levelManager.GetIsTodaysDailyChallengeCompleted())
            {
                return "cleared";
            }else
            {
                return "not_cleared";
            }
        }

        public static string GetTimeRemainingForDailyChallenge()
        {
            var gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            // Time is reported only in daily-challenge or bonus mode, and only when the topmost
            // tweened screen is a GameplayScreen; otherwise the result is empty.
            if(gameModeManager.GetGameMode() == GameplayModes.DailyChallenge || gameModeManager.GetGameMode() == GameplayModes.BonusLevel)
            {
                if(PSScreenManager.GetTopMostTweenedScreen() is GameplayScreen gameplayScreen)
                {
                    return gameplayScreen.GetTimeRemaining().ToString();
                }
            }
            return "";
        }

        public static string GetPuzzleKingdomTracking()
        {
            var gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            switch(gameModeManager.GetGameMode())
            {
                case GameplayModes.DailyChallenge:
                    return "dp";

                case GameplayModes.BonusLevel:
                    return "bonus_level";

                default:
                    return "puzzle";
            }
        }

        public static string GetAdType()
        {
            var gameAdsManager = DependencyProvider.GetInstanceAsSingle<Ads.GameAdsManager>();
            // Reports the free-ad constant when no provider can show a rewarded ad, and the
            // actual-ad constant when either Admon or SYTEZO can.
            return !gameAdsManager.IsRewardedAdEligible() ? Constants.TRACK_FREE_AD : Constants.TRACK_ACTUAL_AD;
        }

        /// <summary>
        /// Uses the latest daily-challenge group and level, while
        /// GetCurrentWeekAndLevelForDailyChallenge below uses the current ones in the same
        /// group_level form.
        /// </summary>
        public static string GetLatestWeekAndLevelForDailyChallenge()
        {
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            return levelManager.GetLatestGroupForDailyChallenge().ToString() + "_" + levelManager.GetLatestLevelForDailyChallenge().ToString();
        }

        public static string GetCurrentWeekAndLevelForDailyChallenge()
        {
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            return levelManager.GetCurrentGroup().ToString() + "_" + levelManager.GetCurrentLevel().ToString();
        }

        public static void SendDebugTracking(string trackO, string trackF = "", string trackP = "", string trackC = "")
        {
            // Null or empty pack and seed fields are filled from current state, so callers that
            // pass explicit ids keep them. trackO and trackF go through unchanged, and the
            // remaining five counter fields are always empty.
            trackP = string.IsNullOrEmpty(trackP) ? GetPackPuzzleId() : trackP;
            trackC = string.IsNullOrEmpty(trackC) ? GetSeedIdAttemptNumber() : trackC;
            Track.TrackCounter("debug", trackP, trackC, trackO, trackF, "", "", "", "", "");
        }

        public static void FirePerSessionTrackings()
        {
            // Fires only the power-up inventory counters.
            FirePowerUpInventoryTracking();
        }
        
        private static void FirePowerUpInventoryTracking()
        {
            // Reads counts from InventoryDataManager, not from the PowerUpManager that
            // GetPowerUpsSumInInventory uses. Each power-up is sent as its own counter, carrying
            // its count and the pack_puzzle id.
            var inventoryDataManager = DependencyProvider.GetInstanceAsSingle<InventoryDataManager>();
            Track.TrackCounter("inventory", "powerups", "wallet", "undo", inventoryDataManager.GetInventoryCountForPowerUp(PowerUpType.Undo).ToString(), "", GetPackPuzzleId(), "", "", "");
            Track.TrackCounter("inventory", "powerups", "wallet", "shuffle", inventoryDataManager.GetInventoryCountForPowerUp(PowerUpType.Shuffle).ToString(), "", GetPackPuzzleId(), "", "", "");
            Track.TrackCounter("inventory", "powerups", "wallet", "wand", inventoryDataManager.GetInventoryCountForPowerUp(PowerUpType.Wand).ToString(), "", GetPackPuzzleId(), "", "", "");
        }

        public static string GetDailyChallengeActiveOrLapsed()
        {
            var levelmanager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            var gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            if(gameModeManager.GetGameMode() == GameplayModes.DailyChallenge)
            {
               // The result is "active" only when both the current group and the current level
               // equal the latest ones. Any mismatch, such as current level 4 against latest level
               // 5 in the same group, gives "lapsed". Outside daily challenge the result is empty.
               if(levelmanager.GetCurrentGroup() == levelmanager.GetLatestGroup() && levelmanager.GetCurrentLevel() == levelmanager.GetLatestLevel())
               {
                    return "active";
               }else 
               {
                    return "lapsed";
               }
            }else
            {
                return "";
            }
        }

        public static void SetGoldenTileEventNum(int goldenTileEventNum)
        {
            // The number is converted to text when it is set, so 3 is stored as "3" and each read
            // returns the stored string.
            _goldenTileEventNum = goldenTileEventNum.ToString();
        }

        public static string GetGoldenTileEventNum()
        {
            return _goldenTileEventNum;
        }
    }
}
