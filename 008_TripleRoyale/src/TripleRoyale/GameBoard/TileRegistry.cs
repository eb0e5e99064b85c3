/*
 * Keeps the board's tile bookkeeping for one level: a lookup of every tile by TileId, the live
 * list of play-area tiles, the history of played tiles with an undo index built on it, animating
 * tile IDs and override snapshots. Initialise resolves the rack facade and signal bus and
 * subscribes to three signals. A played tile leaves the play area, joins the history and may
 * trigger quartile analytics; an undone tile returns to the play area and leaves the undo index; a
 * match bumps a counter. Initialise must run before any signal or rack query, and Dispose
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Extensions;
using Firebase.Analytics;
using ObsaRio.DependencyManagement;
using SignalBus;
using static Signals.GameBoardSignals;
using TripleRoyale.Powerup.Shuffle;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.TileMapArea;
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    /// <summary>
    /// This class is responsible for registering tiles in the play area and the Tile Rack.
    /// It also assigns the unique names of the tiles and remove tiles when required.
    /// </summary>
    public class TileRegistry : IDisposable
    {
        /// <summary>
        /// Filled on a tile's first AddTileToPlayArea and never pruned here, so its Count stays the
        /// number of distinct tiles registered for the level even as tiles leave the play area.
        /// </summary>
        private readonly Dictionary<int, Tile.Tile> _tileLookUpTable;
        /// <summary>
        /// Tiles currently on the board; a played tile is removed and an undone one is appended
        /// again.
        /// </summary>
        private readonly List<Tile.Tile> _playAreaTiles;
        /// <summary>
        /// Append-only move history; each index is a turn number referenced by _undoDictionary, and
        /// undone turns stay in it.
        /// </summary>
        private readonly List<Tile.Tile> _movesPlayed;
        private List<Tile.Tile> _tileRackTiles;
        /// <summary>
        /// Duplicates are allowed: RegisterAnimatingTiles does not check, and
        /// UnregisterAnimatingTiles removes one occurrence per call.
        /// </summary>
        private List<int> _animatingTiles;
        /// <summary>
        /// Per tile, Clone copies of its overrides taken by AddTileOverridesToRegistry, while
        /// _tileOverrides holds the live override objects.
        /// </summary>
        private Dictionary<Tile.Tile, List<IOverrides>> _originalTileOverrides;
        private Dictionary<Tile.Tile, List<IOverrides>> _tileOverrides;
        private int _tilePlayedInLevel;

        /// <summary>
        /// An entry is dropped once its list reaches three turns, so only types with one or two
        /// pending plays stay undoable.
        /// </summary>
        private readonly Dictionary<Tiletype, List<int>> _undoDictionary; //key is the tile type, value are the turn numbers (from _movesPlayed) where this tile was played
        /// <summary>
        /// Result of the last CalculateTurnToUndo, read later by UpdateUndoDictionaryPostUndo; a
        /// turn of -1 means nothing to undo.
        /// </summary>
        private Tiletype _tileTypeUndid;
        private int _turnUndid;

        private readonly ShufflingLogic _shufflingLogic;
        private SignalBus.SignalBus _signalBus;
        private TileRackFacade _tileRackFacade;
        private int _tileMatched;
        /// <summary>
        /// One flag per quartile, so each quartile event is sent at most once per registry
        /// instance.
        /// </summary>
        private bool[] _quartileTrackingSentStatus = new bool[3];



        public TileRegistry()
        {
            _tileLookUpTable = new Dictionary<int, Tile.Tile>();
            _playAreaTiles = new List<Tile.Tile>();
            _movesPlayed = new List<Tile.Tile>();
            _undoDictionary = new Dictionary<Tiletype, List<int>>();
            _originalTileOverrides = new Dictionary<Tile.Tile, List<IOverrides>>();
            _tileOverrides = new Dictionary<Tile.Tile, List<IOverrides>>();
            _animatingTiles = new List<int>();
            _tileTypeUndid = Tiletype.none;
            _turnUndid = -1;
            _tilePlayedInLevel = 0;
            // ShufflingLogic receives this registry and is disposed along with it.
            _shufflingLogic = new ShufflingLogic(this);
        }

        public void Initialise()
        {
            // Both come from DependencyProvider, so TileRackFacade and the signal bus must already
            // be bound, as GameSceneManager.Initialize does for the facade.
            _tileRackFacade = DependencyProvider.GetInstanceAsSingle<TileRackFacade>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _signalBus.Register<SignalTilePlayed>(OnTilePlayed);
            _signalBus.Register<SignalUndoPlayed>(OnUndoPlayed);
            _signalBus.Register<SignalTileMatched>(OnTileMatched);
        }
        
        private void OnTilePlayed(SignalTilePlayed obj)
        {
            // Removal comes first, so any SignalGameBoardTilesCleared is fired before the tile is
            // recorded in the history and before quartile tracking runs.
            RemoveTileFromPlayArea(obj.TilePlayed, obj.TrackSource);
            AddTileToMovesPlayed(obj.TilePlayed);
            SendQuartileCompleteTracking();
            // Counts every play and is not lowered by undo.
            _tilePlayedInLevel++;
        }
        private void OnTileMatched(SignalTileMatched obj)
        {
            _tileMatched++;
        }

        public int GetNumberOfMatchesDoneInLevel()
        {
            return _tileMatched;
        }
        public int GetTilePlayedInTheLevel()
        {
            return _tilePlayedInLevel;
        }
        /// <summary>
        /// Once we have added the tiles to our Tile Registry then we want to get this tile from Tile Id
        /// </summary>
        /// <param name="tileId"></param>
        /// <returns></returns>
        public Tile.Tile GetTileFromTileId(int tileId)
        {
            // Unknown IDs are logged and yield null rather than throwing.
            if (_tileLookUpTable.ContainsKey(tileId))
            {
                return _tileLookUpTable[tileId];
            }

            Debug.LogError("This tile Id is not present :" + tileId);
            return null;
        }

        private void SendQuartileCompleteTracking()
        {
            int totalTilesMatched = _tileRackFacade.GetSetsClearedInLevel();
            // Counts sets, not tiles: three tiles form one set, so 90 registered tiles give 30
            // sets, and integer division turns 91 into 30 as well.
            int totalTilesInLevel = (_tileLookUpTable.Count) / 3;
            int tracks = totalTilesInLevel - totalTilesMatched;
            // Percent of sets cleared, floored: 8 of 30 gives 26.67, floored to 26, which is
            // quartile 1, with tracks at 22 sets left.
            double percentageMatched = System.Math.Floor((((totalTilesMatched * 1.0f) / totalTilesInLevel) * 100.0f));

            // Only one branch runs per call, so if the percentage passes several thresholds
            // between plays, only the highest quartile reached is sent and the lower ones are not
            // sent later.
            if ((percentageMatched >= 25 && percentageMatched < 50) && !_quartileTrackingSentStatus[0])
            {
                FirebaseAnalytics.LogEvent("quartile_1");
                SendQuartileCompleteTracking(
                    "1",
                    tracks.ToString());
                _quartileTrackingSentStatus[0] = true;
            }
            else if ((percentageMatched >= 50 && percentageMatched < 75) && !_quartileTrackingSentStatus[1])
            {
                FirebaseAnalytics.LogEvent("quartile_2");
                SendQuartileCompleteTracking(
                    "2",
                    tracks.ToString());
                _quartileTrackingSentStatus[1] = true;
            }
            else if (percentageMatched >= 75 && !_quartileTrackingSentStatus[2])
            {
                FirebaseAnalytics.LogEvent("quartile_3");
                SendQuartileCompleteTracking(
                    "3",
                    tracks.ToString());
                _quartileTrackingSentStatus[2] = true;
            }
        }

        private void SendQuartileCompleteTracking(string trackF, string trackS)
        {
            // Sends the quartile number, the sets cleared and the remaining set count as the
            // counter's fields, alongside the separate Firebase event logged by the caller.
            Track.TrackCounter(
                TrackingUtils.GetPuzzleKingdomTracking(),
                TrackingUtils.GetPackPuzzleId(),
                TrackingUtils.GetSeedIdAttemptNumber(),
                "quartile_complete",
                trackF,
                _tileRackFacade.GetSetsClearedInLevel().ToString(),
                trackS,
                string.Empty,
                string.Empty,
                string.Empty);
        }
        /// <summary>
        /// Counts every play-area tile of the type, blocked ones included, unlike
        /// GetTilesWithSameSymbolInPlayAreaCount, which counts only playable ones.
        /// </summary>
        public int GetNumberOfTilesInPlayAreaOfType(Tiletype tileDictKey)
        {
            var count = 0;
            foreach (Tile.Tile tile in _playAreaTiles)
            {
                count += tile.TileModel.Tiletype == tileDictKey ? 1 : 0;
            }

            return count;
        }

        public void AddTileToPlayArea(Tile.Tile tile, string trackSource = "")
        {
            // There is no duplicate check on the play list; the lookup keeps the first
            // registration, so re-adding an undone tile leaves the level total unchanged.
            tile.SetTileCurrentArea(TileCurrentArea.PlayArea);
            _playAreaTiles.Add(tile);
            if (!_tileLookUpTable.ContainsKey(tile.TileId))
            {
                _tileLookUpTable.Add(tile.TileId, tile);
            }
        }

        public void AddTileOverridesToRegistry()
        {
            // Each call appends to the per-tile lists again, so calling it twice doubles the
            // entries; only tiles with at least one override get entries.
            foreach (Tile.Tile t in _tileLookUpTable.Values)
            {
                if (t.TileOverrides.OverridesList.Count > 0)
                {
                    if (!_originalTileOverrides.ContainsKey(t))
                    {
                        _originalTileOverrides.Add(t, new List<IOverrides>());
                        _tileOverrides.Add(t, new List<IOverrides>());
                    }

                    foreach (IOverrides overrides in t.TileOverrides.OverridesList)
                    {
                        _originalTileOverrides[t].Add((IOverrides)overrides.Clone());
                        _tileOverrides[t].Add(overrides);
                    }
                }
            }
        }

        private void RemoveTileFromPlayArea(Tile.Tile tile, string trackSource)
        {
            // The empty check runs after every removal, so the cleared signal fires whenever the
            // list ends up empty.
            _playAreaTiles.Remove(tile);

            if (_playAreaTiles.Count == 0)
            {
                _signalBus.Fire(new SignalGameBoardTilesCleared());
            }
        }

        public List<Tile.Tile> GetPlayAreaTiles()
        {
            // Returns the live list, so callers that modify it change the registry's play area.
            return _playAreaTiles;
        }

        public int GetPlayAreaTilesCount()
        {
            return _playAreaTiles.Count;
        }

        public List<Tile.Tile> GetPlayableTilesInPlayArea()
        {
            List<Tile.Tile> playableTilesInPlayArea = new List<Tile.Tile>();
            foreach (Tile.Tile tile in _playAreaTiles)
            {
                // A tile counts as playable when its ImmediateParentDynamicList is empty; a new
                // list is built on each call.
                if (tile.TileModel.TileDynamicData.ImmediateParentDynamicList.Count == 0)
                {
                    playableTilesInPlayArea.Add(tile);
                }
            }

            return playableTilesInPlayArea;
        }

        /// <summary>
        /// Keeps only the first playable tile found for each type; the list version below keeps
        /// all of them.
        /// </summary>
        public Dictionary<Tiletype, Tile.Tile> GetPlayableTileFromTileTypeInPlayArea()
        {
            Dictionary<Tiletype, Tile.Tile> playableTilesTypeInPlayArea = new Dictionary<Tiletype, Tile.Tile>();
            foreach (Tile.Tile tile in _playAreaTiles)
            {
                if (tile.TileModel.TileDynamicData.ImmediateParentDynamicList.Count == 0)
                {
                    if (!playableTilesTypeInPlayArea.ContainsKey(tile.TileModel.Tiletype))
                    {
                        playableTilesTypeInPlayArea.Add(tile.TileModel.Tiletype, tile);
                    }
                }
            }

            return playableTilesTypeInPlayArea;
        }

        /// <summary>
        /// Groups every playable tile by type; types with no playable tile are absent from the
        /// result.
        /// </summary>
        public Dictionary<Tiletype, List<Tile.Tile>> GetPlayableTileListFromTileTypeInPlayArea()
        {
            Dictionary<Tiletype, List<Tile.Tile>> playableTilesTypeInPlayArea =
                new Dictionary<Tiletype, List<Tile.Tile>>();
            
            foreach (Tile.Tile tile in _playAreaTiles)
            {
                Tiletype tileType = tile.TileModel.Tiletype;
                if (tile.TileModel.TileDynamicData.ImmediateParentDynamicList.Count == 0)
                {
                    if (!playableTilesTypeInPlayArea.ContainsKey(tileType))
                    {
                        playableTilesTypeInPlayArea.Add(tileType, new List<Tile.Tile>());
                    }

                    playableTilesTypeInPlayArea[tileType].Add(tile);
                }
            }

            return playableTilesTypeInPlayArea;
        }
        
        public List<TileModel> GetPlayAreaTileModel()
        {
            return GetPlayAreaTiles().Select(tile => tile.TileModel).ToList();
        }

        /// <summary>
        /// Takes in selected layers as input,
        /// gets the tiles in the play area at those layers,
        /// and segregates the tiles by their tile type
        /// </summary>
        /// <param name="layers"></param>
        /// <returns></returns>
        public Dictionary<Tiletype, List<Tile.Tile>> GetTilesInPlayAreaAtLayer(List<int> layers)
        {
            // Layers are numbered from 1 relative to the lowest z in the current play area: with z
            // values 2, 3 and 4, a tile at z 3 is layer 2. An empty play area returns an empty
            // dictionary.
            int minLayerValue = int.MaxValue;
            List<Tile.Tile> tilesInPlayArea = GetPlayAreaTiles();

            foreach (Tile.Tile tile in tilesInPlayArea)
            {
                int layer = (int)tile.TileModel.position.z;
                if (minLayerValue > layer)
                {
                    minLayerValue = layer;
                }
            }

            Dictionary<Tiletype, List<Tile.Tile>> tilesAtLayers = new Dictionary<Tiletype, List<Tile.Tile>>();
            // A layer repeated in the input adds its tiles again.
            foreach (int layerValue in layers)
            {
                foreach (Tile.Tile tile in tilesInPlayArea)
                {
                    int currentLayerValue = (int)tile.TileModel.position.z - minLayerValue + 1;
                    if (layerValue == currentLayerValue)
                    {
                        if (tilesAtLayers.ContainsKey(tile.TileModel.Tiletype))
                        {
                            tilesAtLayers[tile.TileModel.Tiletype].Add(tile);
                        }
                        else
                        {
                            tilesAtLayers.Add(tile.TileModel.Tiletype, new List<Tile.Tile> { tile });
                        }
                    }
                }
            }

            return tilesAtLayers;
        }

        public int GetTilesWithSameSymbolInPlayAreaCount(Tiletype tileType)
        {
            return GetPlayableTilesInPlayArea().Count(x => x.TileModel.Tiletype == tileType);
        }

        public List<TileModel> GetTilesOfTileRack()
        {
            return _tileRackFacade.GetTileMapTileList();
        }

        public int GetTilesWithSameSymbolInTileRackCount(Tiletype tileType)
        {
            // Reads TileModel entries from the rack facade rather than Tile objects.
            return GetTilesOfTileRack().Count(x => x.Tiletype == tileType);
        }

        public List<Tile.Tile> GetTileRackTiles()
        {
            return _tileRackFacade.GetTileRackTiles();
        }

        //Animating tile in registered to restrict cursor action on it and prevent throwing error while actions
        public void RegisterAnimatingTiles(int tileID)
        {
            _animatingTiles.Add(tileID);
        }

        public void UnregisterAnimatingTiles(int tileID)
        {
            if (_animatingTiles.Contains(tileID))
            {
                _animatingTiles.Remove(tileID);
            }
        }


        public bool IsAnimatingTile(int tileID)
        {
            return _animatingTiles.Contains(tileID);
        }


        private void AddTileToMovesPlayed(Tile.Tile tile)
        {
            _movesPlayed.Add(tile);
            // Must follow the append above, since the undo index records _movesPlayed.Count - 1 as
            // this play's turn.
            AddTileToUndoDictionary(tile);
        }

        private void AddTileToUndoDictionary(Tile.Tile tile)
        {
            if (_undoDictionary.ContainsKey(tile.TileModel.Tiletype))
            {
                _undoDictionary[tile.TileModel.Tiletype].Add(_movesPlayed.Count - 1);
            }
            else
            {
                _undoDictionary.Add(tile.TileModel.Tiletype, new List<int>());
                _undoDictionary[tile.TileModel.Tiletype].Add(_movesPlayed.Count - 1);
            }

            // Example: playing types A, B, A gives A [0, 2] and B [1]; a third A at turn 3 fills
            // the set and removes A from the undo index.
            if (_undoDictionary[tile.TileModel.Tiletype].Count == 3)
            {
                _undoDictionary.Remove(tile.TileModel.Tiletype);
            }
        }

        public bool IsUndoAvailable()
        {
            // True while any type has one or two pending plays.
            return _undoDictionary.Count > 0;
        }

        public bool IsAnimationRunningOnTileToUndo()
        {
            // Call only when IsUndoAvailable is true: with nothing to undo, GetTileToUndo returns
            // null and the next line throws NullReferenceException.
            Tile.Tile tileToUndo = GetTileToUndo();
            return tileToUndo.IsTileFlyAnimationRunning();
        }

        public Tiletype ExecuteUndo()
        {
            Tile.Tile tileToUndo = GetTileToUndo();
            if (tileToUndo == null)
            {
                Debug.LogError("Undo triggered when nothing was available to undo");
                return Tiletype.none;
            }

            tileToUndo.ExecuteUndo();
            // Sets the tile transform's layer to LayerIds.Tile before the undo signal fires;
            // OnUndoPlayed in this class also handles that signal by returning the tile to the
            // play area.
            tileToUndo.transform.SetLayer(LayerIds.Tile);
            _signalBus.Fire(new SignalUndoPlayed(tileToUndo));
            return tileToUndo.GetTileType();
        }

        private Tile.Tile GetTileToUndo()
        {
            // Recomputes and caches _tileTypeUndid and _turnUndid, which
            // UpdateUndoDictionaryPostUndo later reads.
            CalculateTurnToUndo();
            if (_turnUndid == -1)
            {
                return null;
            }

            return _movesPlayed[_turnUndid];
        }

        private void CalculateTurnToUndo()
        {
            _tileTypeUndid = Tiletype.none;
            _turnUndid = -1;
            // Picks the highest turn across all types, which is the most recent pending play: with
            // A [0, 2] and B [1] the result is turn 2, type A.
            foreach (KeyValuePair<Tiletype, List<int>> keyval in _undoDictionary)
            {
                foreach (int value in keyval.Value)
                {
                    if (_turnUndid < value)
                    {
                        _tileTypeUndid = keyval.Key;
                        _turnUndid = value;
                    }
                }
            }
        }

        private void UpdateUndoDictionaryPostUndo(Tile.Tile tilePlayed)
        {
            Tiletype tileType = tilePlayed.GetTileType();

            // Removes the cached turn from the cached type's list, so A [0, 2] becomes A [0]; the
            // entry is dropped once its list is empty.
            if (_undoDictionary.ContainsKey(tileType))
            {
                if (_undoDictionary[_tileTypeUndid].Contains(_turnUndid))
                {
                    _undoDictionary[_tileTypeUndid].Remove(_turnUndid);
                }
            }

            if (_undoDictionary[tileType].Count == 0)
            {
                _undoDictionary.Remove(tileType);
            }
        }

        private void OnUndoPlayed(SignalUndoPlayed obj)
        {
            Tile.Tile tile = obj.TilePlayed;
            // Re-adding leaves the lookup unchanged; the history is not trimmed, and replaying
            // this tile later appends a new turn.
            AddTileToPlayArea(tile, "undo");
            tile.HandleInteractability();
            UpdateUndoDictionaryPostUndo(tile);
        }

        ////////////////Shuffle code //////////
        public void ShuffleTiles()
        {
            // Passes -1 for both shuffle parameters, where the cheat entry point below passes
            // caller-chosen values.
            _shufflingLogic.Shuffle(-1, -1);
        }

        public void ShuffleTilesForGameCheats(int windowSize, int sameSymbolAffinity)
        {
            _shufflingLogic.Shuffle(windowSize, sameSymbolAffinity);
        }

        /////shuffle code ends//////////////

        public int GetTotalTilesAtStartOfLevel()
        {
            // Because the lookup is never pruned, this stays the count of distinct tiles
            // registered, wherever they now are.
            return _tileLookUpTable.Count;
        }

        public List<Tile.Tile> GetAllTilesWithSameTileType(Tiletype tiletype)
        {
            List<Tile.Tile> tiles = new List<Tile.Tile>();
            // Searches the whole lookup, so tiles in the rack or already played are included.
            foreach (Tile.Tile tile in _tileLookUpTable.Values)
            {
                if (tile.GetTileType() == tiletype)
                {
                    tiles.Add(tile);
                }
            }

            return tiles;
        }

        public int GetTotalOverridesOfType(OverrideType overrideType)
        {
            // Counts tiles that have at least one override of the type, not the override objects
            // themselves.
            return _tileOverrides.Count(x => x.Value.Any(y => y.OverrideType == overrideType));
        }

        public void Dispose()
        {
            _shufflingLogic.Dispose();
            // Unsubscribes the handlers registered in Initialise, which must have run so that
            // _signalBus is set.
            _signalBus.Unregister<SignalTilePlayed>(OnTilePlayed);
            _signalBus.Unregister<SignalUndoPlayed>(OnUndoPlayed);
            _signalBus.Unregister<SignalTileMatched>(OnTileMatched);
        }
    }
}
