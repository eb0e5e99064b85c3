/*
 * Runs the symbol mode of the level editor. It owns the symbol selection grid and the density
 * panel, fills the window size, same-symbol affinity and seed count fields from the loaded level,
 * and packs them into a SymbolModeOutput. UpdateLayoutForSymbols has to come first, because it
 * stores the EditorBoard that GetTotalSetsOfTiles reads. Cell clicks travel from the grid through
 * this class to the density panel. TryValidateMode should pass before GetModeOutput, which parses
 * the fields with int.Parse. Reset clears the fields and both panels so the next load reads the
 * level again.
 */
using System;
using Data.ConfigData.BaseClasses;
using TripleRoyale.GameBoard;
using TripleRoyale.LevelEditor.Layer;
using common_infra.Unity.lib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using WELREREN;
using System.Collections.Generic;
using System.Linq;
using Extensions;

namespace TripleRoyale.LevelEditor.SymbolMode
{
    public class SymbolModeManager : MonoBehaviour
    {
        [SerializeField] private EditorLayerManager editorLayerManager;
        [SerializeField] private SymbolSelectionPanel symbolSelectionPanel;
        [SerializeField] private SymbolDensityPanel symbolDensityPanel;
        [SerializeField] private TMP_InputField windowSize;
        [SerializeField] private TMP_InputField sameSymbolAffinity;
        [SerializeField] private TMP_InputField seedsInput;
        [SerializeField] private Button generateSeedButton;
        [SerializeField] private WELRERENText generatedSeed;
        [SerializeField] private GameBoardTileAssetProvider gameBoardTileAssetProvider;
        [SerializeField] private Button equallyFillSymbols;
        [SerializeField] private TMP_InputField tileSetReqd;
        private EditorBoard _editorBoard;
        private PSRandom _psRandom;
        /// <summary>
        /// Set once the level's densities have been registered, so later UpdateLayoutForSymbols
        /// calls don't register them again until Reset clears it.
        /// </summary>
        private bool _areSymbolsLoaded;
        
        public void Initialise()
        {
            _areSymbolsLoaded = false;
            // Seeded with the current timestamp cast to int; GenerateSeed and GetSeeds both draw
            // from this one generator.
            _psRandom = new PSRandom((int)PSUtil.GetCurrentTimestamp());
            generateSeedButton.onClick.AddListener(GenerateSeed);
            equallyFillSymbols.onClick.AddListener(FillSymbolsEqually);
        }

        private void FillSymbolsEqually()
        {
            int totalSets = GetTotalSetsOfTiles();
            // An empty field means every grid cell is used. Otherwise the entered number is
            // clamped to the range from 1 to the cell count, and int.Parse throws on non-numeric
            // text.
            int totalSymbols = tileSetReqd.text == "" ? symbolSelectionPanel.GetTotalTilesAvailable() : Math.Clamp(int.Parse(tileSetReqd.text),1,symbolSelectionPanel.GetTotalTilesAvailable());
            // Worked example: 10 sets over 4 symbols gives symbolSet 2 and remainder 2. The first
            // two picked types get 3 sets each and the other two get 2, which totals 10.
            int remainder = totalSets % totalSymbols;
            int symbolSet = totalSets / totalSymbols;
            List<Cell> cells = symbolSelectionPanel.GetTilesInstantiated();
            // Every type is unregistered and its cell greyed first, so the fill starts from an
            // empty density panel.
            foreach (var cell in cells)
            {
                var tileType = cell.GetTileType();
                UnregisterTileType(tileType);
                symbolSelectionPanel.SetTileCellInActive(tileType);
            }
            // The list is reordered by Shuffle, and the first totalSymbols cells after that are
            // the ones filled.
            cells.Shuffle();
            cells = cells.Take(totalSymbols).ToList();
            foreach (var cell in cells)
            {
                var filteredTile = cell.GetTileType();
                RegisterTileType(filteredTile, GetSpriteForTile(filteredTile), symbolSet + (remainder > 0 ? 1 : 0));
                symbolSelectionPanel.SetTileCellActive(filteredTile);
                remainder--;
                // When there are fewer sets than symbols, symbolSet is 0 and the loop stops once
                // the remainder runs out. For example, 2 sets over 5 symbols registers only two
                // types, with one set each.
                if (symbolSet <= 0 && remainder <= 0) break;
            }
        }

        public void UpdateLayoutForSymbols(EditorBoard editorBoard)
        {
            _editorBoard = editorBoard;
            // Both panels are initialised before the level data is applied, because restoring
            // densities registers types in the density panel and lights cells in the grid.
            editorLayerManager.gameObject.SetActive(true);
            editorLayerManager.ShowSymbolMode();
            symbolDensityPanel.Initialise(this);
            symbolSelectionPanel.Initialise(this);
            UpdateInputFieldsFromLevelData();
            UpdateSymbolDensityFromLevelData();
        }

        private void UpdateSymbolDensityFromLevelData()
        {
            if (_areSymbolsLoaded)
            {
                return;
            }
            BaseLevelConfigData baseLevelConfigData = _editorBoard.GetLevelConfigData();
            if (baseLevelConfigData == null)
            {
                Debug.LogError("No level loaded. So not setting the tiles densities.");
                return;
            }
            
            foreach (var tileIconCount in baseLevelConfigData.TileIconCounts)
            {
                // The config stores tile counts, and dividing by 3 turns them back into sets. For
                // example, 12 tiles gives a slider value of 4, and integer division drops any
                // leftover.
                RegisterTileType(tileIconCount.Key, GetSpriteForTile(tileIconCount.Key), tileIconCount.Value/3);
                symbolSelectionPanel.SetTileCellActive(tileIconCount.Key);
            }
            _areSymbolsLoaded = true;
        }

        private void GenerateSeed()
        {
            // Only fills the display text. GetSeeds draws its own values and does not read this
            // one.
            int randomSeed = _psRandom.GetNextInt(100000,10000000);
            generatedSeed.text = randomSeed.ToString();
        }

        private void UpdateInputFieldsFromLevelData()
        {
            BaseLevelConfigData baseLevelConfigData = _editorBoard.GetLevelConfigData();
            if (baseLevelConfigData == null)
            {
                return;
            }
            // Each field is filled only when empty, so values the designer typed survive a return
            // to symbol mode.
            if (string.IsNullOrEmpty(windowSize.text))
            {
                windowSize.text = baseLevelConfigData.MaxWindow.ToString();
            }

            if (string.IsNullOrEmpty(sameSymbolAffinity.text))
            {
                sameSymbolAffinity.text = baseLevelConfigData.SameSymbolAffinity.ToString();
            }

            if (string.IsNullOrEmpty(seedsInput.text))
            {
                // The seed count shown is the total number of seeds across every preset in
                // PresetToSeedsDict.
                int outputSeeds = baseLevelConfigData.PresetToSeedsDict.Select(k => k.Value.Count).ToList().Sum();
                seedsInput.text = outputSeeds.ToString();
            }
        }

        public bool RegisterTileType(Tile.Tiletype tileType, Sprite tileTypeImage, int initialSliderValue)
        {
            return symbolDensityPanel.RegisterTileType(tileType, tileTypeImage, initialSliderValue);
        }
        
        public bool UnregisterTileType(Tile.Tiletype tileType)
        {
            return symbolDensityPanel.UnregisterTileType(tileType);
        }

        public int GetTotalSetsOfTiles()
        {
            // _editorBoard is null until UpdateLayoutForSymbols runs, so calling this earlier
            // throws.
            return _editorBoard.GetTotalSetsOfTiles();
        }

        public SymbolModeOutput GetModeOutput()
        {
            // int.Parse throws on empty or non-numeric text, so this relies on the fields having
            // been checked.
            int inputWindowSize = int.Parse(windowSize.text);
            int inputSameSymbolAffinity = int.Parse(sameSymbolAffinity.text);
            Dictionary<Tile.Tiletype, int> tileIconCounts = symbolDensityPanel.GetTileIconCounts();
            return new SymbolModeOutput()
            {
                WindowSize = inputWindowSize,
                SameSymbolAffinity = inputSameSymbolAffinity,
                TileIconCounts = tileIconCounts,
                Seeds = GetSeeds()
            };
        }

        private List<int> GetSeeds()
        {
            // The field holds a count, not seed values. A new list of that length is drawn from
            // _psRandom on each call.
            int totalSeeds = int.Parse(seedsInput.text);
            List<int> seeds = new List<int>();
            for (int i = 0; i < totalSeeds; i++)
            {
                seeds.Add(_psRandom.GetNextInt(100000,10000000));
            }
            return seeds;
        }

        public bool TryValidateMode()
        {
            // && stops at the first failing check, so only that check's error is logged.
            return ValidateDensity() && ValidateWindowSize() && ValidateSameSymbolAffinity() &&
                   ValidateNumberOfSeeds();
        }

        private bool ValidateDensity()
        {
            if (symbolDensityPanel.ValidateDensity() == false)
            {
                Debug.LogError("The density distribution is incorrect.");
                return false;
            }
            return true;
        }

        private bool ValidateNumberOfSeeds()
        {
            if (string.IsNullOrEmpty(seedsInput.text))
            {
                Debug.LogError("The number of seeds is not set.");
                return false;
            }
            return true;
        }

        private bool ValidateSameSymbolAffinity()
        {
            if (string.IsNullOrEmpty(sameSymbolAffinity.text))
            {
                Debug.LogError("The same symbol affinity is not set.");
                return false;
            }
            int sameSymbolAffinityValue;
            if (int.TryParse(sameSymbolAffinity.text, out sameSymbolAffinityValue) == false)
            {
                Debug.LogError("The same symbol affinity value is improper.");
                return false;
            }

            // Accepts 0 to 100 inclusive.
            if (sameSymbolAffinityValue is < 0 or > 100)
            {
                Debug.LogError("The same symbol affinity value should be in range [1,100]");
                return false;
            }
            return true;
        }

        private bool ValidateWindowSize()
        {
            if (string.IsNullOrEmpty(windowSize.text))
            {
                Debug.LogError("The window size is not set.");
                return false;
            }
            
            int windowSizevalue;
            if (int.TryParse(windowSize.text, out windowSizevalue) == false)
            {
                Debug.LogError("The window size's value is improper.");
                return false;
            }
            return true;
        }

        public Sprite GetSpriteForTile(Tile.Tiletype filteredTile)
        {
            return gameBoardTileAssetProvider.GetSpriteForTile(filteredTile);
        }

        /// <summary>
        /// Clearing _areSymbolsLoaded makes the next UpdateLayoutForSymbols apply the level's
        /// densities again.
        /// </summary>
        public void Reset()
        {
            symbolSelectionPanel.Reset();
            symbolDensityPanel.Reset();
            windowSize.text = "";
            sameSymbolAffinity.text = "";
            seedsInput.text = "";
            generatedSeed.text = "";
            _areSymbolsLoaded = false;
        }

        public Dictionary<Tile.Tiletype, TileTypeDensityHandler> GetTileTypeDensityHandlers()
        {
            return symbolDensityPanel.GetTileTypeDensityHandlers();
        }
    }
}
