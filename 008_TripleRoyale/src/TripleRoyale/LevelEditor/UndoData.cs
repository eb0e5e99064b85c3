/*
 * Read-only record of one undoable editor move: its move type, the layer numbers before and after,
 * the layer involved and the tiles affected. Only the constructor sets the properties, and the
 * tile list is kept by reference.
 */
using System.Collections.Generic;
using TripleRoyale.LevelEditor.Layer;

namespace TripleRoyale.LevelEditor
{
    public class UndoData
    {
        public MoveType _moveType { get; private set; }
        public int _newLayerNum { get; private set; }
        public int _prevLayerNum { get; private set; }
        public EditorLayer _editorLayer { get; private set; }
        public List<EditorTile> _editorTiles { get; private set; }

        public UndoData(MoveType moveType, int prevLayerNum, int newLayerNum, EditorLayer editorLayer, List<EditorTile> editorTiles)
        {
            _moveType = moveType;
            _prevLayerNum = prevLayerNum;
            _newLayerNum = newLayerNum;
            _editorLayer = editorLayer;
            _editorTiles = editorTiles;
        }
    }
}
