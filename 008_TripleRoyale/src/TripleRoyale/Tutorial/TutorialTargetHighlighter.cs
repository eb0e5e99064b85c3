/*
 * Moves tutorial targets into highlight layers and restores them. Depending on the step's target
 * element, HighlightTarget moves the tile rack background and rack tiles to the tutorial highlight
 * layer. For the play-area case it also moves one play-area tile to the tile tutorial layer.
 * Initialise must run first, to create the tile list and resolve TileRackFacade.
 * TearDownAllHighlights resets the rack sprite and layers, clears the list, then runs the callback
 * it was given.
 */
using System;
using System.Collections.Generic;
using Extensions;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.Tile;
using TripleRoyale.TileMapArea;
using UnityEngine;

namespace TripleRoyale.Tutorial
{
    public class TutorialTargetHighlighter
    {
        private TileRackFacade _tileRackFacade;
        /// <summary>
        /// Holds tiles moved to the tile tutorial layer. MarkTilePlayed removes a played tile, and
        /// teardown empties the list.
        /// </summary>
        private List<Tile.Tile> _highlightedTiles;

        public void Initialise()
        {
            _highlightedTiles = new List<Tile.Tile>();
            _tileRackFacade = DependencyProvider.GetInstanceAsSingle<TileRackFacade>();
        }

        public void HighlightTarget(TargetInfo targetInfo, Tile.Tile tileToHighlight)
        {
            //set layers accordingly
            switch (targetInfo.targetElement)
            {
                case TargetElement.TileRackTile:
                    // Of the two highlight cases, only this one also switches the rack background
                    // to its glow sprite.
                    HighlightTileRackTile();
                    break;
                case TargetElement.PlayAreaMatchingTileWithTileRack:
                    HighlightPlayAreaMatchingTileWithTileRack(targetInfo.tileTypeToHighlight, tileToHighlight);
                    break;
                case TargetElement.None:
                    break;
                default:
                    Debug.LogError("Cannot Highlight this target");
                    break;
            }
        }

        private void HighlightPlayAreaMatchingTileWithTileRack(Tiletype tileType, Tile.Tile tileToHighlight)
        {
            HighlightPlayAreaMatchingTile(tileType, tileToHighlight);
            _tileRackFacade.SetTileRackBackgroundLayer(LayerIds.TutorialHighlight);
            _tileRackFacade.SetTilesInTileRackLayer(LayerIds.TutorialHighlight);
        }

        private void HighlightPlayAreaMatchingTile(Tiletype tileType, Tile.Tile tileToHighlight)
        {
            // Tiletype.none means use the tile the move finder picked; otherwise the first
            // play-area tile of that type.
            Tile.Tile tile = tileType == Tiletype.none ? tileToHighlight : GetTileFromPlayArea(tileType);
            // When the chosen tile is null, this logs and highlights nothing. That happens when no
            // tile was passed in for the none type, or when no play-area tile has the requested
            // type.
            if (tile == null)
            {
                Debug.LogError(string.Format("No tile of {0} is present in play area.", tileType));
                return;
            }

            HighlightTile(tile);
        }

        private Tile.Tile GetTileFromPlayArea(Tiletype tileType)
        {
            // Scans the play-area tiles in registry order and returns the first of the type, or
            // null if there is none.
            TileRegistry tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            List<Tile.Tile> playAreaTiles = tileRegistry.GetPlayAreaTiles();
            foreach (var playAreaTile in playAreaTiles)
            {
                if (playAreaTile.TileModel.Tiletype == tileType)
                {
                    return playAreaTile;
                }
            }

            return null;
        }

        public void MarkTilePlayed(Tile.Tile tilePlayed)
        {
            // A tile that was never highlighted leaves the list unchanged.
            if (_highlightedTiles.Contains(tilePlayed))
            {
                _highlightedTiles.Remove(tilePlayed);
            }
        }

        private void HighlightTile(Tile.Tile tile)
        {
            // Teardown does not reset this tile's layer; it only clears the list.
            tile.transform.SetLayer(LayerIds.TileTutorial);
            _highlightedTiles.Add(tile);
        }

        public void TearDownAllHighlights(Action setTutorialComplete)
        {
            // Returns the rack to the plain sprite and puts both rack layers back on TileRack,
            // which undoes either highlight case. The callback runs last, after the list is
            // cleared.
            _tileRackFacade.SetTileRackBackground(false);
            _tileRackFacade.SetTileRackBackgroundLayer(LayerIds.TileRack);
            _tileRackFacade.SetTilesInTileRackLayer(LayerIds.TileRack);
            _highlightedTiles.Clear();
            setTutorialComplete?.Invoke();
        }

        private void HighlightTileRackTile()
        {
            _tileRackFacade.SetTileRackBackground(true);
            _tileRackFacade.SetTileRackBackgroundLayer(LayerIds.TutorialHighlight);
            _tileRackFacade.SetTilesInTileRackLayer(LayerIds.TutorialHighlight);
        }

        public void Dispose()
        {
        }
    }
}
