/*
 * Shared editor state, bound as a singleton by EditorBoard. It tracks the current editor mode and
 * the tile type chosen for override mode. Sprite lookups go to GameBoardTileAssetProvider, and
 * panel and density-handler requests go back to EditorBoard. This lets code that resolves only
 * EditorManager reach the board and assets without direct references. Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using TripleRoyale.GameBoard;
using TripleRoyale.LevelEditor.FinaliseMode;
using TripleRoyale.LevelEditor.LayoutMode;
using TripleRoyale.LevelEditor.OverrideMode;
using TripleRoyale.LevelEditor.SymbolMode;
using TripleRoyale.OverLap;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using UnityEngine;

namespace TripleRoyale.LevelEditor
{
    public class EditorManager : IDisposable
    {
        private CurrentEditorMode _currentEditorMode;
        private OverrideType _currentOverrideType;
        private Tiletype _tileIconSelectedForOverrideMode;
        
        private readonly GameBoardTileAssetProvider _gameBoardTileAssetProvider;
        private readonly LayoutModeManager _layoutModeManager;
        private readonly SymbolModeManager _symbolModeManager;
        private readonly OverrideModeManager _overrideModeManager;
        private readonly FinaliseModeManager _finaliseModeManager;
        private readonly EditorBoard _editorBoard;

        /// <summary>
        /// Sets layout mode in the constructor, so the mode is defined before the board performs
        /// its first switch.
        /// </summary>
        public EditorManager(EditorBoard editorBoard, GameBoardTileAssetProvider gameBoardTileAssetProvider, LayoutModeManager layoutModeManager, SymbolModeManager symbolModeManager, OverrideModeManager overrideModeManager, FinaliseModeManager finaliseModeManager)
        {
            _editorBoard = editorBoard;
            _gameBoardTileAssetProvider = gameBoardTileAssetProvider;
            _layoutModeManager = layoutModeManager;
            _symbolModeManager = symbolModeManager;
            _overrideModeManager = overrideModeManager;
            _finaliseModeManager = finaliseModeManager;
            SetCurrentEditorMode(CurrentEditorMode.LAYOUT_MODE);
        }

        public void SetCurrentEditorMode(CurrentEditorMode currentEditorMode)
        {
            _currentEditorMode = currentEditorMode;
        }

        public CurrentEditorMode GetCurrentEditorMode()
        {
            return _currentEditorMode;
        }

        /// <summary>
        /// Stores the tile type that override mode works with, read back through
        /// GetTileIconSelectedForOverrideMode. Until this is set, the value is default(Tiletype).
        /// </summary>
        public void SetTileIconSelectedForOverrideMode(Tiletype tiletype)
        {
            _tileIconSelectedForOverrideMode = tiletype;
        }

        public Sprite GetSymbolSpriteForTileIcon(Tiletype tiletype)
        {
            return _gameBoardTileAssetProvider.GetSpriteForTile(tiletype);
        }

        public Sprite GetSpriteForOverride(OverrideType overrideType)
        {
            return _gameBoardTileAssetProvider.GetTileSpriteForOverride(overrideType);
        }

        public Tiletype GetTileIconSelectedForOverrideMode()
        {
            return _tileIconSelectedForOverrideMode;
        }

        public void ActivateSymbolDistributionPanel()
        {
            _editorBoard.ActivateSymbolDistributionPanel();
        }
        
        public void DeactivateSymbolDistributionPanel()
        {
            _editorBoard.DeactivateSymbolDistributionPanel();
        }

        /// <summary>
        /// Goes through the board to SymbolModeManager, so callers holding only EditorManager can
        /// reach the density handlers.
        /// </summary>
        public Dictionary<Tiletype,TileTypeDensityHandler> GetTileTypeDensityHandlers()
        {
            return _editorBoard.GetTileTypeDensityHandlers();
        }

        public void Dispose()
        {
        }
    }
}
