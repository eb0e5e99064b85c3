/*
 * Keeps a list of UndoData entries used as a stack and undoes the newest one. Layer additions and
 * deletions go to the LayerAdditionUndo and LayerDeletionUndo callbacks. A tile addition on a
 * selected layer is reverted here by calling ActionOnTileClick(true) on each recorded tile, while
 * one on an unselected layer goes to LayerTileSelectionUndo. AddUndoData appends entries, and
 * ExecuteUndo reads from the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TripleRoyale.LevelEditor.Layer;

namespace TripleRoyale.LevelEditor
{
    public class UndoTool
    {
        List<UndoData> _undoDatas;
        public Action<UndoData> LayerDeletionUndo;
        public Action<UndoData> LayerAdditionUndo;
        public Action<UndoData> LayerTileSelectionUndo;
        
        public UndoTool()
        {
            _undoDatas = new List<UndoData>();
        }

        public void AddUndoData(MoveType moveType, int prevLayerNum, int newLayerNum, EditorLayer editorLayer, List<EditorTile> editorTiles)
        {
            UndoData newUndoData = new UndoData(moveType, prevLayerNum, newLayerNum, editorLayer, editorTiles);
            _undoDatas.Add(newUndoData);
        }

        public void ExecuteUndo()
        {
            // Last() throws InvalidOperationException when no moves have been recorded.
            UndoData mostRecentData = _undoDatas.Last();
            
            switch (mostRecentData._moveType)
            {
                case MoveType.TileAddition:
                    if (mostRecentData._editorLayer.GetIsLayerSelected() == true)
                    {
                        foreach (EditorTile et in mostRecentData._editorTiles)
                        {
                            et.ActionOnTileClick(true);
                        }
                    }
                    else
                    {
                        LayerTileSelectionUndo?.Invoke(mostRecentData);
                        // This return skips the RemoveAt below, so the entry stays in the list
                        // after LayerTileSelectionUndo runs.
                        return;
                    }
                    
                    break;
                case MoveType.LayerDeletion:
                    LayerDeletionUndo?.Invoke(mostRecentData);
                    break;
                case MoveType.LayerAddition:
                    LayerAdditionUndo?.Invoke(mostRecentData);
                    break;
                
            }
            
            // Drops the entry just handled, so the one before it is undone next. Move types with
            // no case in the switch are also removed here, with no action taken.
            _undoDatas.RemoveAt(_undoDatas.Count - 1);
        }
    }
}
