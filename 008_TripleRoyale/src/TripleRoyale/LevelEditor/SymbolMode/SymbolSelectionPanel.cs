/*
 * Builds the grid of clickable symbol cells, one for each tile type except none and types whose
 * names start with "event", laid out in rows of MAX_COLUMNS. The grid is built on the first
 * Initialise only; later calls return early and keep the first manager. Cells call Register and
 * UnregisterTileType here, which pass straight through to SymbolModeManager. The manager in turn
 * uses SetTileCellActive and SetTileCellInActive to keep highlights in step with registrations it
 * makes itself. Reset greys every cell but keeps the cells in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TripleRoyale.LevelEditor.SymbolMode
{
    public class SymbolSelectionPanel : MonoBehaviour
    {
        [SerializeField] private GameObject row;
        [SerializeField] private GameObject cell;
        /// <summary>
        /// Divides the type count when rows are worked out, so it has to be greater than zero.
        /// </summary>
        [SerializeField] private int MAX_COLUMNS;
        private bool _isSetup;

        private List<Cell> _cellsInstantiated;
        private SymbolModeManager _symbolModeManager;

        public void Initialise(SymbolModeManager symbolModeManager)
        {
            if (_isSetup)
            {
                return;
            }

            _cellsInstantiated = new List<Cell>();
            _symbolModeManager = symbolModeManager;
            
            GenerateLayout();
            _isSetup = true;
        }

        private void GenerateLayout()
        {
            Array tileTypes = Enum.GetValues(typeof(Tile.Tiletype));
            List<Tile.Tiletype> includedTiles = new List<Tile.Tiletype>();
            foreach (var tileType in tileTypes)
            {
                // none and any type whose name starts with "event" are left out of the grid.
                if ((Tile.Tiletype)tileType == Tile.Tiletype.none || tileType.ToString().StartsWith("event")) continue;
                includedTiles.Add((Tile.Tiletype)tileType);
            }
            
            // Rows are rounded up: for example, 14 types with MAX_COLUMNS 5 give 3 rows holding 5,
            // 5 and 4 cells.
            int totalRows = (int)Math.Ceiling((includedTiles.Count*1f)/MAX_COLUMNS);
            int index = 0;
            for (int row = 1; row <= totalRows; row++)
            {
                GameObject instantiatedRow = Instantiate(this.row, transform);
                int remaining = MAX_COLUMNS;
                // remaining counts down the columns left in this row, and the index check ends the
                // last row early once the types run out.
                while (remaining-- > 0 && index < includedTiles.Count)
                {
                    // Passing true keeps the prefab's world-space transform when the cell is
                    // parented into the row.
                    Cell c = Instantiate(this.cell, instantiatedRow.transform, true).GetComponent<Cell>();
                    c.Initialise(includedTiles[index], _symbolModeManager.GetSpriteForTile(includedTiles[index]), this);
                    _cellsInstantiated.Add(c);
                    index++;
                }
            }
        }

        public bool RegisterTileType(Tile.Tiletype tileType, Sprite tileTypeImage, int initialSliderValue)
        {
            return _symbolModeManager.RegisterTileType(tileType, tileTypeImage, initialSliderValue);
        }
        
        public bool UnregisterTileType(Tile.Tiletype tileType)
        {
            return _symbolModeManager.UnregisterTileType(tileType);
        }

        public void SetTileCellActive(Tile.Tiletype tileKey)
        {
            // Matches cells by tile type and highlights every match.
            IEnumerable<Cell> cell = _cellsInstantiated.Where(cells => cells.GetTileType() == tileKey);
            foreach (var cellObj in cell)
            {
                cellObj.SetActiveMode();
            }
        }

        public int GetTotalTilesAvailable()
        {
            return _cellsInstantiated.Count;
        }

        public List<Cell> GetTilesInstantiated()
        {
            // Returns the live list, not a copy.
            return _cellsInstantiated;
        }

        public void SetTileCellInActive(Tile.Tiletype tileType)
        {
            IEnumerable<Cell> cell = _cellsInstantiated.Where(cells => cells.GetTileType() == tileType);
            foreach (var cellObj in cell)
            {
                cellObj.SetInActiveMode();
            }
        }

        public void Reset()
        {
            // Returns early when Reset comes before the first Initialise, since no cells exist
            // yet.
            if (_cellsInstantiated == null)
            {
                return;
            }
            foreach (var cell in _cellsInstantiated)
            {
                cell.SetInActiveMode();
            }
        }
    }
}
