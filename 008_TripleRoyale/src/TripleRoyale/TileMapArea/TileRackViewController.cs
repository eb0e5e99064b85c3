/*
 * Keeps a tile rack in step at two levels: a logical list that changes at once when tiles are
 * added, removed or matched, and a visual list whose changes are queued and turned into tweens. A
 * tile entering the rack is grouped next to tiles of its type in both lists, counted per type, and
 * any type reaching three is removed from the logical rack and queued as a match. The queued match
 * is handed to the rack facade, which runs PlayMatchAnimation; that coroutine waits for the tiles'
 * move tweens to finish, discards them and only then drops them from the visual list. Initialize
 * must run before any other call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using HapticFeedback;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using TripleRoyale.GameBoard;
using TripleRoyale.Tile;
using TripleRoyale.Tutorial;
using Extensions;
using UnityEngine;

namespace TripleRoyale.TileMapArea
{
    public class TileRackViewController: IDisposable
    {
        /// <summary>
        /// Also used as the half-cycle time of the rack pulse tween.
        /// </summary>
        private const float TILE_FLY_DURATION = 0.3f;
        private const float TILE_MATCH_INTERVAL = 0.1f;
        private const float ANIMATION_DURATION = 0.25f;
        private const int SORTING_ORDER_VALUE = 2;
        /// <summary>
        /// Slot x positions start at -3 and step by 1, so slots 0 to 6 lie at x = -3 to 3.
        /// </summary>
        private const float START_X = -3f;
        private const float OFFSET = 1f;
        private const float LAYER_CHANGE_DELAY = 0.2f;
     
        private TileRackFacade _tileRackFacade;
        /// <summary>
        /// Tiles per type on the rack; a key is removed when its type is matched, but a key whose
        /// tiles were all removed singly stays with an empty list.
        /// </summary>
        private Dictionary<Tiletype, List<Tile.Tile>> _tileModelLookUp;
       
        /// <summary>
        /// Rack order used for capacity, matching and pulsing; matched tiles leave it as soon as a
        /// triple forms.
        /// </summary>
        private List<Tile.Tile> _logicalTileRack;
        private Queue<TileMoveAnimationData> _visualTileMoveQueue;
        private Queue<TileMatchAnimationData> _visualTileMatchQueue;
        /// <summary>
        /// Tiles as shown on screen; matched tiles stay here until PlayMatchAnimation finishes, so
        /// it can hold more tiles than the logical rack.
        /// </summary>
        private List<Tile.Tile> _visualTileRack;

        private Sequence _pulsateTileRackTween;
        private int _setsClearedInLevel;

        private SignalBus.SignalBus _signalBus;
        /// <summary>
        /// Guard flags that stop the two drain loops from running nested; items queued meanwhile
        /// are picked up by the loop already running.
        /// </summary>
        private bool _isParsingMoveAnimationQueue;
        private bool _isParsingMatchAnimationQueue;
        
        private TileRegistry _tileRegistry;
        private IAudioPlayerFacade _audioPlayerFacade;

        public void Initialize(TileRackFacade tileRackFacade)
        {
            _visualTileRack = new List<Tile.Tile>();
            _logicalTileRack = new List<Tile.Tile>();
            _visualTileMoveQueue = new Queue<TileMoveAnimationData>();
            _visualTileMatchQueue = new Queue<TileMatchAnimationData>();
            _tileModelLookUp = new Dictionary<Tiletype, List<Tile.Tile>>();
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _tileRackFacade = tileRackFacade;
            _setsClearedInLevel = 0;
        }

        /// <summary>
        /// Below six logical tiles any tile fits; at six a tile is accepted only if it makes a
        /// third of its type, e.g. a rack holding two A tiles accepts A but rejects a new type.
        /// </summary>
        public bool CheckTileCanBeAdded(Tile.Tile tileToAdd)
        {
            if (_logicalTileRack.Count < 6)
            {
                return true;
            }
            
            return _tileModelLookUp.ContainsKey(tileToAdd.TileModel.Tiletype) &&
                   _tileModelLookUp[tileToAdd.TileModel.Tiletype].Count == 2;
        }
        
        public void AddTileToTileRack(Tile.Tile tile)
        {
            tile.SetTileCurrentArea(TileCurrentArea.TileRack);
            // Copies the rack's current scale onto the tile, and RemoveTileFromTileRack resets it
            // to one.
            tile.gameObject.transform.localScale = _tileRackFacade.transform.localScale;
            // Runs on the tile, so Unity stops the delayed layer change if the tile's object is
            // disabled or destroyed first.
            tile.StartCoroutine(ChangeLayerAfterDelay(tile));
            if (!_tileModelLookUp.ContainsKey(tile.GetTileType()))
            {
                _tileModelLookUp.Add(tile.GetTileType(), new List<Tile.Tile>());
            }
            _tileModelLookUp[tile.GetTileType()].Add(tile);
            
            if (_logicalTileRack.Count == 0)
            {
                _logicalTileRack.Add(tile);   
            }
            else
            {
                var tileTypeFromTileRack = tile.TileModel.Tiletype;
                var foundTileFromRack = false;
                // Inserts the tile just after the run of its type; for [A, B, B, C] adding B finds
                // B at 1, steps past 2 and inserts at 3, giving [A, B, B, B, C]. With no match or
                // no later different type the tile is appended below.
                for(var i = 0; i < _logicalTileRack.Count;)
                {
                    if (_logicalTileRack[i].TileModel.Tiletype == tileTypeFromTileRack && !foundTileFromRack)
                    {
                        foundTileFromRack = true;
                        i++;
                    }
                    else if (foundTileFromRack &&
                             _logicalTileRack[i].TileModel.Tiletype != tileTypeFromTileRack &&
                             !_logicalTileRack.Contains(tile))
                    {
                        _logicalTileRack.Insert(i, tile);   
                        break;
                    }
                    else
                    {
                        i++;
                    }
                }
                
                if (!_logicalTileRack.Contains(tile))
                {
                    _logicalTileRack.Add(tile);
                }
            }
            
            // The visual add is queued and drained before the match check, so the tile's settle
            // tween is registered before any match that it completes.
            _visualTileMoveQueue.Enqueue(new TileMoveAnimationData(ActionType.Add,tile));
            DequeueAnimationData();
            CheckForLogicalMatch();
            SendTrackingForTileAdditionDeletion();
        }

        private void CheckForLogicalMatch()
        {
            // Iterates over a copy because matched keys are removed from the lookup inside the
            // loop; the lists themselves are shared, not copied.
            var tileModelLookUpCopy = new Dictionary<Tiletype, List<Tile.Tile>>(_tileModelLookUp);
            
            foreach (var pair in tileModelLookUpCopy)
            {
                // Only an exact count of three matches; CheckTileCanBeAdded keeps a type from
                // passing three.
                if (pair.Value.Count() == 3)
                {
                    foreach (var tile in pair.Value)
                    {
                        if (_logicalTileRack.Contains(tile))
                        {
                            _logicalTileRack.Remove(tile);
                        }
                    }

                    // An empty play area when a triple forms makes this the final set, so
                    // SignalGameOver with true is fired before the match animation is even queued.
                    var isLastTileSet = _tileRegistry.GetPlayAreaTiles().Count == 0;
                    if (isLastTileSet)
                    {
                        _signalBus.Fire(new SignalGameOver(true));
                    }
                    
                    // The match data gets its own copy of the tile list, which survives the key's
                    // removal a few lines below.
                    _visualTileMatchQueue.Enqueue(new TileMatchAnimationData(ActionType.Match, new List<Tile.Tile>(pair.Value), isLastTileSet));
                   
                    DequeueMatchAnimationQueue();
                    _tileModelLookUp.Remove(pair.Key);
                    
                    // Tracking is sent after the key removal so the reported type counts no longer
                    // include the matched triple.
                    SendTrackingForTileAdditionDeletion();
                    _setsClearedInLevel++;
                    SendTileSetClearedTracking(pair.Key);
                }
            }
            CheckForTilePulsateAnim();
        }

        /// <summary>
        /// Tiles not on the logical rack, for example ones already matched, only refresh the pulse
        /// state.
        /// </summary>
        public void RemoveTileFromTileRack(Tile.Tile tile)
        {
            if (!_logicalTileRack.Contains(tile))
            {
                CheckForTilePulsateAnim();
                return;
            }

            tile.gameObject.transform.localScale = Vector3.one;
            _logicalTileRack.Remove(tile);
            if (_tileModelLookUp.ContainsKey(tile.TileModel.Tiletype) &&
                _tileModelLookUp[tile.TileModel.Tiletype].Contains(tile))
            {
                _tileModelLookUp[tile.TileModel.Tiletype].Remove(tile);
                // Tracking is sent only if the lookup actually changed; the type key is kept even
                // when its list becomes empty.
                SendTrackingForTileAdditionDeletion();
            }
            
            _visualTileMoveQueue.Enqueue(new TileMoveAnimationData(ActionType.Remove, tile));
            DequeueAnimationData();
            CheckForTilePulsateAnim();
        }

        /// <summary>
        /// Drains every queued move in order: adds play a settle tween, removes only drop the tile
        /// from the visual list without moving the others.
        /// </summary>
        private void DequeueAnimationData()
        {
            if (_isParsingMoveAnimationQueue)
            {
                return;
            }
            
            _isParsingMoveAnimationQueue = true;
            
            while (_visualTileMoveQueue.Count > 0)
            {
                var tileAnimationData = _visualTileMoveQueue.Dequeue();
                switch (tileAnimationData.ActionType)
                {
                    case ActionType.Add:
                        AddVisualTiles(tileAnimationData.Tile);
                        break;
                    
                    case ActionType.Remove:
                        RemoveVisualTiles(tileAnimationData.Tile);
                        break;
                }
            }

            _isParsingMoveAnimationQueue = false;
        }

        /// <summary>
        /// Each Match item goes to the facade; items with any other action type are dequeued and
        /// dropped.
        /// </summary>
        private void DequeueMatchAnimationQueue()
        {
            if (_isParsingMatchAnimationQueue)
            {
                return;
            }
            
            _isParsingMatchAnimationQueue = true;

            while (_visualTileMatchQueue.Count > 0)
            {
                var tilesMatchAnimationData = _visualTileMatchQueue.Dequeue();
                switch (tilesMatchAnimationData.ActionType)
                {
                    case ActionType.Match:
                        _tileRackFacade.MatchVisualTiles(tilesMatchAnimationData);
                        break;
                }
            }

            _isParsingMatchAnimationQueue = false;
        }

        public IEnumerator PlayMatchAnimation(TileMatchAnimationData tilesMatchAnimationData)
        {
            var tiles = tilesMatchAnimationData.Tiles;
            // The middle tile by x gives the position for SignalTileMatched.
            var middleTile = GetMiddleTile(tiles);
            _signalBus.Fire(new SignalTileMatched(middleTile.GetTileType(),middleTile.transform.position));
            
            var isTileAnimating = true;
            // Polls once per frame until none of the matched tiles is still registered as
            // animating in TileRegistry; it always yields at least one frame, even when nothing is
            // animating.
            while (isTileAnimating)
            {
                foreach (var tile in tilesMatchAnimationData.Tiles)
                {
                    if (_tileRegistry.IsAnimatingTile(tile.TileId))
                    {
                        isTileAnimating = true;
                        break;
                    }

                    isTileAnimating = false;
                }
                yield return new WaitForEndOfFrame();
            }

            // Counts down from 2, so three tiles get sorting orders 2, 1, 0 and callback indexes
            // 1, 0, -1.
            var sortingOrder = SORTING_ORDER_VALUE;

            HapticFeedbackService.TriggerHapticFeedback(HapticFeedback.HapticType.Match);
            _audioPlayerFacade.PlayOneShot("tile_match", AudioMixerType.SFX);
            foreach (var tile in tilesMatchAnimationData.Tiles)
            {
                tile.SetSortingOrder(sortingOrder);
                var index = --sortingOrder;
                if (tilesMatchAnimationData.IsLastTileSet)
                {
                    // For the final set, the second tile's callback (index 0) asks the facade to
                    // check level completion and the third tile's callback (index -1) finishes the
                    // clear.
                    tile.PlayTileEndDiscard(() =>
                    {
                        PostLastTileClearComplete(index);

                        if (index == 0)
                        {
                            _tileRackFacade.CheckLevelComplete();
                        }
                    });
                    yield return new WaitForSeconds(TILE_MATCH_INTERVAL);
                }
                else
                {
                    tile.DiscardTile(() =>
                    {
                        PostLastTileClearComplete(index);
                    });
                    // Tiles are discarded 0.1 s apart, so each discard starts before the previous
                    // one need have ended.
                    yield return new WaitForSeconds(TILE_MATCH_INTERVAL);   
                }
            }

            // Runs after the last 0.1 s wait, independently of whether the discard callbacks have
            // fired yet.
            ClearTileFromTileList(tilesMatchAnimationData.Tiles);
        }

        /// <summary>
        /// Mirrors the logical insertion on the visual list; because matched tiles stay here until
        /// their animation ends, a new tile can be grouped next to tiles that are about to be
        /// discarded.
        /// </summary>
        private void AddVisualTiles(Tile.Tile tile)
        {
            var tileTypeFromTileRack = tile.TileModel.Tiletype;

            if (_visualTileRack.Count == 0)
            {
                _visualTileRack.Add(tile);
                tile.SetParent(_tileRackFacade.transform);
                // Registering the tile as animating is what makes PlayMatchAnimation wait for this
                // settle tween.
                _tileRegistry.RegisterAnimatingTiles(tile.TileId);
                tile.PlayTileSettleAnimation(GetPositionAtIndex(0), TILE_FLY_DURATION);
                return;
            }

            var foundTileFromRack = false;
            for(var i = 0; i < _visualTileRack.Count; i++)
            {
                if (_visualTileRack[i].GetTileType() == tileTypeFromTileRack && !foundTileFromRack)
                {
                    foundTileFromRack = true;
                }
                else if (foundTileFromRack &&
                         _visualTileRack[i].GetTileType() != tileTypeFromTileRack)
                {
                    _visualTileRack.Insert(i, tile);
                    // Rearranging after the insert also moves the new tile and shifts every later
                    // tile one slot right, before its settle tween is started to slot i.
                    RearrangeTileRack();
                    tile.SetParent(_tileRackFacade.transform);
                    _tileRegistry.RegisterAnimatingTiles(tile.TileId);
                    tile.PlayTileSettleAnimation(GetPositionAtIndex(i), TILE_FLY_DURATION);
                    break;
                }
            }
            
            if (!_visualTileRack.Contains(tile))
            {
                _visualTileRack.Add(tile);
                tile.SetParent(_tileRackFacade.transform);
                _tileRegistry.RegisterAnimatingTiles(tile.TileId);
                tile.PlayTileSettleAnimation(GetPositionAtIndex(_visualTileRack.Count - 1), TILE_FLY_DURATION);   
            }
        }

        private void RemoveVisualTiles(Tile.Tile tile)
        {
            if (_visualTileRack.Contains(tile))
            {
                _visualTileRack.Remove(tile);
            }
        }

        /// <summary>
        /// Acts only for the last tile of a match (index -1): it fires
        /// SignalOnAnimationsStartComplete with false and closes gaps by re-laying out the visual
        /// rack.
        /// </summary>
        private void PostLastTileClearComplete(int index)
        {
            if (index >= 0)
            {
                return;
            }
            
            _signalBus.Fire(new SignalOnAnimationsStartComplete(false));
            RearrangeTileRack();
        }
        
        public void RearrangeTileRack()
        {
            // Every tile is tweened over 0.25 s to the slot matching its list index, e.g. the tile
            // at index 4 to x = 1.
            for (var i = 0; i < _visualTileRack.Count; i++)
            {
                var newPosition = GetPositionAtIndex(i);
                _visualTileRack[i].UpdateTilePosition(newPosition, ANIMATION_DURATION);
            }
        }

        private Vector3 GetPositionAtIndex(int index)
        {
            return new Vector3(START_X + index * OFFSET, 0f, 0f);
        }

        private void ClearTileFromTileList(List<Tile.Tile> tileList)
        {
            foreach (var tile in tileList)
            {
                _visualTileRack.Remove(tile);
            }
        }

        private void SendTrackingForTileAdditionDeletion()
        {
            var tileTypeFrequencyString = GetTileFrequencyInString();
            
            Track.TrackCounter(
                Core.TrackingUtils.GetPuzzleKingdomTracking(),
                Core.TrackingUtils.GetPackPuzzleId(),
                Core.TrackingUtils.GetSeedIdAttemptNumber(),
                "tile_rack",
                (_tileModelLookUp.Count).ToString(),
                tileTypeFrequencyString,
                _logicalTileRack.Count.ToString(),
                "",
                "",
                ""
            );
        }

        /// <summary>
        /// Builds a string such as "A_2_B_1_" for counts A = 2 and B = 1, in the lookup's
        /// enumeration order; types whose lists became empty appear with count 0.
        /// </summary>
        private string GetTileFrequencyInString()
        {
            var tileModelLookUpWithValueCount = new Dictionary<Tiletype, int>();
            foreach (var (tiletype, tilesInLookup) in _tileModelLookUp)
            {
                tileModelLookUpWithValueCount.Add(tiletype, tilesInLookup.Count);
            }

            string returnString = "";
            foreach (var (tileType, tileCount) in tileModelLookUpWithValueCount)
            {
                returnString += $"{tileType}_{tileCount}_";
            }

            return returnString;
        }

        private void SendTileSetClearedTracking(Tiletype tileDictKey)
        {
            Track.TrackCounter(
                Core.TrackingUtils.GetPuzzleKingdomTracking(),
                Core.TrackingUtils.GetPackPuzzleId(),
                Core.TrackingUtils.GetSeedIdAttemptNumber(),
                "set_clear",
                tileDictKey.ToString(),
                (_tileRegistry.GetNumberOfTilesInPlayAreaOfType(tileDictKey) / 3).ToString(),
                _setsClearedInLevel.ToString(),
                "",
                "",
                ""
            );
        }
        
        /// <summary>
        /// Tile models in logical rack order, with matched tiles already excluded.
        /// </summary>
        public List<TileModel> GetTileMapTileList()
        {
            return _logicalTileRack.Select(tile => tile.TileModel).ToList();
        }
        
        /// <summary>
        /// Returns the live visual list, so changes made by callers alter the rack itself.
        /// </summary>
        public List<Tile.Tile> GetTilesOnRack() => _visualTileRack;
        
        public int GetSetsClearedInLevel() => _setsClearedInLevel;

        private void CheckForTilePulsateAnim()
        {
            // Five or six logical tiles start the pulse; four or fewer stop it.
            if (_logicalTileRack.Count > 4)
            {
                PulsateTileRack();
                return;
            }
            StopPulsateTileRack();
        }

        private void PulsateTileRack()
        {
            // The sequence is built once and reused while it exists: scale up to 1.15 over 0.3 s
            // and back over 0.3 s, done twice, then a 2 s pause, looped forever, so each cycle
            // lasts 3.2 s.
            if (_pulsateTileRackTween == null)
            {
                _pulsateTileRackTween = DOTween.Sequence()
                    .Append(
                        DOTween.Sequence().
                            Append(_tileRackFacade.transform.DOScale(new Vector2(1.15f, 1.15f), TILE_FLY_DURATION).SetEase(Ease.OutQuart)).
                            Append(_tileRackFacade.transform.DOScale(Vector2.one, TILE_FLY_DURATION).SetEase(Ease.InQuart)).
                            SetLoops(2))
                    .AppendInterval(2f)
                    .SetLoops(-1);
            }
        }

        public void StopPulsateTileRack()
        {
            if (_pulsateTileRackTween != null)
            {
                // Killing the tween leaves the rack at whatever scale it had, so the scale is
                // reset by hand.
                _pulsateTileRackTween.Kill();
                _pulsateTileRackTween = null;
                _tileRackFacade.transform.localScale = Vector3.one;
            }
        }

        public void Dispose()
        {
            StopPulsateTileRack();
        }

        /// <summary>
        /// Requires a non-empty list. For each tile it compares x with the next two, wrapping
        /// round, and returns the one strictly between them; for x = 2, -1, 0 the third tile is
        /// returned. If ties leave no strict middle, the first tile is used.
        /// </summary>
        private Tile.Tile GetMiddleTile(List<Tile.Tile> tileList)
        {
            for (var i = 0; i < tileList.Count; i++)
            {
                var tile1X = tileList[i].transform.position.x;
                var tile2X = tileList[(i + 1) % tileList.Count].transform.position.x;
                var tile3X = tileList[(i + 2) % tileList.Count].transform.position.x;

                if ((tile1X > tile2X && tile1X < tile3X) || (tile1X > tile3X && tile1X < tile2X))
                {
                    return tileList[i];
                }
            }
            
            return tileList[0];
        }

        /// <summary>
        /// Applies only to tiles in the visual list, which can still include tiles whose match is
        /// animating.
        /// </summary>
        public void SetTilesInTileRackLayer(int layer)
        {
            foreach (var tile in _visualTileRack)
            {
                tile.transform.SetLayer(layer);
            }
        }
        
        private IEnumerator ChangeLayerAfterDelay(Tile.Tile tile)
        {
            // The tile keeps its old layer for 0.2 s after it enters the rack, then moves to the
            // rack layer.
            yield return new WaitForSeconds(LAYER_CHANGE_DELAY);
            var _ = DependencyProvider.GetInstanceAsSingle<TutorialManager>();
           
                
            tile.transform.SetLayer(LayerIds.TileRack);
        }
    }
}
