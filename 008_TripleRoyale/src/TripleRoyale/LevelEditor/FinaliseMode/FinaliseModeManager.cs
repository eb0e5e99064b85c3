/*
 * Drives the level editor's final step: it shows read-only details of the symbol and layout
 * outputs taken from an EditorBoard, and lets the designer pick a game mode and a bonus objective
 * from dropdowns. On save it serializes a level config to JSON under Assets/LocalConfigurations,
 * then regroups the files through ConfigHelperTools. Initialise must run first to resolve the
 * managers and create the detail pool; SetupFinaliseMode then caches the board outputs that the
 * detail rows, the timer default and the write methods all read. Detail rows are pooled and reused
 * across setups, and save-and-play also reloads the level data and opens gameplay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.IO;
using Data.ConfigData;
using Data.ConfigData.BaseClasses;
using System.Collections.Generic;
using System.Linq;
using Data.ConfigData.NormalChallengeConfigData;
using BonusLevelsConfigData = Data.ConfigData.BonusLevelsConfigData;
using Managers;
using Newtonsoft.Json;
using ObsaRio.DependencyManagement;
using TMPro;
using TripleRoyale.BonusLevels;
using TripleRoyale.GameBoard;
using TripleRoyale.LevelEditor.Layer;
using TripleRoyale.LevelEditor.SymbolMode;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using TMP_InputField = TMPro.TMP_InputField;

namespace TripleRoyale.LevelEditor.FinaliseMode
{
    public class FinaliseModeManager : MonoBehaviour
    {
        [SerializeField] private Button saveButton;
        [SerializeField] private Button saveAndPlayButton;

        [FormerlySerializedAs("textArea")] [SerializeField]
        private GameObject playArea;

        [SerializeField] private TMP_Text contentIdText;
        [SerializeField] private TMP_Text levelNumText;
        [SerializeField] private TMP_InputField contentId;
        [SerializeField] private TMP_InputField fileName;
        [SerializeField] private TMP_InputField timerVal;
        [SerializeField] private GameObject timerObj;
        [SerializeField] private Transform detailsParent;
        [SerializeField] private GameObject details;
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private TMP_Dropdown levelObjectiveDropdown;
        /// <summary>
        /// Pool of detail rows: true when a row is showing a value in the current setup, false when
        /// it is spare and can be handed out again.
        /// </summary>
        private Dictionary<Detail, bool> _instantiatedDetailsDict;

        private SymbolModeOutput _symbolModeOutput;
        /// <summary>
        /// Cached by SetupFinaliseMode; Reset replaces it with an empty AllLayersData.
        /// </summary>
        private AllLayersData _layoutModeOutput;

        private LevelManager _levelManager;
        private GameModeManager _gameModeManager;

        private EditorBoard _editorBoard;

        /// <summary>
        /// Must run before SetupFinaliseMode, because it creates _instantiatedDetailsDict, which
        /// FillInDetails and Reset iterate.
        /// </summary>
        public void Initialise()
        {
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            saveButton.onClick.AddListener(OnSaveButtonClicked);
            saveAndPlayButton.onClick.AddListener(OnSaveAndPlayClicked);
            _instantiatedDetailsDict = new Dictionary<Detail, bool>();
        }

        public void SetupFinaliseMode(EditorBoard editorBoard)
        {
            _editorBoard = editorBoard;
            playArea.SetActive(false);

            // The outputs must be cached before FillInDetails and UpdateDropdownValue, since both
            // read _symbolModeOutput.
            _symbolModeOutput = _editorBoard.GetSymbolModeOutput();
            _layoutModeOutput = _editorBoard.GetLayoutModeOutput();
            FillInDetails();
            UpdateDropdownValue();
        }

        /// <summary>
        /// Maps the dropdown index to a mode: 1 is daily challenge, 2 is bonus level, and any other
        /// value is normal gameplay. It switches the global game mode at once; WriteToFile and
        /// OnSaveAndPlayClicked later read that mode. It also shows only the inputs that mode uses.
        /// </summary>
        public void UpdateDropdownValue()
        {
            if (dropdown.value == 1)
            {
                _gameModeManager.ChangeGameMode(GameplayModes.DailyChallenge);
                ((TextMeshProUGUI)contentId.placeholder).text = "Week Number";
                timerObj.SetActive(true);
                // The default timer is the number of TileIconCounts entries × SET_SIZE × 3; for
                // example, 4 entries gives 4 × 3 × 3 = 36.
                timerVal.text = ((_symbolModeOutput.TileIconCounts.Count) * SET_SIZE * 3).ToString();
                contentIdText.gameObject.SetActive(true);
                contentId.gameObject.SetActive(true);
                contentIdText.text = "Week Number";
                
                levelObjectiveDropdown.gameObject.SetActive(false);
            }
            else if (dropdown.value == 2)
            {
                _gameModeManager.ChangeGameMode(GameplayModes.BonusLevel);

                levelObjectiveDropdown.gameObject.SetActive(true);
                timerObj.SetActive(false);
                contentIdText.gameObject.SetActive(false);
                contentId.gameObject.SetActive(false);
                // For bonus levels, whether the timer is visible depends on the chosen objective.
                UpdateLevelObjectiveDropdownData();
            }
            else
            {
                _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
                ((TextMeshProUGUI)contentId.placeholder).text = "Content Id";
                timerObj.SetActive(false);
                contentIdText.gameObject.SetActive(true);
                contentId.gameObject.SetActive(true);
                levelObjectiveDropdown.gameObject.SetActive(false);
                contentIdText.text = "Content Id";
            }
        }
        
        /// <summary>
        /// Matches the selected option text against enum names; only Timed and TimedHiddenTiles
        /// show the timer field, whose text BonusLevelWriteToFile parses for those objectives.
        /// </summary>
        public void UpdateLevelObjectiveDropdownData()
        {
            var value = levelObjectiveDropdown.options[levelObjectiveDropdown.value].text;
            if (value == BonusLevelsConfigData.BonusLevelObjectives.Timed.ToString())
            {
                timerObj.SetActive(true);
            }
            else if (value == BonusLevelsConfigData.BonusLevelObjectives.TimedHiddenTiles.ToString())
            {
                timerObj.SetActive(true);
            }
            else
            {
                timerObj.SetActive(false);
            }
        }

        private void FillInDetails()
        {
            // Rows are released first so that PopulateNewDetails reuses them before it
            // instantiates more.
            MarkPreSpawnedDetailsUnused();
            PopulateNewDetails();
            PopulateLevelObjectiveDropdown();
        }
        
         private void PopulateLevelObjectiveDropdown()
         {
             // The option texts are the enum names with None left out, which is why selections are
             // identified by comparing the text with each objective's ToString rather than by
             // index.
             var options = System.Enum.GetValues(typeof(BonusLevelsConfigData.BonusLevelObjectives)).Cast<object>().Where(objective =>
             {
                 return (BonusLevelsConfigData.BonusLevelObjectives)objective != BonusLevelsConfigData.BonusLevelObjectives.None;
             }).Select(objective => new TMP_Dropdown.OptionData(objective.ToString())).ToList();

             levelObjectiveDropdown.options = options;
         }

        private void MarkPreSpawnedDetailsUnused()
        {
            // Every existing row is kept but flagged spare, and the copied dictionary replaces the
            // old one.
            Dictionary<Detail, bool> newDictionary = new();
            foreach (var (detail, status) in _instantiatedDetailsDict)
            {
                newDictionary.Add(detail, false);
            }

            _instantiatedDetailsDict.Clear();
            _instantiatedDetailsDict = new Dictionary<Detail, bool>(newDictionary);
        }

        private Detail GetDetailGameObject()
        {
            //if there are pre spawned details that are not yet used then we use that
            foreach (var (detail, status) in _instantiatedDetailsDict)
            {
                // The first spare row found is flagged used and returned straight away, so the
                // loop never continues after the dictionary has been changed.
                if (status.Equals(false))
                {
                    _instantiatedDetailsDict[detail] = true;
                    return detail;
                }
            }

            //we need to create a new one
            Detail newDetail = Instantiate(details, detailsParent).GetComponent<Detail>();
            _instantiatedDetailsDict.Add(newDetail, true);
            return newDetail;
        }

        private void PopulateNewDetails()
        {
            Dictionary<string, string> texts = new(){
                { "Seeds", string.Join(",", _symbolModeOutput.Seeds) },
                { "Window Size", _symbolModeOutput.WindowSize.ToString() },
                { "Parent Children Affinity", _symbolModeOutput.SameSymbolAffinity.ToString() },
                { "Symbol Density", string.Join(",", _symbolModeOutput.TileIconCounts) }
            };

            // The tile count shown is derived, not read from the layout: the number of
            // TileIconCounts entries × SET_SIZE, for example 5 entries → 15.
            int fakeNumberOfTiles = _symbolModeOutput.TileIconCounts.Count * SET_SIZE;
            texts.Add("Number Of Tiles",fakeNumberOfTiles.ToString());

            foreach (var (label, value) in texts)
            {
                // Each label/value pair takes one pooled row, so five rows are in use after each
                // setup.
                var detail = GetDetailGameObject();
                detail.UpdateLabel(label);
                detail.UpdateValue(value);
            }
        }

        /// <summary>
        /// Multiplier shared by the tile-count row and the daily-challenge timer default.
        /// </summary>
        private int SET_SIZE = 3;

        /// <summary>
        /// Writes the config first, then prepares the mode's data, points LevelManager at the level
        /// number, forces a reload so the freshly written file is read, opens GameplayScreen with
        /// the mode, and disposes the editor board.
        /// </summary>
        private async void OnSaveAndPlayClicked()
        {
            OnSaveButtonClicked();
            int levelNum = int.Parse(fileName.text);
           
            var gameMode = _gameModeManager.GetGameMode();
            if (gameMode == GameplayModes.DailyChallenge)
            {
                // For daily challenges the content id field holds the week number, which becomes
                // the current group.
                int contentIdNum = int.Parse(contentId.text);
                _levelManager.SetCurrentGroup(contentIdNum);
            }else if (gameMode == GameplayModes.BonusLevel)
            {
                // Awaited so the bonus config has finished loading before the level is selected
                // and gameplay opens.
                await DependencyProvider.GetInstanceAsSingle<BonusLevelUtilities>().LoadEntireConfig();
            }

            _levelManager.SetSelectedLevelIndex(levelNum);
            _levelManager.ForceReloadChapterData(levelNum); // So that it reloads from the new data after the level update
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("", gameMode);
            _editorBoard.Dispose();
        }

        private void OnSaveButtonClicked()
        {
            // The level number must parse as an int because it names the output file; otherwise
            // nothing is written.
            if (string.IsNullOrEmpty(fileName.text) || !int.TryParse(fileName.text, out int levelNum))
            {
                Debug.LogError("Please fill the level number.");
                return;
            }

            WriteToFile();
        }

        private void CombineLevelConfigsIntoChapterInfo()
        {
            ConfigHelperTools.GroupLevelTuningChapterWise();
        }

        private void CombineLevelConfigsIntoWeekInfo()
        {
            ConfigHelperTools.GroupLevelTuningWeekWise();
        }

        private void PopuplateLevelConfigData(BaseLevelConfigData levelConfigData)
        {
            levelConfigData.PresetToSeedsDict = new Dictionary<int, List<int>>();
            // All seeds are stored under preset key 0.
            levelConfigData.PresetToSeedsDict[0] = _symbolModeOutput.Seeds;
            levelConfigData.MaxWindow = _symbolModeOutput.WindowSize;
            levelConfigData.SameSymbolAffinity = _symbolModeOutput.SameSymbolAffinity;

            // The layer list and the overrides dictionary are shallow copies; the override lists
            // inside are the board's own instances, so sanitising removes entries from them too.
            levelConfigData.LayerData = new List<LayerData>(_layoutModeOutput.LayerDatas);
            levelConfigData.Overrides = new Dictionary<int, List<IOverrides>>(_layoutModeOutput.Overrides);
            levelConfigData.TileIconCounts = _symbolModeOutput.TileIconCounts;
            SanitizeLevelConfigData(levelConfigData);
        }

        private void SanitizeLevelConfigData(BaseLevelConfigData levelConfigData)
        {
            SanitizeOverridesData(levelConfigData);
        }

        private void SanitizeOverridesData(BaseLevelConfigData levelConfigData)
        {
            // Remove under-prepared overrides like hardcoded symbol with null tiletype.
            foreach (var layerIndex in levelConfigData.Overrides.Keys.ToList())
            {
                // Walks each list backwards so that RemoveAt does not shift indices still to be
                // visited; the keys are copied with ToList before the loop.
                for (int i = levelConfigData.Overrides[layerIndex].Count - 1; i >= 0; i--)
                {
                    var tileOverrideData = levelConfigData.Overrides[layerIndex][i];
                    if (tileOverrideData.OverrideType == OverrideType.HardCodedSymbol &&
                        ((HardCodedSymbolOverride)tileOverrideData).Tiletype == Tiletype.none)
                    {
                        levelConfigData.Overrides[layerIndex].RemoveAt(i);
                    }
                }
            }
            // Layers left with no overrides are dropped; for example, a layer whose only override
            // was a hardcoded symbol with Tiletype.none loses its key entirely.
            levelConfigData.Overrides = levelConfigData.Overrides.Where(kv => kv.Value.Count > 0)
                .ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        private void WriteToFile()
        {
            BaseLevelConfigData levelConfigData;
            // The config type is chosen by the current game mode; any other mode writes nothing.
            if (_gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay)
            {
                levelConfigData = new LevelConfigData();
                NormalLevelWriteToFile(levelConfigData);
            }
            else if(_gameModeManager.GetGameMode() == GameplayModes.DailyChallenge)
            {
                levelConfigData = new Data.ConfigData.DailyChallengeConfigData.DailyChallengeLevelConfigData();
                DailyChallengeLevelWriteToFile(levelConfigData);
            }else if(_gameModeManager.GetGameMode() == GameplayModes.BonusLevel)
            {
                levelConfigData = new BonusLevelsConfigData.BonusLevelConfigData();
                BonusLevelWriteToFile(levelConfigData);
            }
        }

        private void DailyChallengeLevelWriteToFile(BaseLevelConfigData levelConfigData)
        {
            var dailyChallengeLevelConfigData = (Data.ConfigData.DailyChallengeConfigData.DailyChallengeLevelConfigData)levelConfigData;
            PopuplateLevelConfigData(dailyChallengeLevelConfigData);
            // The timer field must hold an integer; UpdateDropdownValue fills it with a default
            // when daily challenge is selected.
            dailyChallengeLevelConfigData.TimeValue = int.Parse(timerVal.text);
            dailyChallengeLevelConfigData.GameMode = (int)GameplayModes.DailyChallenge;

            // The file goes under the folder for the week typed in the content id field, named
            // after the level number.
            string writePath =
                $"Assets/LocalConfigurations/DailyChallengeLevelDesignData/Week{contentId.text}/Level{fileName.text}ConfigData.json";
            string json = JsonConvert.SerializeObject(dailyChallengeLevelConfigData);
            File.WriteAllText(writePath, json);
            // After each write, every week's level files are regrouped so the combined data
            // includes this level.
            CombineLevelConfigsIntoWeekInfo();
        }
        
        private void BonusLevelWriteToFile(BaseLevelConfigData levelConfigData)
        {
            var bonusLevelConfigData = (BonusLevelsConfigData.BonusLevelConfigData)levelConfigData;
            PopuplateLevelConfigData(bonusLevelConfigData);
            bonusLevelConfigData.GameMode = (int)GameplayModes.BonusLevel;
           
            var value = levelObjectiveDropdown.options[levelObjectiveDropdown.value].text;
            if (value == BonusLevelsConfigData.BonusLevelObjectives.Timed.ToString())
            {
                // Timed objectives take the integer in the timer field as their parameter.
                bonusLevelConfigData.LevelObjectiveParameter = new BonusLevelsConfigData.TimedBonusLevelObjectiveParameter(int.Parse(timerVal.text));
            }else if (value == BonusLevelsConfigData.BonusLevelObjectives.TimedHiddenTiles.ToString())
            {
                bonusLevelConfigData.LevelObjectiveParameter = new BonusLevelsConfigData.TimedHiddenTileBonusLevelObjectiveParameter(int.Parse(timerVal.text));
            }else if (value == BonusLevelsConfigData.BonusLevelObjectives.HiddenTiles.ToString())
            {
                bonusLevelConfigData.LevelObjectiveParameter = new BonusLevelsConfigData.HiddenTileBonusLevelObjectiveParameter();
            }else if (value == BonusLevelsConfigData.BonusLevelObjectives.SuperHardLevels.ToString())
            {
                bonusLevelConfigData.LevelObjectiveParameter = new BonusLevelsConfigData.SuperHardBonusLevelObjectiveParameter();
            }
            else
            {
                // An unmatched objective only logs; the file is still written, with
                // LevelObjectiveParameter left as the new config has it.
                Debug.LogError("Bonus level objective not defined");
            }

            string writePath =
                $"Assets/LocalConfigurations/BonusLevelDesignData/Level{fileName.text}ConfigData.json";
            string json = JsonConvert.SerializeObject(bonusLevelConfigData);
            File.WriteAllText(writePath, json);
            // Bonus level files are regrouped after each write, as the other modes do.
            ConfigHelperTools.GroupLevelTuningBonusLevels();
        }
        private void NormalLevelWriteToFile(BaseLevelConfigData levelConfigData)
        {
            PopuplateLevelConfigData(levelConfigData);

            // Serialized once, and the same JSON is written to every accepted content id.
            string json = JsonConvert.SerializeObject(levelConfigData);
            var levelNumber = int.Parse(fileName.text);

            // Content ids are comma-separated; for example, "0,2,5" writes ContentId0 and
            // ContentId2 and logs an error for 5.
            var arr = contentId.text.Split(",");
            foreach (var a in arr)
            {
                var contentID = int.Parse(a);
                if (contentID < 3)
                {
                    string writePath =
                        $"Assets/LocalConfigurations/LevelDesignData/ContentId{contentID}/Level{levelNumber}ConfigData.json";
                    File.WriteAllText(writePath, json);
                }
                else
                {
                    Debug.LogError($"Content Id {contentID} doesnt exist");
                }
            }

            // Chapter data is regrouped after the writes, so it picks up this level.
            CombineLevelConfigsIntoChapterInfo();
        }

        /// <summary>
        /// Destroys every pooled row rather than flagging it spare, so the next setup instantiates
        /// fresh rows; the symbol output is left as it is.
        /// </summary>
        public void Reset()
        {
            playArea.SetActive(false);
            _layoutModeOutput = new AllLayersData();
            foreach (var (detail, _) in _instantiatedDetailsDict)
            {
                // DestroyImmediate removes each row at once instead of at the end of the frame,
                // before the pool is cleared.
                DestroyImmediate(detail.gameObject);
            }

            _instantiatedDetailsDict.Clear();
        }
    }
}
