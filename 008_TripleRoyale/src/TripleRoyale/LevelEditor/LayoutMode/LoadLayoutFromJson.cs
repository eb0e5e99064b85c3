/*
 * Feeds a level layout to whatever listens on LoadLayoutAction, either read from a JSON level file
 * or built from a random tile layout. Start wires both buttons and resolves the level and game
 * mode managers. A random layout is converted layer by layer into the same run-length Nt/Ne
 * strings EditorLayer writes, on alternating 8x10 and 7x9 grids. The dropdown picks which folder
 * the file comes from and which text fields are used, and UpdateDropdownValue switches the game
 * mode and field hints to match.
 */
using System.Collections.Generic;
using System.IO;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.BonusLevelsConfigData;
using Data.ConfigData.DailyChallengeConfigData;
using Data.ConfigData.NormalChallengeConfigData;
using Managers;
using Newtonsoft.Json;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.LevelGenerator;
using TripleRoyale.Tile;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace TripleRoyale.LevelEditor.LayoutMode
{
    public class LoadLayoutFromJson : MonoBehaviour
    {
        /// <summary>
        /// Also read as the week number for daily challenges.
        /// </summary>
        [SerializeField] private TMPro.TMP_InputField contentIdText;
        [SerializeField] private TMPro.TMP_InputField levelNumText;
        /// <summary>
        /// Tile count handed to the random layout generator.
        /// </summary>
        [SerializeField] private TMPro.TMP_InputField tilesRequired;

        /// <summary>
        /// 0 selects normal levels, 1 daily challenge, 2 bonus level.
        /// </summary>
        [SerializeField] private TMPro.TMP_Dropdown dropdown;
        [SerializeField] private Button loadLevelButton;
        [SerializeField] private Button generateRandomLayoutButton;

        private GameModeManager _gameModeManager;
        private LevelManager _levelManager;
        public System.Action<BaseLevelConfigData> LoadLayoutAction;


        public void Start()
        {
            loadLevelButton.onClick.AddListener(LoadLevel);
            generateRandomLayoutButton.onClick.AddListener(GenerateRandomLayout);
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
        }

        private void GenerateRandomLayout()
        {
            int numTilesRequired = 0;
            // A blank or non-numeric entry leaves numTilesRequired at 0, since TryParse sets its
            // out value to 0 on failure.
            int.TryParse(tilesRequired.text, out numTilesRequired);
            var levelGenerator = new BulkLevelGenerator();
            BaseLevelConfigData levelDesign = new LevelConfigData();
            // Only LayerData is filled below; the icon counts and preset seeds stay empty.
            levelDesign.LayerData = new List<LayerData>();
            levelDesign.TileIconCounts = new Dictionary<Tiletype, int>();
            levelDesign.PresetToSeedsDict = new Dictionary<int, List<int>>();
            var layers = levelGenerator.GenerateRandomLayout(numTilesRequired);
            for (var i = 0; i < layers.Count; ++i)
            {
                var layerTiles = layers[i];
                var layer = new LayerData();
                int[,] mapping;
                // Index 0 becomes editor layer 1, so even indices get the 8-wide, 10-high grid and
                // odd ones 7x9, matching EditorLayer.CreateLayer.
                if (i % 2 == 0)
                {
                    mapping = new int[10, 8];
                    layer.Width = 8;
                    layer.Height = 10;
                    foreach (var tile in layerTiles)
                    {
                        // Positions come in 0.33 steps with two steps per cell, and the +1 absorbs
                        // this grid's half-cell offset. x 0.33 gives (1+1)/2+3 = column 4 and x
                        // -0.33 gives (-1+1)/2+3 = column 3, the two centre columns of 8; y works
                        // the same around rows 4 and 5 of 10.
                        var x = ((int)(tile.Pos.x / 0.33) + 1) / 2 + 3;
                        var y = ((int)(tile.Pos.y / 0.33) + 1) / 2 + 4;
                        mapping[y, x] = 1;
                    }
                }
                else
                {
                    mapping = new int[9, 7];
                    layer.Width = 7;
                    layer.Height = 9;
                    foreach (var tile in layerTiles)
                    {
                        // No offset here: x 0 maps to column 3, the centre of 7, x 0.66 to column
                        // 4, and y 0 to row 4 of 9.
                        var x = (int)(tile.Pos.x / 0.33) / 2 + 3;
                        var y = (int)(tile.Pos.y / 0.33) / 2 + 4;
                        mapping[y, x] = 1;
                    }
                }

                var tileData = "";
                var tileCount = 0;
                var emptyTileCount = 0;
                // Same bottom-up, row-major run-length encoding as EditorLayer.GetLayerData, so
                // both give identical strings for the same filled cells.
                for (var j = 0; j < layer.Height; ++j)
                {
                    for (var k = 0; k < layer.Width; ++k)
                    {
                        if (mapping[j, k] == 1)
                        {
                            if (emptyTileCount != 0)
                            {
                                tileData += emptyTileCount + "e";
                                emptyTileCount = 0;
                            }

                            ++tileCount;
                        }
                        else
                        {
                            if (tileCount != 0)
                            {
                                tileData += tileCount + "t";
                                tileCount = 0;
                            }

                            ++emptyTileCount;
                        }
                    }
                }

                // Flushes the last run; only one counter is non-zero at this point.
                tileData += emptyTileCount == 0 ? tileCount + "t" : emptyTileCount + "e";
                layer.TileData = tileData;
                levelDesign.LayerData.Add(layer);
            }

            LoadLayoutAction?.Invoke(levelDesign);
        }

        private void LoadLevel()
        {
            // Unparsable fields fall back to 0 and go into the file path as they are.
            int levelNumber = 0;
            int.TryParse(levelNumText.text, out levelNumber);
            int contentId = 0;
            int.TryParse(contentIdText.text, out contentId);
            BaseLevelConfigData levelDesignData;
            //daily challenge
            if (dropdown.value == 1)
            {
                levelDesignData = GetDailyChallengeLevelData(contentId, levelNumber);
            }
            //bonus level
            else if (dropdown.value == 2)
            {
                levelDesignData = GetBonusLevelData(levelNumber);
            }
            //normal challenge level
            else
            {
                levelDesignData = GetNormalLevelData(_levelManager, contentId, levelNumber);
            }

            // A missing or unreadable file still invokes the action, with null.
            LoadLayoutAction?.Invoke(levelDesignData);
        }

        /// <summary>
        /// Relative path, resolved against the process working directory; bonus levels are found by
        /// level number alone.
        /// </summary>
        private BaseLevelConfigData GetBonusLevelData(int levelNum)
        {
            var levelLoadUrl = $"Assets/LocalConfigurations/BonusLevelDesignData/Level{levelNum}ConfigData.json";
            if (!File.Exists(levelLoadUrl))
            {
                Debug.LogError("File Not found or error in parsing");
                return null;
            }

            // Malformed JSON makes DeserializeObject throw, so only a null result reaches the
            // check below.
            BonusLevelConfigData levelDesign =
                JsonConvert.DeserializeObject<BonusLevelConfigData>(File.ReadAllText(levelLoadUrl));
            if (levelDesign != null)
            {
                return levelDesign;
            }

            Debug.LogError("File Not found or error in parsing");
            return null;
        }

        /// <summary>
        /// weekNum comes from the content id field, and files are grouped in one folder per week.
        /// </summary>
        private BaseLevelConfigData GetDailyChallengeLevelData(int weekNum, int levelNum)
        {
            var levelLoadUrl =
                $"Assets/LocalConfigurations/DailyChallengeLevelDesignData/Week{weekNum}/Level{levelNum}ConfigData.json";
            if (!File.Exists(levelLoadUrl))
            {
                Debug.LogError("File Not found or error in parsing");
                return null;
            }

            DailyChallengeLevelConfigData levelDesign =
                JsonConvert.DeserializeObject<DailyChallengeLevelConfigData>(File.ReadAllText(levelLoadUrl));
            if (levelDesign != null)
            {
                return levelDesign;
            }

            Debug.LogError("File Not found or error in parsing");
            return null;
        }

        /// <summary>
        /// Files are grouped in one folder per content id; a missing file is logged with its full
        /// path.
        /// </summary>
        private BaseLevelConfigData GetNormalLevelData(LevelManager levelManager, int contentId, int levelNum)
        {
            var levelLoadUrl =
                $"Assets/LocalConfigurations/LevelDesignData/ContentId{contentId}/Level{levelNum}ConfigData.json";

            if (!File.Exists(levelLoadUrl))
            {
                Debug.LogError($"File at {levelLoadUrl} doesnt Exist");
                return null;
            }

            LevelConfigData levelDesign =
                JsonConvert.DeserializeObject<LevelConfigData>(File.ReadAllText(levelLoadUrl));
            if (levelDesign != null)
            {
                return levelDesign;
            }

            Debug.LogError("File Not found or error in parsing");
            return null;
        }

        /// <summary>
        /// Only value 0 selects normal play; every other value, bonus included, selects
        /// DailyChallenge and relabels the first field as Week Number.
        /// </summary>
        public void UpdateDropdownValue()
        {
            if (dropdown.value == 0)
            {
                _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
                contentIdText.placeholder.GetComponent<TMPro.TextMeshProUGUI>().text = "Content Id";
                levelNumText.placeholder.GetComponent<TMPro.TextMeshProUGUI>().text = "Level Number";
                return;
            }

            _gameModeManager.ChangeGameMode(GameplayModes.DailyChallenge);
            contentIdText.placeholder.GetComponent<TMPro.TextMeshProUGUI>().text = "Week Number";
            levelNumText.placeholder.GetComponent<TMPro.TextMeshProUGUI>().text = "Level Number";
        }
    }
}
