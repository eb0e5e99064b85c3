/*
 * Shows per-symbol hard-coded tile counts in override mode. Setup reads each symbol's density
 * slider to work out its total tile count and subscribes to each handler's symbol selection.
 * Selecting a symbol toggles its highlight and refreshes three text fields from the counts held by
 * the override manager. Intialize has to run before SetupOverrideMode, and SetupOverrideMode has
 * to run before a selection or count change arrives.
 */
using ObsaRio.DependencyManagement;
using WELREREN;
using System.Collections.Generic;
using TMPro;
using TripleRoyale.LevelEditor.SymbolMode;
using TripleRoyale.Tile;
using UnityEngine;

namespace TripleRoyale.LevelEditor.OverrideMode.HardCodedSymbolOverrideEditor
{
    public class HardCodedSymbolUIController : MonoBehaviour
    {
        [SerializeField] private GameObject detailPanel;
        [SerializeField] private WELRERENText totalTilesForSymbol;
        [SerializeField] private WELRERENText availableTilesForSymbol;
        [SerializeField] private WELRERENText totalSymbolsHardCoded;
        /// <summary>
        /// Tiletype.none means no symbol is selected, and the text fields are blank while it holds.
        /// </summary>
        private Tiletype _currentSymbolSelected;
        private Dictionary<Tiletype, TileTypeDensityHandler> _tileTypeDensityHandlers;
        /// <summary>
        /// Rebuilt on every SetupOverrideMode call, so it reflects the slider values at the time
        /// override mode opened.
        /// </summary>
        private Dictionary<Tiletype, int> _totalTilesCountByTileType;

        private EditorManager _editorManager;
        private HardCodedSymbolManager _hardCodedSymbolManager;

        /// <summary>
        /// Resolves the manager from the dependency provider, so OverrideModeManager has to have
        /// bound it before this runs.
        /// </summary>
        public void Intialize()
        {
            _editorManager = DependencyProvider.GetInstanceAsSingle<EditorManager>();
            _hardCodedSymbolManager = DependencyProvider.GetInstanceAsSingle<HardCodedSymbolManager>();
            _hardCodedSymbolManager.OnHardCodedSymbolAssigned += UpdateHardCodedSymbolCount;
        }

        private void UpdateHardCodedSymbolCount()
        {
            if (_currentSymbolSelected == Tiletype.none)
            {
                totalTilesForSymbol.text = "";
                availableTilesForSymbol.text = "";
                totalSymbolsHardCoded.text = "";
                return;
            }
            // Throws a KeyNotFoundException if the selected type had no density handler when setup
            // last ran.
            var totalTileCount = _totalTilesCountByTileType[_currentSymbolSelected];
            // Available is the total minus the tiles already hard-coded. With a slider of 4 the
            // total is 12, and 5 overrides leave 7, which shows in red because 7 is not a multiple
            // of three.
            var availableTilesCount = totalTileCount - _hardCodedSymbolManager.GetHardCodedSymbolOverrideCount(_currentSymbolSelected);
            totalTilesForSymbol.text = "Total Tiles = " + totalTileCount.ToString();
            availableTilesForSymbol.text = "Available Tiles = " + availableTilesCount.ToString();
            if (availableTilesCount % 3 == 0)
            {
                availableTilesForSymbol.color = Color.green;
            }
            else
            {
                availableTilesForSymbol.color = Color.red;
            }
            totalSymbolsHardCoded.text = "Total Hard Coded Tiles = " + _hardCodedSymbolManager.GetTotalHardCodedSymbolOverrideCount().ToString();
        }

        public void SetupOverrideMode()
        {
            _currentSymbolSelected = Tiletype.none;
            detailPanel.SetActive(true);
            _editorManager.ActivateSymbolDistributionPanel();
            _tileTypeDensityHandlers = _editorManager.GetTileTypeDensityHandlers();
            _totalTilesCountByTileType = new Dictionary<Tiletype, int>();
            // Removing the handler before adding it keeps repeated setups from subscribing the
            // same method twice.
            foreach (var item in _tileTypeDensityHandlers)
            {
                item.Value.DisableSlider();
                item.Value.SelectSymbolAction -= SetCurrentSymbolSelected;
                item.Value.SelectSymbolAction += SetCurrentSymbolSelected;
                // The cast applies before the multiplication, so a slider value of 4.7 gives 4 * 3
                // = 12.
                _totalTilesCountByTileType.Add(item.Key, (int)item.Value.GetSliderValue() * 3);
            }
        }

        /// <summary>
        /// Clears every highlight first, then either turns off the current selection when the same
        /// symbol is clicked again, or highlights the new one.
        /// </summary>
        private void SetCurrentSymbolSelected(Tiletype obj)
        {
            foreach (var item in _tileTypeDensityHandlers.Values)
            {
                item.DeselectForHardcodedSymbol();
            }

            if (_currentSymbolSelected == obj)
            {
                _currentSymbolSelected = Tiletype.none;
            }
            else
            {
                _currentSymbolSelected = obj;
                _tileTypeDensityHandlers[_currentSymbolSelected].SelectForHardcodedSymbol();
            }
            // The editor manager receives Tiletype.none when the selection has been turned off.
            _editorManager.SetTileIconSelectedForOverrideMode(_currentSymbolSelected);
            UpdateHardCodedSymbolCount();

        }

        public void HideOverrideMode()
        {
            _editorManager.DeactivateSymbolDistributionPanel();
            detailPanel.SetActive(false);
        }
    }
}
