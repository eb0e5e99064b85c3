/*
 * Drives the level editor's layout mode: it wires the layer options buttons, the JSON loader and
 * an undo tool to the layer manager and layer panel list, and keeps the two in step. Each add,
 * delete or undo changes the layer manager first and then the panel holder, then re-checks whether
 * the load-from-JSON section should show. Loading a level decodes each layer's run-length tile
 * string into a grid and adds one editor layer per entry. Initialise must run before any other
 * call, and Reset unsubscribes every handler, so Initialise has to run again before the manager
 * reacts to events.
 */
using Data.ConfigData.BaseClasses;
using TripleRoyale.LevelEditor.Layer;
using UnityEngine;

namespace TripleRoyale.LevelEditor.LayoutMode
{
    public class LayoutModeManager : MonoBehaviour
    {
        [SerializeField] private EditorLayerPanelHolder editorLayerPanelHolder;
        [SerializeField] private LayerOptionsManager layerOptionsManager;
        [SerializeField] private EditorLayerManager editorLayerManager;
        [SerializeField] private TotalTilesCountHandler totalTilesCountHandler;
        [SerializeField] private LoadLayoutFromJson loadLayoutFromJson;
        /// <summary>
        /// Created fresh on every Initialise; its undo events are routed back here so that both the
        /// layer manager and the panel list are reverted.
        /// </summary>
        private UndoTool _undoTool;
        /// <summary>
        /// Holds the config last received from the loader, including any layer inserted by
        /// LoadLayout, until Reset clears it.
        /// </summary>
        private BaseLevelConfigData _loadedLevelConfigData;
        /// <summary>
        /// Subscriptions made here are removed one for one in Dispose, so any new handler added
        /// here needs a matching removal there.
        /// </summary>
        public void Initialise()
        {
            layerOptionsManager.Initialise();
            _undoTool = new UndoTool();
            _undoTool.LayerDeletionUndo += LayerDeletionUndo;
            _undoTool.LayerAdditionUndo += LayerAdditionUndo;
            _undoTool.LayerTileSelectionUndo += LayerTileSelectionUndo;
            // The layer manager gets the same undo tool whose events are handled below, so the
            // edits it records come back through these handlers.
            editorLayerManager.Initialize(_undoTool);
            editorLayerManager.TilesCountChanged += TilesCountChanged;

            loadLayoutFromJson.LoadLayoutAction += LoadLevel;
            layerOptionsManager.AddLayerAction += AddLayer;
            layerOptionsManager.DeleteLayerAction += DeleteLayer;
            layerOptionsManager.UndoAction += ExecuteUndoFunc;
            layerOptionsManager.SymXAction += ToggleSymX;
            layerOptionsManager.SymYAction += ToggleSymY;

            // Runs last, after every subscription is in place.
            editorLayerPanelHolder.Initialize(this);
        }

        private void ToggleSymY()
        {
            editorLayerManager.ToggleSymY();
        }

        private void ToggleSymX()
        {
            editorLayerManager.ToggleSymX();
        }

        /// <summary>
        /// The config is stored before it is decoded, so GetLoadedLevelConfigData returns the same
        /// object that LoadLayout changes.
        /// </summary>
        private void LoadLevel(BaseLevelConfigData levelData)
        {
            _loadedLevelConfigData = levelData;
            LoadLayout(levelData);
        }

        /// <summary>
        /// Tile strings are run-length encoded: digits build a count, 'e' skips that many cells and
        /// 't' marks that many cells as 1, filling row by row. For example, with width 4, "3e2t"
        /// skips cells 0 to 2 and then marks cells 3 and 4, which are (0,3) and (1,0).
        /// </summary>
        private void LoadLayout(BaseLevelConfigData levelData)
        {
            // When the first layer's width is odd, an empty 8 by 10 layer is inserted at index 0
            // of the passed-in list, so every loaded layer moves down one place. Tracing "80e"
            // through the loop below gives a count of 80 and then a skip of 80 cells, which leaves
            // all 80 cells at 0.
            if (levelData.LayerData.Count > 0 && levelData.LayerData[0].Width % 2 == 1)
            {
                LayerData dummyLayerData = new LayerData
                {
                    Width = 8,
                    Height = 10,
                    TileData = "80e"
                };
                levelData.LayerData.Insert(0, dummyLayerData);
            }

            // Carries the value returned by each PopuplateLayer call into the next layer's call.
            int prevTileNum = 0;
            for (int l = 0; l < levelData.LayerData.Count; l++)
            {
                LayerData layer = levelData.LayerData[l];
                int columnCount = layer.Width;
                // Rows come from Height and columns from Width; a run that goes past Height times
                // Width cells throws an index exception.
                int[,] tileArr = new int[layer.Height, columnCount];
                string tileData = layer.TileData;
                
                int count = 0;
                int pos = 0;
                for (int i = 0; i < tileData.Length; i++)
                {
                    // Any character other than a digit, 'e' or 't' reaches int.Parse in the else
                    // branch and throws a FormatException.
                    if ((tileData[i] == 'e') || (tileData[i] == 't'))
                    {
                        if (tileData[i] == 't')
                        {
                            for (int j = pos; j < pos + count; j++)
                            {
                                int row = j / columnCount;
                                int col = j % columnCount;
                                tileArr[row, col] = 1;
                            }
                        }
                        // Both markers advance the position and reset the count, so a marker with
                        // no digits before it moves nothing.
                        pos += count;
                        count = 0;
                    }
                    else
                    {
                        // Builds multi-digit counts one decimal digit at a time; "12" gives 1 and
                        // then 1 * 10 + 2 = 12.
                        count = (count * 10) + int.Parse(tileData[i].ToString());
                    }
                }
                // Goes through the same path as a user-added layer, so the load section is hidden
                // once the first layer exists.
                AddLayer();
                // Editor layers are numbered from 1, so list index l becomes layer l + 1.
                prevTileNum = editorLayerManager.PopuplateLayer(l+1, tileArr, prevTileNum, levelData.Overrides);
            }
        }

        private void LayerTileSelectionUndo(UndoData undoData)
        {
            editorLayerPanelHolder.SelectLayerPanel(undoData._newLayerNum);
        }

        /// <summary>
        /// Reverses an addition by removing the layer and one panel, then re-checks the load
        /// section.
        /// </summary>
        private void LayerAdditionUndo(UndoData undoData)
        {
            editorLayerManager.LayerAdditionUndo(undoData._editorLayer);
            editorLayerPanelHolder.DeleteLayerPanel();
            CheckLoadLayoutSection();
        }

        /// <summary>
        /// Reverses a deletion by restoring the layer and adding a panel back.
        /// </summary>
        private void LayerDeletionUndo(UndoData undoData)
        {
            editorLayerManager.LayerDeletionUndo(undoData._editorLayer);
            editorLayerPanelHolder.AddLayerPanel();
            CheckLoadLayoutSection();
        }

        private void ExecuteUndoFunc()
        {
            _undoTool.ExecuteUndo();
        }

        private void TilesCountChanged(int totalTilesCount)
        {
            totalTilesCountHandler.ChangeTilesCount(totalTilesCount);
        }

        public void AddLayer()
        {
            editorLayerManager.AddLayer();
            editorLayerPanelHolder.AddLayerPanel();
            CheckLoadLayoutSection();
        }

     
        public void DeleteLayer()
        {
            editorLayerManager.DeleteLayer();
            editorLayerPanelHolder.DeleteLayerPanel();
            CheckLoadLayoutSection();
        }

        /// <summary>
        /// The JSON loader is only offered while no layers exist, so a level can only be loaded
        /// into an empty layout.
        /// </summary>
        void CheckLoadLayoutSection()
        {
            if (editorLayerManager.GetNumLayerCreated() > 0)
            {
                loadLayoutFromJson.gameObject.SetActive(false);
            }
            else
            {
                loadLayoutFromJson.gameObject.SetActive(true);
            }
        }

        public void UpdateLayoutForLayers()
        {
            editorLayerManager.gameObject.SetActive(true);
            editorLayerManager.ShowLayoutMode();
        }

        public void SetSelectedLayer(int layerNum)
        {
            editorLayerManager.SetSelectedLayer(layerNum);
        }

        public int GetTotalNumberOfTiles()
        {
            return editorLayerManager.GetTotalNumberOfTiles();
        }

        public void ChangeVisibility(int layerNum, bool visibility)
        {
            editorLayerManager.ChangeVisibility(layerNum, visibility);
        }

        public bool TryValidateMode()
        {
            // A total of 30 tiles passes and 31 fails with a logged error.
            if (GetTotalNumberOfTiles() % 3 != 0)
            {
                Debug.LogError("The number of tiles should be in multiple of three.");
                return false;
            }
            return true;
        }

        public AllLayersData GetModeOutput()
        {
            return editorLayerManager.GetModeOutput();
        }

        public BaseLevelConfigData GetLoadedLevelConfigData()
        {
            return _loadedLevelConfigData;
        }

        /// <summary>
        /// Ends with Dispose, so later events reach no handler until Initialise is called again.
        /// </summary>
        public void Reset()
        {
            _loadedLevelConfigData = null;
            editorLayerPanelHolder.Reset();
            editorLayerManager.Reset();
            totalTilesCountHandler.Reset();
            Dispose();
        }

        /// <summary>
        /// Throws a NullReferenceException if it is reached before Initialise has created the undo
        /// tool.
        /// </summary>
        void Dispose()
        {
            _undoTool.LayerDeletionUndo -= LayerDeletionUndo;
            _undoTool.LayerAdditionUndo -= LayerAdditionUndo;
            _undoTool.LayerTileSelectionUndo -= LayerTileSelectionUndo;
            editorLayerManager.TilesCountChanged -= TilesCountChanged;

            loadLayoutFromJson.LoadLayoutAction -= LoadLevel;
            layerOptionsManager.AddLayerAction -= AddLayer;
            layerOptionsManager.DeleteLayerAction -= DeleteLayer;
            layerOptionsManager.UndoAction -= ExecuteUndoFunc;
            layerOptionsManager.SymXAction -= ToggleSymX;
            layerOptionsManager.SymYAction -= ToggleSymY;
        }

    }
}
