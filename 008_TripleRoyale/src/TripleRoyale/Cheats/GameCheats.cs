/*
 * Debug panel whose public methods are wired to UI buttons for changing time, levels, difficulty,
 * sync and power-ups. It shares TimeManager's local-time flag with the time controls: the button
 * label and the hour/minute inputs follow that flag, and the displayed clock refreshes every
 * second. JumpToLevel stores the entered seed and difficulty in PlayerPrefs under the public keys
 * before opening the level. Several actions first hide the popups on the top gameplay screen so
 * that the board change or forced win is not hidden under a dialog.
 */
using ObsaRio.DependencyManagement;
using WELREREN;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment;
using UnityEngine;
using Managers;
using TripleRoyale.GameBoard;
using common_infra.Unity.UI.ScreenManager.Engine;
using TripleRoyale.LevelEditor;
using TripleRoyale.Powerup;

namespace TripleRoyale.Cheats
{
    public class GameCheats : MonoBehaviour
    {
        [SerializeField] private TMP_InputField sameSymbolAffinityInput;
        [SerializeField] private TMP_InputField windowSizeInput;
        [SerializeField] private TMP_InputField levelToJumpTo;
        [SerializeField] private TMP_InputField seedInformation;
        [SerializeField] private TMP_InputField difficultyInformation;
        [SerializeField] private WELRERENToggle useSymbolsFromConfig;
        [SerializeField] private TMP_InputField weekNumberInput;
        [SerializeField] private TMP_InputField levelNumberInput;
        [SerializeField] private TMP_Text deviceTimeButtonText;
        [SerializeField] private GameObject timeInputHolder;

        [SerializeField] private TMP_InputField hoursValue;
        [SerializeField] private TMP_InputField minutesValue;
        
        [SerializeField] private WELRERENText timeValue;

        /// <summary>
        /// The label names the action the button will take next, so "Use Device Time" is shown
        /// while server time is in use.
        /// </summary>
        private const string USE_DEVICE_TIME = "Use Device Time";
        private const string USE_SERVER_TIME = "Use Server Time";
        /// <summary>
        /// PlayerPrefs keys written by JumpToLevel for the chosen seed and difficulty preset.
        /// </summary>
        public const string PLAYER_PREF_SEED_CHOSEN = "Cheat_Seed";
        public const string PLAYER_PREF_DIFF_CHOSEN = "Diff_Seed";

        /// <summary>
        /// Sets up the device-time label and offset inputs only when server time is in use, and
        /// seeds the symbols toggle from the difficulty manager's current setting.
        /// </summary>
        private void Start()
        {
            if (!TimeManager.Instance.GetUseLocalTime())
            {
                deviceTimeButtonText.SetText(USE_DEVICE_TIME);
                timeInputHolder.SetActive(true);
            }
            
            TimeManager.Instance.RegisterForSecondComplete(RefreshCurrentTime);
            
            var diffManager = DependencyProvider.GetInstanceAsSingle<LevelDifficultyConfigManager>();
            useSymbolsFromConfig.Initialise(diffManager.UseSymbolsFromConfig, null);
        }

        /// <summary>
        /// Removes the per-second handler so TimeManager stops calling into a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            TimeManager.Instance.UnregisterFromSecondComplete(RefreshCurrentTime);
        }

        /// <summary>
        /// Flips the local-time flag: switching to device time passes 1, hides the offset inputs
        /// and pushes the current local timestamp; switching back passes 0 and shows the inputs
        /// again.
        /// </summary>
        public void ActivateDeviceTimeCheat()
        {
            if (!TimeManager.Instance.GetUseLocalTime())
            {
                TimeManager.Instance.UpdateUseLocalTime(1);
                timeInputHolder.SetActive(false);
                deviceTimeButtonText.SetText(USE_SERVER_TIME);
                TimeManager.Instance.UpdateTime(PSUtil.GetCurrentLocalTimestamp(), false);
            }
            else
            {
                TimeManager.Instance.UpdateUseLocalTime(0);
                deviceTimeButtonText.SetText(USE_DEVICE_TIME);
                timeInputHolder.SetActive(true);
            }
            
            RefreshCurrentTime();
        }

        /// <summary>
        /// A field that fails to parse counts as 0, so an empty minutes box adds whole hours only;
        /// negative entries move time backwards.
        /// </summary>
        public void AddHours()
        {
            int.TryParse(hoursValue.text, out int hours);
            int.TryParse(minutesValue.text, out int minutes);
            
            Debug.Log("adding hours " + hours + " " + minutes);
            var addedTimestamp = PSUtil.GetCurrentTimestamp() + (hours * PSUtil.SECOND_IN_HOUR) +  (minutes * PSUtil.MINUTE_IN_SECONDS);
            TimeManager.Instance.UpdateTime(addedTimestamp, true);
            RefreshCurrentTime();
        }

        /// <summary>
        /// Does nothing when the top screen is not a GameplayScreen; otherwise forces the state
        /// machine into the GameWin transition.
        /// </summary>
        public void AutoCompleteLevel()
        {
            CloseAllPopups();
            var gameBoardScreen = PSScreenManager.GetTopMostTweenedScreen() as GameplayScreen;
            if (gameBoardScreen != null)
            {
                gameBoardScreen.RaiseStateMachineTransition(Transitions.GameWin, "");
            }
        }

        /// <summary>
        /// Requests a forced sync from the experiment, runtime and game data layers in that order.
        /// </summary>
        public void ForceSync()
        {
            CloseAllPopups();
            ExperimentWrapper.Instance.SyncToServer(true);
            RuntimeWrapper.Instance.SyncToServer(true);
            Data.Game.Instance.SyncToServer(true);
        }

        /// <summary>
        /// Stops silently if the level number does not parse; the seed is saved only when it
        /// parses.
        /// </summary>
        public void JumpToLevel()
        {
            if (!int.TryParse(levelToJumpTo.text, out int levelNumber))
                return;

            // Save entered seed
            if(int.TryParse(seedInformation.text, out int seed))
            {
                PlayerPrefs.SetInt(PLAYER_PREF_SEED_CHOSEN, seed);
                PlayerPrefs.Save();
            }

            // Save and apply entered difficulty
            if(int.TryParse(difficultyInformation.text, out int diff) &&
                diff >= 0 && diff < 6)
            {
                var diffManager = DependencyProvider.GetInstanceAsSingle<LevelDifficultyConfigManager>();
                diffManager.UpdateChosenPreset(diff, useSymbolsFromConfig.Value);
                PlayerPrefs.SetInt(PLAYER_PREF_DIFF_CHOSEN, diff);
                PlayerPrefs.Save();
            }

            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            levelManager.GameCheatLevelToJump(levelNumber);
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>(string.Empty,
                GameplayModes.NormalGamePlay);
        }

        /// <summary>
        /// Both fields must parse, otherwise nothing happens and open popups stay visible.
        /// </summary>
        public void ReloadLevelWithNewConfigs()
        {
            bool isWindowSizeValid = int.TryParse(windowSizeInput.text, out int windowSizeResult);
            bool isAffinityValid = int.TryParse(sameSymbolAffinityInput.text, out int symbolAffinityResult);

            if (isWindowSizeValid && isAffinityValid)
            {
                CloseAllPopups();
                
                DependencyProvider.GetInstanceAsSingle<TileRegistry>()
                    .ShuffleTilesForGameCheats(windowSizeResult, symbolAffinityResult);
            }
        }

        /// <summary>
        /// Iterates a copy of Popups so the loop is not affected if hiding a popup changes the
        /// screen's collection.
        /// </summary>
        private static void CloseAllPopups()
        {
            var gameBoardScreen = PSScreenManager.GetTopMostTweenedScreen() as GameplayScreen;
            if (gameBoardScreen != null)
            {
                var popups = new List<PopupScreen>(gameBoardScreen.Popups);
                foreach (var popupScreen in popups)
                {
                    popupScreen.CheckHide();
                }
            }
        }

        /// <summary>
        /// The game mode is switched before the week and level fields are parsed, and int.Parse
        /// throws on text that is not a number.
        /// </summary>
        public void LoadAndPlayDailyChallenge()
        {
            var gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();

            gameModeManager.ChangeGameMode(GameplayModes.DailyChallenge);
            levelManager.SetCurrentGroup(int.Parse(weekNumberInput.text));
            levelManager.SetSelectedLevelIndex(int.Parse(levelNumberInput.text));

            PSScreenManager.ShowScreenWithTransition<GameplayScreen>(string.Empty,
                GameplayModes.DailyChallenge);
        }

        public void OpenLevelEditor()
        {
            PSScreenManager.ShowScreen<LevelEditorScreen>();
        }
        
        /// <summary>
        /// For each of the three power-up types, calls TryDeductPowerUp once per unit of the count
        /// read first; a count of 3 runs the loop for 3, 2 and 1, then stops.
        /// </summary>
        public void PowerupCountToOne()
        {
            var powerupManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
            int inventoryCount = powerupManager.GetInventoryCountForPowerUp(PowerUpType.Undo);
            while (inventoryCount-- > 0)
            {
                powerupManager.TryDeductPowerUp(PowerUpType.Undo);
            }

            inventoryCount = powerupManager.GetInventoryCountForPowerUp(PowerUpType.Shuffle);
            while (inventoryCount-- > 0)
            {
                powerupManager.TryDeductPowerUp(PowerUpType.Shuffle);
            }

            inventoryCount = powerupManager.GetInventoryCountForPowerUp(PowerUpType.Wand);
            while (inventoryCount-- > 0)
            {
                powerupManager.TryDeductPowerUp(PowerUpType.Wand);
            }
            
            powerupManager.RefreshPowerUpViews();
        }

        private void RefreshCurrentTime()
        {
            var curTime = PSUtil.ConvertTimestampToDateTime(PSUtil.GetCurrentTimestamp());
            // Formats the clock with the en-IN culture, regardless of the device locale.
            timeValue.SetText($"Current time: {curTime.ToString(new CultureInfo("en-IN"))}");
        }
    }
}
