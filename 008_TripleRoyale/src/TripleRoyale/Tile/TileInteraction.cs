/*
 * Turns pointer presses on a tile into plays. A press records the object under the pointer and
 * highlights the tile. A release over that same object runs HandleClick, which asks the overrides
 * whether the tap may go ahead, moves the override state machine from Revealed through Click to
 * TileRack, fires the board signals, notifies child tiles and sends tracking. The game-over and
 * animation flags come from signals registered in Initialise, which must run before any pointer
 * event and be matched by Dispose.
 */
using System;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using TripleRoyale.Tile.Overrides;
using Core;
using TripleRoyale.GameBoard;
using static Signals.GameBoardSignals;
using TripleRoyale.Tutorial;
using Transitions = TripleRoyale.Tile.Overrides.Transitions;

namespace TripleRoyale.Tile
{
    public class TileInteraction : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private Tile _tile;
        private bool _isInteractable;
        private bool _isAnimationOngoing;
        private SignalBus.SignalBus _signalBus;
        private bool _isGameOver;
        private TutorialManager _tutorialManager;
        private Action _onTileClicked;
        /// <summary>
        /// Holds the object hit on pointer down. It stays null when the press was ignored, so the
        /// next release is not a play.
        /// </summary>
        private GameObject _pointerDown;
        public void Initialise(Tile tile)
        {
            _isGameOver = false;
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _signalBus.Register<SignalOnAnimationsStartComplete>(OnAnimationsStartCompleteHandler);
            _signalBus.Register<SignalGameOver>(SignalGameOver);
            _tutorialManager = DependencyProvider.GetInstanceAsSingle<TutorialManager>();
            _tile = tile;
        }

        private void SignalGameOver(SignalGameOver signal)
        {
            _isGameOver = signal.IsGameOver;
        }

        private void OnAnimationsStartCompleteHandler(SignalOnAnimationsStartComplete data)
        {
            _isAnimationOngoing = data.IsAnimationOnGoing;
        }

        public void SetInteraction(bool isInteractable)
        {
            _isInteractable = isInteractable;
        }

        public bool GetInteraction()
        {
            return _isInteractable;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_isGameOver)
            {
                return;
            }

            // Rack taps are tracked before the interactable and animation checks, so they are
            // counted even when nothing else happens.
            if (_tile.TileCurrentArea == TileCurrentArea.TileRack)
            {
                TileRegistry tileregistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
                Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "tile_rack_tap",
                    "1", (tileregistry.GetTilesOfTileRack().Count).ToString(), "", "", "", "");
            }
            
            if (_isInteractable && !_isAnimationOngoing)
            {
                _pointerDown = eventData.pointerCurrentRaycast.gameObject;
                _tile.PlayHighlightTile();
            }
        }

        /// <summary>
        /// Handles Tile Click Behavior
        /// </summary>
        public void HandleClick()
        {
            // HandlePreClick is false when a controller blocks the tap. The play steps are then
            // skipped, but HandlePostClick below still runs.
            if (_tile.TileOverrides.HandlePreClick())
            {
                // The state machine moves to Click before listeners and children hear of the tap,
                // and it moves on to TileRack before the play signals fire.
                _tile.TileOverrides.GetOverrideStateMachine().RaiseStateMachineTransition(Transitions.RevealedToClick);
                _signalBus.Fire(new SignalOnAnyTileClicked(_tile));
                _onTileClicked?.Invoke();
                InformImmediateChildren();
            
                _tile.RemoveTileTint();
                _tile.TileOverrides.GetOverrideStateMachine().RaiseStateMachineTransition(Transitions.ClickToTileRack);
                _signalBus.Fire(new SignalTilePlayed(_tile, "tap", false));
                _signalBus.Fire(new SignalTilePlayComplete(_tile));
            
                // Turning interaction off keeps a later release from playing this tile again.
                SetInteraction(false);
                SendClickTracking();
            }
            _tile.TileOverrides.HandlePostClick();
        }

        /// <summary>
        /// Counts tiles of the tapped type among the playable play-area tiles and among the rack
        /// tiles. For example, 2 matches in play, 1 in the rack, 10 playable tiles and 7 played
        /// give the fields "2_1" and "10_7".
        /// </summary>
        private void SendClickTracking()
        {
            TileRegistry tileregistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            var playableTilesInPlayArea = tileregistry.GetPlayableTilesInPlayArea();
            int tileTypeInPlayArea = 0;
            foreach (Tile typeTile in playableTilesInPlayArea)
            {
                if (typeTile.TileModel.Tiletype == _tile.TileModel.Tiletype)
                {
                    tileTypeInPlayArea++;
                }
            }
            
            int tileTypeInTileRack = 0;
            var tileRackTiles = tileregistry.GetTileRackTiles();
            foreach (Tile typeTile in tileRackTiles)
            {
                if (typeTile.TileModel.Tiletype == _tile.TileModel.Tiletype)
                {
                    tileTypeInTileRack++;
                }
            }
            
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), 
                "tile_select", _tile.TileModel.Tiletype.ToString(), 
                tileTypeInPlayArea+"_"+tileTypeInTileRack,playableTilesInPlayArea.Count+"_"+tileregistry.GetTilePlayedInTheLevel(),
                "", "", "");
        }

        /// <summary>
        /// Tells each immediate child, listed by id in this tile's dynamic data, that this tile
        /// moved. Each id must resolve in the registry.
        /// </summary>
        private void InformImmediateChildren()
        {
            TileRegistry tileregistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            foreach (var childId in _tile.TileModel.TileDynamicData.ImmediateChildrenDynamicList)
            {
                tileregistry.GetTileFromTileId(childId).HandleParentMove(_tile);
            }
        }

        public void Dispose()
        {
            _signalBus.Unregister<SignalOnAnimationsStartComplete>(OnAnimationsStartCompleteHandler);
            _signalBus.Unregister<SignalGameOver>(SignalGameOver);
        }

        public bool IsTilePlayable()
        {
            return _isInteractable;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_isInteractable || _isAnimationOngoing || _isGameOver)
            {
                return;
            }
            
            if (_pointerDown != null)
            {
                // This code makes sure that a tile is played only if the pointer down and pointer up happen on the same tile
                // Also if the player has swiped from on tile to other, it's considered as not tile play and the watch out tint on the first tile is removed here.
                if (_pointerDown == eventData.pointerCurrentRaycast.gameObject)
                {
                    HandleClick();
                    _tile.PlayDeHighlightTile(false);
                    _pointerDown = null;
                    return;
                }
            }
            // Reached when no press was recorded or the pointer ended on another object.
            _tile.PlayDeHighlightTile(true);
            _pointerDown = null;
        }

        /// <summary>
        /// This is a multicast delegate: adding the same handler twice calls it twice, and each
        /// unregister removes one copy.
        /// </summary>
        public void RegisterForTileClick(Action onTileClicked)
        {
            _onTileClicked += onTileClicked;
        }

        public void UnregisterForTileClick(Action onTileClicked)
        {
            _onTileClicked -= onTileClicked;
        }
    }
}
