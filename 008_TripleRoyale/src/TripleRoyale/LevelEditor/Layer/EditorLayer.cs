/*
 * Builds one editable grid layer of tile objects and turns its contents into the run-length string
 * stored with a level. CreateLayer must run first: it fills _layerInfo, indexed [column][row],
 * which every other method walks. Pointer calls from tiles drive drag painting and, when the
 * manager's symmetry flags are set, repeat each click on the mirrored cells. Tiles report count
 * changes and edits back through TotalTilesChanged and TileChangedAction, which the manager uses
 * for its running total and its undo history. ShowLayer, HideLayer and ChangeVisibility switch the
 * GameObject and tile visuals, and the selected layer is never hidden by ChangeVisibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.ConfigData.BaseClasses;
using TripleRoyale.Tile.Overrides;
using UnityEngine;

namespace TripleRoyale.LevelEditor.Layer
{
    public class EditorLayer : MonoBehaviour
    {
        [SerializeField] private GameObject tileSquare;

        /// <summary>
        /// Outer index is the column, inner the row; index 0 is the leftmost, lowest cell, because
        /// local x and y rise with the index.
        /// </summary>
        private List<List<EditorTile>> _layerInfo;
        private EditorLayerManager _editorLayerManager;
        private bool _isLayerVisible;
        /// <summary>
        /// Set by ShowLayer and cleared by HideLayer; while it is set, ChangeVisibility leaves the
        /// layer alone.
        /// </summary>
        private bool _isLayerSelected;
        private LayerType _layerType;
        private int _layerNum;
        private bool _isDraggingActive;

        private const float TILE_LENGTH = 1f;
        private const float PLAY_AREA_WIDTH = 8.5f;
        private const float PLAY_AREA_HEIGHT = 10.5f;

        /// <summary>
        /// Carries the count change a tile passes to TileNumberChanged; the manager adds it to its
        /// running total.
        /// </summary>
        public Action<int> TotalTilesChanged;
        public Action<EditorTile> TileChangedAction;

        public void CreateLayer(int layerNum, EditorLayerManager editorLayerManager)
        {
            _editorLayerManager = editorLayerManager;
            _layerInfo = new List<List<EditorTile>>();
            _layerNum = layerNum;
            // Odd layer numbers get the larger grid shifted by half a tile, so stacked layers
            // alternate between 8x10 and 7x9 cells and sit offset from each other.
            _layerType = _layerNum % 2 == 1
                ? LayerType.X_DIMENSION_TYPE
                : LayerType.Y_DIMENSION_TYPE;
            float posOffset = 0;
            var oddTileUnscaled = 0;
            if (_layerType == LayerType.X_DIMENSION_TYPE)
            {
                posOffset = 0.5f;
                oddTileUnscaled = 1;
            }

            var xTilesCount = 4;
            var yTilesCount = 5;
            // Columns run from -3 up to 3 on even layers or up to 4 on odd ones; with the 0.5
            // offset, odd layers span x -3.5..3.5 and even layers -3..3, both centred on the
            // origin.
            for (var i = -(xTilesCount - 1); i < xTilesCount + oddTileUnscaled; i++)
            {
                var tempList = new List<EditorTile>();
                // Rows likewise run -4..4 (9 rows) or -4..5 (10 rows); z is the layer number, so
                // higher layers sit further along z.
                for (var j = -(yTilesCount - 1); j < yTilesCount + oddTileUnscaled; j++)
                {
                    var editorTile = Instantiate(tileSquare, transform, false);
                    editorTile.transform.localPosition =
                        new Vector3(i * TILE_LENGTH - posOffset, j * TILE_LENGTH - posOffset, layerNum);
                    // _layerInfo.Count and tempList.Count equal the column and row index at this
                    // point, which is why the tile is initialised before it is added.
                    editorTile.GetComponent<EditorTile>().Initialize(this, _layerInfo.Count, tempList.Count);
                    tempList.Add(editorTile.GetComponent<EditorTile>());
                }

                _layerInfo.Add(tempList);
            }
        }

        /// <summary>
        /// Returned in column-major order: every row of column 0, then column 1, and so on.
        /// </summary>
        public List<EditorTile> GetAllFilledTilesFromLayer()
        {
            var tilesList = new List<EditorTile>();
            foreach (var tileList in _layerInfo)
            {
                foreach (var tile in tileList)
                {
                    if (tile.IsTileFilled())
                    {
                        tilesList.Add(tile);
                    }
                }
            }

            return tilesList;
        }

        public int GetLayerNum()
        {
            return _layerNum;
        }

        /// <summary>
        /// Only the mirrored cells are changed here; CheckForSymmetry skips the clicked cell
        /// itself.
        /// </summary>
        public void OnPointerDown(Tuple<int, int> clickCoord)
        {
            _isDraggingActive = true;
            CheckForSymmetry(clickCoord);
        }

        /// <summary>
        /// While a drag is active, every cell the pointer enters is mirrored as well.
        /// </summary>
        public void OnPointerEnter(Tuple<int, int> clickCoord)
        {
            if (_isDraggingActive)
            {
                CheckForSymmetry(clickCoord);
            }
        }

        public void OnPointerUp(Tuple<int, int> clickCoord)
        {
            _isDraggingActive = false;
        }

        /// <summary>
        /// SymX mirrors the row index top to bottom, SymY mirrors the column index left to right,
        /// and with both on the diagonal opposite is added too. On a 7x9 layer a click at (1,2)
        /// gives (5,2) from SymY, (1,6) from SymX and (5,6) from both. The HashSet merges equal
        /// Tuples, and a mirror that lands on the click, such as column 3 of 7, is skipped, so no
        /// cell is toggled twice.
        /// </summary>
        private void CheckForSymmetry(Tuple<int, int> clickCoord)
        {
            var isSymmetricLayoutEnabled = _editorLayerManager.GetSymXEnabled();
            var isSymmetricSymbolEnabled = _editorLayerManager.GetSymYEnabled();
            var symPointsSet = new HashSet<Tuple<int, int>>();

            if (isSymmetricLayoutEnabled && isSymmetricSymbolEnabled)
            {
                var symmetricXPoint = GetXSymmetricPoint(clickCoord.Item2);
                var symmetricYPoint = GetYSymmetricPoint(clickCoord.Item1);
                symPointsSet.Add(new Tuple<int, int>(symmetricYPoint, clickCoord.Item2));
                symPointsSet.Add(new Tuple<int, int>(clickCoord.Item1, symmetricXPoint));
                symPointsSet.Add(new Tuple<int, int>(symmetricYPoint, symmetricXPoint));
            }
            else if (isSymmetricLayoutEnabled)
            {
                var symmetricXPoint = GetXSymmetricPoint(clickCoord.Item2);
                symPointsSet.Add(new Tuple<int, int>(clickCoord.Item1, symmetricXPoint));
            }
            else if (isSymmetricSymbolEnabled)
            {
                var symmetricYPoint = GetYSymmetricPoint(clickCoord.Item1);
                symPointsSet.Add(new Tuple<int, int>(symmetricYPoint, clickCoord.Item2));
            }

            foreach (var pos in symPointsSet)
            {
                if (pos.Item1 != clickCoord.Item1 || pos.Item2 != clickCoord.Item2)
                {
                    _layerInfo[pos.Item1][pos.Item2].ActionOnTileClick(false);
                }
            }
        }

        /// <summary>
        /// Mirrors a row index: with 10 rows, row 2 maps to 10-1-2 = 7.
        /// </summary>
        private int GetXSymmetricPoint(int y)
        {
            return _layerInfo[0].Count - 1 - y;
        }

        /// <summary>
        /// Mirrors a column index: with 8 columns, column 0 maps to 7.
        /// </summary>
        private int GetYSymmetricPoint(int x)
        {
            return _layerInfo.Count - 1 - x;
        }

        public void TileNumberChanged(int tileIncOrDec)
        {
            TotalTilesChanged?.Invoke(tileIncOrDec);
        }

        /// <summary>
        /// Every tile edit is forwarded so the manager can push an undo entry for it.
        /// </summary>
        public void TileChanged(EditorTile editorTile)
        {
            TileChangedAction?.Invoke(editorTile);
        }

        public bool GetIsDraggingActive()
        {
            return _isDraggingActive;
        }

        /// <summary>
        /// Deactivating the GameObject hides all its tiles; clearing the flag lets ChangeVisibility
        /// act on this layer later.
        /// </summary>
        public void HideLayer()
        {
            gameObject.SetActive(false);
            _isLayerSelected = false;
            foreach (var tileList in _layerInfo)
            {
                foreach (var tile in tileList)
                {
                    tile.HideSelectedTile();
                }
            }
        }

        public void ShowLayer()
        {
            gameObject.SetActive(true);
            _isLayerSelected = true;
            foreach (var tileList in _layerInfo)
            {
                foreach (var tile in tileList)
                {
                    tile.ShowSelectedTile();
                }
            }
        }

        /// <summary>
        /// Tiles on layer 1 get the parent look, and tiles on every other layer the child look.
        /// </summary>
        public void ShowSymbolMode()
        {
            foreach (var tileList in _layerInfo)
            {
                foreach (var tile in tileList)
                {
                    if (_layerNum == 1)
                    {
                        tile.ShowSymbolModeParent();
                    }
                    else
                    {
                        tile.ShowSymbolModeChildren();
                    }
                }
            }
        }

        public void ShowLayoutMode()
        {
            foreach (var tileList in _layerInfo)
            {
                foreach (var tile in tileList)
                {
                    tile.ShowLayoutMode();
                }
            }
        }

        /// <summary>
        /// Recounted from the tiles on each call rather than cached.
        /// </summary>
        public int GetTilesCount()
        {
            var totalTilesCount = 0;
            foreach (var tileList in _layerInfo)
            {
                foreach (var tile in tileList)
                {
                    totalTilesCount += tile.IsTileFilled() ? 1 : 0;
                }
            }

            return totalTilesCount;
        }

        /// <summary>
        /// Has no effect on the selected layer; showing an unselected one also sets each of its
        /// tiles visible again.
        /// </summary>
        public void ChangeVisibility(bool visibility)
        {
            if (!_isLayerSelected)
            {
                if (visibility)
                {
                    gameObject.SetActive(true);
                    foreach (var tileList in _layerInfo)
                    {
                        foreach (var tile in tileList)
                        {
                            tile.ChangeVisibility(true);
                        }
                    }
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Local positions of filled tiles, in column-major order.
        /// </summary>
        public List<Vector3> GetLayersTilePosition()
        {
            var tilesPosList = new List<Vector3>();
            foreach (var tileList in _layerInfo)
            {
                foreach (var tile in tileList)
                {
                    if (tile.IsTileFilled())
                    {
                        tilesPosList.Add(tile.transform.localPosition);
                    }
                }
            }

            return tilesPosList;
        }

        public bool GetIsLayerSelected()
        {
            return _isLayerSelected;
        }

        /// <summary>
        /// i is the row and j the column, the reverse of _layerInfo's [column][row] order, matching
        /// the [row, column] arrays PopuplateLayer reads.
        /// </summary>
        public void PopuplateTile(int i, int j, List<IOverrides> overrides)
        {
            _layerInfo[j][i].MakeTileFill(false);
            _layerInfo[j][i].PopupateOverrides(overrides);
        }

        /// <summary>
        /// Scans rows bottom-up and columns left to right, writing runs of filled cells as Nt and
        /// of empty cells as Ne, with runs carrying across row ends. On a 7x9 layer where only the
        /// first two cells are filled, the string is 2t61e. tileNum is a 1-based running number
        /// across all layers; tiles with overrides are stored under it, and the updated value is
        /// returned for the next layer.
        /// </summary>
        public int GetLayerData(AllLayersData allLayersData, int tileNum)
        {
            var layerData = "";
            var tilesCount = 0;
            var emptyTilesCount = 0;
            // Height is the row count and width the column count, given the [column][row] layout.
            var layerHeight = _layerInfo[0].Count;
            var layerWidth = _layerInfo.Count;
            for (var i = 0; i < layerHeight; ++i)
            {
                for (var j = 0; j < layerWidth; ++j)
                {
                    var editorTile = _layerInfo[j][i];
                    if (editorTile.IsTileFilled())
                    {
                        if (emptyTilesCount != 0)
                        {
                            layerData += emptyTilesCount + "e";
                            emptyTilesCount = 0;
                        }

                        // Numbered in the same row-major order PopuplateLayer uses, so override
                        // keys match their tiles when a level is populated again.
                        tileNum++;
                        if (editorTile.GetOverrides().Count > 0)
                        {
                            // A separate list is built from the tile's values, though the override
                            // objects themselves are shared.
                            allLayersData.Overrides.Add(tileNum,
                                new List<IOverrides>(editorTile.GetOverrides().Values.ToList()));
                        }

                        tilesCount++;
                    }
                    else
                    {
                        if (tilesCount != 0)
                        {
                            layerData += tilesCount + "t";
                            tilesCount = 0;
                        }

                        emptyTilesCount++;
                    }
                }
            }

            // After the last cell exactly one counter is non-zero, because each cell resets the
            // other kind's run, so this flushes the final run.
            layerData += emptyTilesCount == 0 ? tilesCount + "t" : emptyTilesCount + "e";
            var layer = new LayerData();
            layer.TileData = layerData;
            layer.Height = GetLayerHeight();
            layer.Width = GetLayerWidth();
            allLayersData.LayerDatas.Add(layer);
            return tileNum;
        }

        /// <summary>
        /// Reads column 0, since every column has the same length.
        /// </summary>
        public int GetLayerHeight()
        {
            return _layerInfo[0].Count;
        }

        public int GetLayerWidth()
        {
            return _layerInfo.Count;
        }
    }
}
