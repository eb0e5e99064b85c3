/*
 * Connects the signal bus and gameplay screen to the tile rack view. It reacts to tile-played and
 * undo signals by adding or removing rack tiles through a TileRackViewController, and it raises
 * the win or lose state-machine transitions. Initialize must run before any other member, because
 * it resolves the registry, signal bus and asset provider and creates the view controller that
 * most public methods forward to. The two data classes carry an action type with one tile, or with
 * a set of tiles, to the rack animations. The rack in/out tweens and the background sprite and
 * layer setters are what TutorialTargetHighlighter calls.
 */
using System;
using System.Collections.Generic;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using TripleRoyale.GameBoard;
using TripleRoyale.Tile;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using GameBoardTileAssetProvider = TripleRoyale.GameBoard.GameBoardTileAssetProvider;

namespace TripleRoyale.TileMapArea
{
    public class TileMoveAnimationData
    {
        /*
         * This data will be used for Animation when TILE is moved to DISCARD AREA
         */

        public readonly ActionType ActionType;
        public readonly Tile.Tile Tile;

        public TileMoveAnimationData(ActionType actionType, Tile.Tile tile)
        {
            ActionType = actionType;
            Tile = tile;
        }
    }

    public class TileMatchAnimationData
    {
        /*
         * This data will be used for Animation when 3 tiles of same type matches
         */

        public readonly ActionType ActionType;
        public readonly List<Tile.Tile> Tiles;
        public readonly bool IsLastTileSet;

        /// <summary>
        /// When the caller omits isLastTileSet it defaults to false. Tiles keeps the caller's list
        /// reference, so later changes to that list show through.
        /// </summary>
        public TileMatchAnimationData(ActionType actionType, List<Tile.Tile> tiles, bool isLastTileSet = false)
        {
            ActionType = actionType;
            Tiles = tiles;
            IsLastTileSet = isLastTileSet;
        }
    }

    public class TileRackFacade : MonoBehaviour, IDisposable, IPointerDownHandler
    {
        private TileRegistry _tileRegistry;
        private TileRackViewController _tileRackViewController;

        private SignalBus.SignalBus _signalBus;
        private GameplayScreen _gameplayScreen;

        [SerializeField] private Transform backgroundImageTransform;
        [SerializeField] private DoTweenAnimationSequencer tileRackIn;
        [SerializeField] private DoTweenAnimationSequencer tileRackOut;
        [SerializeField] private SpriteRenderer backgroundImage;

        /// <summary>
        /// Used for Bg and Bg Glow
        /// </summary>
        private GameBoardTileAssetProvider _gameBoardTileAssetProvider;
        
        /// <summary>
        /// _isRackIn lets each rack tween play only on a real state change. _levelCompleted lets
        /// CheckLevelComplete raise GameWin at most once.
        /// </summary>
        private bool _isRackIn;
        private bool _levelCompleted;

        public void Initialize(GameplayScreen gameplayScreen)
        {
            _isRackIn = false;
            _levelCompleted = false;
            // The background starts at zero Y scale and 0.7 X scale, so it has no visible height
            // until something rescales it.
            backgroundImageTransform.localScale = new Vector3(0.7f, 0f, 1f);

            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _tileRackViewController = new TileRackViewController();
            // The view controller is created for this facade and receives it, and it must exist
            // before the signal handlers registered below can run.
            _tileRackViewController.Initialize(this);
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _gameBoardTileAssetProvider = DependencyProvider.GetInstanceAsSingle<GameBoardTileAssetProvider>();

            // Registration comes after the registry, view controller and asset provider are set,
            // because AddTileToTileRack uses the view controller straight away.
            _signalBus.Register<SignalTilePlayed>(AddTileToTileRack);
            _signalBus.Register<SignalUndoPlayed>(OnUndoPlayed);
            _gameplayScreen = gameplayScreen;
            // Starts with the plain, non-glow background, which needs _gameBoardTileAssetProvider
            // resolved above.
            SetTileRackBackground();
        }

        private void AddTileToTileRack(SignalTilePlayed data)
        {
            // The flag is true when the view controller reports that the tile fits or a power-up
            // was used. The tile is added either way, and only a false flag ends the game.
            // Example: a tile that does not fit, with DidUsePowerUp false, gives false, so it is
            // still added and the loss path runs.
            bool isTileRackFull =
                _tileRackViewController.CheckTileCanBeAdded(data.TilePlayed) || data.DidUsePowerUp;
            _tileRackViewController.AddTileToTileRack(data.TilePlayed);
            if (!isTileRackFull)
            {
                // The game-over signals fire at once, while the lose transition waits 0.3 s
                // through Invoke. nameof keeps that string in step if TriggerLevelLose is renamed.
                _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
                _signalBus.Fire(new SignalGameOver(true));
                Invoke(nameof(TriggerLevelLose), 0.3f);
                _tileRackViewController.StopPulsateTileRack();
            }
        }

        private void TriggerLevelLose()
        {
            _gameplayScreen.RaiseStateMachineTransition(Transitions.GameLoseTileRackFill);
        }

        public void RearrangeTileRack()
        {
            _tileRackViewController.RearrangeTileRack();
        }

        public void CheckLevelComplete()
        {
            // A win needs the play-area tile list to be empty, and the flag stops later calls from
            // raising GameWin a second time.
            if (!_levelCompleted && _tileRegistry.GetPlayAreaTiles().Count <= 0)
            {
                _levelCompleted = true;
                _gameplayScreen.RaiseStateMachineTransition(Transitions.GameWin);
            }
        }

        public void MatchVisualTiles(TileMatchAnimationData discardTileList)
        {
            // The coroutine runs on this MonoBehaviour, so it stops if this GameObject is
            // deactivated or destroyed.
            StartCoroutine(_tileRackViewController.PlayMatchAnimation(discardTileList));
        }

        private void OnUndoPlayed(SignalUndoPlayed obj)
        {
            // Undo takes the signalled tile off the rack and then rearranges the rack tiles that
            // remain.
            _tileRackViewController.RemoveTileFromTileRack(obj.TilePlayed);
            RearrangeTileRack();
        }

        public List<TileModel> GetTileMapTileList()
        {
            return _tileRackViewController.GetTileMapTileList();
        }

        public List<Tile.Tile> GetTileRackTiles()
        {
            return _tileRackViewController.GetTilesOnRack();
        }

        public void Dispose()
        {
            _signalBus.Unregister<SignalTilePlayed>(AddTileToTileRack);
            _signalBus.Unregister<SignalUndoPlayed>(OnUndoPlayed);
            // The null-conditional allows Dispose to reach this line even when no view controller
            // was created.
            _tileRackViewController?.Dispose();
        }

        /// <summary>
        /// AnimateIn plays the in tween only once, however often it is called, until AnimateOut
        /// clears the flag, and the same holds the other way round.
        /// </summary>
        public void AnimateIn()
        {
            if (!_isRackIn)
            {
                _isRackIn = true;
                tileRackIn.Play();
            }
        }

        public void AnimateOut()
        {
            if (_isRackIn)
            {
                _isRackIn = false;
                tileRackOut.Play();
            }
        }

        /// <summary>
        /// Only the background object's own layer changes here, because setting gameObject.layer
        /// does not affect its children.
        /// </summary>
        public void SetTileRackBackgroundLayer(int layer)
        {
            backgroundImageTransform.gameObject.layer = layer;
        }

        public void SetTilesInTileRackLayer(int layer)
        {
            _tileRackViewController.SetTilesInTileRackLayer(layer);
        }

        public void SetTileRackBackground(bool glow = false)
        {
            backgroundImage.sprite = glow
                ? _gameBoardTileAssetProvider.GetTileRackGlowBg()
                : _gameBoardTileAssetProvider.GetTileRackBg();
        }

        public int GetSetsClearedInLevel()
        {
            return _tileRackViewController.GetSetsClearedInLevel();
        }

        /// <summary>
        /// Each pointer press on the rack logs a tile_rack_tap counter. Its last value is the
        /// number of entries in GetTileMapTileList.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            Track.TrackCounter(Core.TrackingUtils.GetPuzzleKingdomTracking(), Core.TrackingUtils.GetPackPuzzleId(),
                Core.TrackingUtils.GetSeedIdAttemptNumber(), "tile_rack_tap", "0",
                GetTileMapTileList().Count.ToString());
        }
    }
}
