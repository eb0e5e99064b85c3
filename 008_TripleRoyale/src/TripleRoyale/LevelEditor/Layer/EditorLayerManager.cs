/*
 * Owns the stack of editor layers, keyed by layer number from 1 upward in a SortedDictionary so
 * iteration goes bottom to top. Initialize must run first: it builds the dictionary, stores the
 * undo tool and subscribes to the hidden symbol manager. Layers are added and removed only at the
 * top, each change is pushed to the UndoTool, and the Undo methods reverse them on the same
 * GameObjects, which are deactivated rather than destroyed. Tile count deltas from layers feed a
 * running total reported through TilesCountChanged, while GetModeOutput and PopuplateLayer convert
 * between layers and saved data using one tile numbering across all layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.ConfigData.BaseClasses;
using Extensions;
using ObsaRio.DependencyManagement;
using TripleRoyale.LevelEditor.OverrideMode.HiddenSymbolManagerEditor;
using TripleRoyale.Tile.Overrides;
using UnityEngine;

namespace TripleRoyale.LevelEditor.Layer
{
    public class EditorLayerManager : MonoBehaviour
    {
        [SerializeField] private GameObject editorLayer;

        private SortedDictionary<int, EditorLayer> _layerMapsDict;
        private int _currentSelectedLayer;
        /// <summary>
        /// Highest layer number in use; a new layer takes the next number, and a deletion takes it
        /// back down.
        /// </summary>
        private int _numLayerCreated;
        /// <summary>
        /// Running sum of layer deltas; GetTotalNumberOfTiles recounts from the layers instead.
        /// </summary>
        private int _totalTilesCount;
        private UndoTool _undoTool;

        public Action<int> TilesCountChanged;
        private bool _symXEnabled;
        private bool _symYEnabled;
        private HiddenSymbolManager _hiddenSymbolManager;

        public void Initialize(UndoTool undoTool)
        {
            // Unsubscribing first keeps a repeated Initialize from attaching the handler twice.
            _hiddenSymbolManager = DependencyProvider.GetInstanceAsSingle<HiddenSymbolManager>();
            _hiddenSymbolManager.OnSubmitHiddenSymbolCount -= AssignHiddenTileSymbol;
            _hiddenSymbolManager.OnSubmitHiddenSymbolCount += AssignHiddenTileSymbol;
            _layerMapsDict = new SortedDictionary<int, EditorLayer>();
            _totalTilesCount = 0;
            _undoTool = undoTool;
        }

        /// <summary>
        /// Tiles already carrying the HiddenSymbol override get ApplyHiddenSymbolOnTile first; then
        /// the filled tiles are shuffled and the first numSymbols that are not on layer 1 receive
        /// it.
        /// </summary>
        private void AssignHiddenTileSymbol(int numSymbols)
        {
            // Requires layer 1 to exist; layer 1 tiles are never picked, so only filled tiles on
            // the other layers count toward numSymbols.
            if ((GetTotalNumberOfTiles() - _layerMapsDict[1].GetTilesCount()) < numSymbols)
            {
                Debug.LogError("Hidden Symbol Error: Total possible tiles count is less than the input number");
                return;
            }

            var tileList = GetAllFilledTileList();
            foreach (var tile in tileList)
            {
                if (tile.IsTileFilled() && tile.DoesOverrideTypeExistOnTile(OverrideType.HiddenSymbol))
                {
                    tile.ApplyHiddenSymbolOnTile();
                }
            }

            // Random order, so taking the first matching tiles gives a random selection.
            tileList.Shuffle();
            var numSymbolsPopulated = 0;
            foreach (var editorTile in tileList)
            {
                if (editorTile.GetLayerNum() != 1)
                {
                    editorTile.ApplyHiddenSymbolOnTile();
                    numSymbolsPopulated++;
                    if (numSymbolsPopulated >= numSymbols)
                    {
                        break;
                    }
                }
            }
        }

        private List<EditorTile> GetAllFilledTileList()
        {
            var filledTileList = new List<EditorTile>();
            foreach (var editorLayer in _layerMapsDict.Values)
            {
                // Layers are visited in ascending key order, so the list runs from the bottom
                // layer to the top.
                filledTileList = filledTileList.Concat(editorLayer.GetAllFilledTilesFromLayer()).ToList();
            }

            return filledTileList;
        }

        public void AddLayer()
        {
            // The key is the new count: with layers 1..3, the next layer is 4.
            _numLayerCreated += 1;
            if (!_layerMapsDict.ContainsKey(_numLayerCreated))
            {
                var childLayer = Instantiate(editorLayer, transform, false).GetComponent<EditorLayer>();
                childLayer.CreateLayer(_numLayerCreated, this);
                childLayer.TotalTilesChanged += TotalTilesCount;
                childLayer.TileChangedAction += TilePlayed;
                _layerMapsDict.Add(_numLayerCreated, childLayer);
                // The entry gets the previously selected layer, the new layer's number and the
                // layer object.
                _undoTool.AddUndoData(MoveType.LayerAddition, _currentSelectedLayer, _numLayerCreated, childLayer,
                    new List<EditorTile>());
                SetSelectedLayer(_numLayerCreated);
            }
        }

        private void TotalTilesCount(int tileCount)
        {
            _totalTilesCount += tileCount;
            TilesCountChanged?.Invoke(_totalTilesCount);
        }

        /// <summary>
        /// The entry is recorded against the currently selected layer, with it as both the old and
        /// new layer.
        /// </summary>
        private void TilePlayed(EditorTile editorTile)
        {
            _undoTool.AddUndoData(MoveType.TileAddition, _currentSelectedLayer, _currentSelectedLayer,
                _layerMapsDict[_currentSelectedLayer], new List<EditorTile>() { editorTile });
        }

        /// <summary>
        /// Exactly one layer stays shown; every other layer is hidden and marked unselected.
        /// </summary>
        public void SetSelectedLayer(int selectedLayer)
        {
            foreach (var layer in _layerMapsDict.Keys)
            {
                if (layer == selectedLayer)
                {
                    _layerMapsDict[layer].ShowLayer();
                }
                else
                {
                    _layerMapsDict[layer].HideLayer();
                }
            }

            _currentSelectedLayer = selectedLayer;
        }

        public void DeleteLayer()
        {
            // The last key of the sorted dictionary is the topmost layer.
            var keyToRemove = _layerMapsDict.Keys.ToList().Last();
            // Only deactivated, so LayerDeletionUndo can put the same object back.
            _layerMapsDict[keyToRemove].gameObject.SetActive(false);
            TotalTilesCount(-1 * _layerMapsDict[keyToRemove].GetTilesCount());
            _undoTool.AddUndoData(MoveType.LayerDeletion, _currentSelectedLayer, _numLayerCreated - 1,
                _layerMapsDict[keyToRemove], new List<EditorTile>());
            _layerMapsDict.Remove(keyToRemove);
            _numLayerCreated -= 1;
            // The new top layer becomes selected; with no layers left, the loop in
            // SetSelectedLayer has nothing to visit.
            SetSelectedLayer(_numLayerCreated);
        }

        /// <summary>
        /// ShowLayer marks every layer selected, so ChangeVisibility does nothing until
        /// ShowLayoutMode reselects a single layer.
        /// </summary>
        public void ShowSymbolMode()
        {
            foreach (var layer in _layerMapsDict.Values)
            {
                layer.ShowLayer();
                layer.ShowSymbolMode();
            }
        }

        public void ShowLayoutMode()
        {
            foreach (var layer in _layerMapsDict.Values)
            {
                layer.ShowLayoutMode();
            }

            SetSelectedLayer(_currentSelectedLayer);
        }

        public int GetTotalNumberOfTiles()
        {
            var totalTiles = 0;
            foreach (var kvp in _layerMapsDict)
            {
                totalTiles += kvp.Value.GetTilesCount();
            }

            return totalTiles;
        }

        public void ChangeVisibility(int layerNum, bool visibility)
        {
            _layerMapsDict[layerNum].ChangeVisibility(visibility);
        }

        /// <summary>
        /// tileNum is threaded through the layers in ascending order, so override keys are unique
        /// across the level.
        /// </summary>
        public AllLayersData GetModeOutput()
        {
            var layersData = new AllLayersData()
            {
                LayerDatas = new List<LayerData>(),
                Overrides = new Dictionary<int, List<IOverrides>>()
            };
            var tileNum = 0;
            foreach (var layer in _layerMapsDict.Values)
            {
                tileNum = layer.GetLayerData(layersData, tileNum);
            }

            return layersData;
        }

        /// <summary>
        /// Assumes the layer being undone is the top one, stored under _numLayerCreated.
        /// </summary>
        public void LayerAdditionUndo(EditorLayer undoDataEditorLayer)
        {
            undoDataEditorLayer.gameObject.SetActive(false);
            TotalTilesCount(-1 * undoDataEditorLayer.GetTilesCount());
            _layerMapsDict.Remove(_numLayerCreated);
            _numLayerCreated -= 1;
            SetSelectedLayer(_numLayerCreated);
        }

        /// <summary>
        /// Re-adding under the next number and selecting it reactivates the stored GameObject
        /// through ShowLayer.
        /// </summary>
        public void LayerDeletionUndo(EditorLayer undoDataEditorLayer)
        {
            TotalTilesCount(undoDataEditorLayer.GetTilesCount());
            _numLayerCreated += 1;
            _layerMapsDict.Add(_numLayerCreated, undoDataEditorLayer);
            SetSelectedLayer(_numLayerCreated);
        }

        /// <summary>
        /// tileInfos is indexed [row, column], with 1 marking a filled cell; cells are numbered in
        /// the same row-major order GetLayerData writes, so overridesDict keys find their tiles.
        /// Returns the updated count for the next layer.
        /// </summary>
        public int PopuplateLayer(int layerKey, int[,] tileInfos, int tileNum,
            Dictionary<int, List<IOverrides>> overridesDict = null)
        {
            for (var i = 0; i < tileInfos.GetLength(0); ++i)
            {
                for (var j = 0; j < tileInfos.GetLength(1); ++j)
                {
                    if (tileInfos[i, j] == 1)
                    {
                        tileNum++;
                        var overrides = new List<IOverrides>();
                        if (overridesDict != null && overridesDict.ContainsKey(tileNum))
                        {
                            overrides = overridesDict[tileNum];
                        }

                        _layerMapsDict[layerKey].PopuplateTile(i, j, overrides);
                    }
                }
            }

            return tileNum;
        }

        public int GetNumLayerCreated()
        {
            return _numLayerCreated;
        }

        /// <summary>
        /// Every DeleteLayer call still pushes an undo entry; afterwards the dictionary and all
        /// counters go back to their start values.
        /// </summary>
        public void Reset()
        {
            var layersCount = _layerMapsDict.Count;
            while (layersCount-- > 0)
            {
                DeleteLayer();
            }

            _layerMapsDict = new SortedDictionary<int, EditorLayer>();
            _totalTilesCount = 0;
            _currentSelectedLayer = 0;
            _numLayerCreated = 0;
        }

        public void ToggleSymY()
        {
            _symYEnabled = !_symYEnabled;
        }

        public void ToggleSymX()
        {
            _symXEnabled = !_symXEnabled;
        }

        public bool GetSymXEnabled()
        {
            return _symXEnabled;
        }

        public bool GetSymYEnabled()
        {
            return _symYEnabled;
        }
    }
}
