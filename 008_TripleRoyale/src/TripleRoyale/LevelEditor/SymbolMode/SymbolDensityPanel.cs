/*
 * Tracks how many sets of three tiles each chosen symbol type gets, with one slider row per
 * registered type, and checks that they add up to the board's total sets. Registering or
 * unregistering adds or destroys a row, then recomputes every slider's maximum and refreshes the
 * sets text. Slider moves also refresh the text through each row's OnSliderValueChanged event. The
 * total is read from SymbolModeManager on every call, so Initialise must run before anything else.
 * GetTileIconCounts turns set counts into tile counts by multiplying by three.
 */
using UnityEngine;
using System.Collections.Generic;
using WELREREN;

namespace TripleRoyale.LevelEditor.SymbolMode
{
    public class SymbolDensityPanel : MonoBehaviour
    {
        [SerializeField] private GameObject tileTypeDensityPrefab;
        [SerializeField] private WELRERENText setsInfo;
        
        /// <summary>
        /// Keyed by tile type, so each type can have at most one row.
        /// </summary>
        private Dictionary<Tile.Tiletype, TileTypeDensityHandler> _tileTypeDensityHandlers;
        private bool _isInitialised;
        private SymbolModeManager _symbolModeManager;
        /// <summary>
        /// Tiles per set: a slider value of 4 becomes 12 tiles in GetTileIconCounts.
        /// </summary>
        private const int SET_SIZE = 3;

        public void Initialise(SymbolModeManager symbolModeManager)
        {
            // On a repeat call, the existing rows are kept and their sliders re-enabled, and the
            // stored manager is not replaced.
            if (_isInitialised)
            {
                foreach (TileTypeDensityHandler densityHandler in _tileTypeDensityHandlers.Values)
                {
                    densityHandler.EnableSlider();
                }
                return;
            }
            _symbolModeManager = symbolModeManager;
            _tileTypeDensityHandlers = new Dictionary<Tile.Tiletype, TileTypeDensityHandler>();
            _isInitialised = true;
            UpdateSetsInfo();
        }

        public bool RegisterTileType(Tile.Tiletype tileType, Sprite tileTypeImage, int initialSliderValue)
        {
            // The row count must stay below the total sets, so adding a type is refused once there
            // are as many types as sets.
            if (AreSetsAvailable() == false)
            {
                Debug.LogError("You do not have enough number of sets to add one more symbol type");
                return false;
            }
            if (_tileTypeDensityHandlers.ContainsKey(tileType) == false)
            {
                InitiateNewTileTypeAddition(tileType, tileTypeImage, initialSliderValue);
                ReCalculateMaxSliderValues();
                UpdateSetsInfo();
                return true;
            }
            return false;
        }

        private bool AreSetsAvailable()
        {
            int totalSetsAvailable = _symbolModeManager.GetTotalSetsOfTiles();
            return (_tileTypeDensityHandlers.Count < totalSetsAvailable);
        }

        private void ReCalculateMaxSliderValues()
        {
            // Worked example: 10 sets with 3 registered types gives a maximum of 10 − 3 + 1 = 8.
            // That is everything one type could take if each of the other two kept one set.
            int newMaxValue = _symbolModeManager.GetTotalSetsOfTiles() - _tileTypeDensityHandlers.Count + 1;
            foreach (var tileTypeDensityHandleKeyValue in _tileTypeDensityHandlers)
            {
                tileTypeDensityHandleKeyValue.Value.SetSliderMaxValue(newMaxValue);
            }
        }

        private void InitiateNewTileTypeAddition(Tile.Tiletype tileType, Sprite tileTypeImage, int initialSliderValue)
        {
            // The row is parented under this panel. Its Initialise sets the slider before
            // OnSliderValueChanged is hooked here, so the starting value does not call
            // UpdateSetsInfo; RegisterTileType refreshes the text afterwards.
            TileTypeDensityHandler tileTypeDensityHandler = Instantiate(tileTypeDensityPrefab, transform).GetComponent<TileTypeDensityHandler>();
            _tileTypeDensityHandlers.Add(tileType, tileTypeDensityHandler);
            tileTypeDensityHandler.Initialise(tileTypeImage, initialSliderValue, tileType);
            tileTypeDensityHandler.OnSliderValueChanged += UpdateSetsInfo;
        }
        
        public bool UnregisterTileType(Tile.Tiletype tileType)
        {
            if (_tileTypeDensityHandlers.ContainsKey(tileType))
            {
                InitiateTileTypeDeletion(tileType);
                ReCalculateMaxSliderValues();
                UpdateSetsInfo();
                return true;
            }
            return false;
        }

        private void InitiateTileTypeDeletion(Tile.Tiletype tileType)
        {
            // Unhooking before Destroy keeps the row from calling UpdateSetsInfo after it is
            // removed.
            _tileTypeDensityHandlers[tileType].OnSliderValueChanged -= UpdateSetsInfo;
            Destroy(_tileTypeDensityHandlers[tileType].gameObject);
            _tileTypeDensityHandlers.Remove(tileType);
        }
        
        private void UpdateSetsInfo()
        {
            int totalSetsAvailable = _symbolModeManager.GetTotalSetsOfTiles();
            int setsUsed = GetSetsUsed();
            setsInfo.text = "Sets Available : " + totalSetsAvailable + " \n Sets Used : " + setsUsed;
        }

        public Dictionary<Tile.Tiletype, int> GetTileIconCounts()
        {
            Dictionary<Tile.Tiletype, int> tileIconCounts = new Dictionary<Tile.Tiletype, int>();
            foreach (var tileTypeDensityHandleKeyValue in _tileTypeDensityHandlers)
            {
                // The float slider value is cast to int before multiplying, so the result is
                // always a multiple of SET_SIZE.
                tileIconCounts.Add(tileTypeDensityHandleKeyValue.Key, (int)tileTypeDensityHandleKeyValue.Value.GetSliderValue()*SET_SIZE);
            }
            return tileIconCounts;
        }

        private int GetSetsUsed()
        {
            int totalSetsUsed = 0;
            foreach (var tileTypeDensityHandleKeyValue in _tileTypeDensityHandlers)
            {
                totalSetsUsed += (int)tileTypeDensityHandleKeyValue.Value.GetSliderValue();
            }
            return totalSetsUsed;
        }

        public bool ValidateDensity()
        {
            int totalSetsAvailable = _symbolModeManager.GetTotalSetsOfTiles();
            int setsUsed = GetSetsUsed();
            // Passes only on an exact match: with 10 sets, slider totals of 9 or 11 both fail.
            return (totalSetsAvailable == setsUsed);
        }

        public void Reset()
        {
            if (_isInitialised == false)
            {
                return;
            }
            // Clearing the flag makes the next Initialise build a fresh dictionary and take the
            // manager again.
            _isInitialised = false;
            // Iterates over a copy, because UnregisterTileType removes entries from
            // _tileTypeDensityHandlers while the loop runs.
            foreach (var (tileType, _) in new Dictionary<Tile.Tiletype,TileTypeDensityHandler>(_tileTypeDensityHandlers))
            {
                UnregisterTileType(tileType);
            }
            UpdateSetsInfo();
        }

        public Dictionary<Tile.Tiletype, TileTypeDensityHandler> GetTileTypeDensityHandlers()
        {
            // Returns the live dictionary, so callers see later registrations and removals.
            return _tileTypeDensityHandlers;
        }
    }
}
