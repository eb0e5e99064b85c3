/*
 * Manages one pooled board tile by coordinating its animation, view and interaction components
 * with a per-tile override state machine. Initialise wires the components and resolves shared
 * services. InitializeOverrides must run after it, once the overrides list is complete, before any
 * member that uses TileOverrides. Blocking is tracked through the dynamic parent and child id
 * lists in TileModel: a tile with any remaining immediate parent is tinted, made non-interactive
 * and held hidden, and removing its last parent reveals it. Undo rebuilds the child lists from
 * static data and from each tile's current area, looked up in TileRegistry, then animates the tile
 * back to its model position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using ObsaRio.AssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using ObsaRio.Pooling.PublicInterfaces;
using UnityEngine;
using Extensions;
using TripleRoyale.GameBoard;
using DG.Tweening;
using TripleRoyale.Tile.Overrides;
using SignalBus;
using static Signals.GameBoardSignals;
using UnityEngine.Rendering;
using Transitions = TripleRoyale.Tile.Overrides.Transitions;

namespace TripleRoyale.Tile
{
    /// <summary>
    /// Implements IMonoPoolable: OnInitialize marks the tile live when it is taken from the pool,
    /// and OnReset marks it not live and restores rotation, layer, scale and component state so the
    /// instance can be reused.
    /// </summary>
    public class Tile : MonoBehaviour, IMonoPoolable
    {
        /// <summary>
        /// Serialized, but Initialise overwrites it; it is the key for TileRegistry lookups and for
        /// other tiles' parent and child id lists.
        /// </summary>
        [SerializeField] private int _tileId;
        [SerializeField] private TileAnimationController tileAnimationController;
        [SerializeField] private TileView tileView;
        [SerializeField] private TileInteraction tileInteraction;
        [SerializeField] private Transform tileViewTransform;

        /// <summary>
        /// Holds the list passed to Initialise by reference, so AddOverrideToList also changes the
        /// caller's list; it reaches TileOverrides when InitializeOverrides runs.
        /// </summary>
        private List<IOverrides> _overridesList;
        public TileOverrides TileOverrides;
        public TileModel TileModel { get; private set; }

        private TileRegistry _tileRegistry;

        private SignalBus.SignalBus _signalBus;
        private IAudioPlayerFacade _audioPlayerFacade;

        private Transform _gameBoard;
        private IAssetProvider _assetProvider;

        public int TileId
        {
            get => _tileId;
            set => _tileId = value;
        }

        /// <summary>
        /// Set only through SetTileCurrentArea; other tiles read it in UpdateDynamicData and
        /// CheckIfAllParentsExist to decide whether this tile still counts as being in PlayArea.
        /// </summary>
        public TileCurrentArea TileCurrentArea { get; private set; }

        public bool IsTileLive { get; private set; }

        public Transform TileViewTransform => tileViewTransform;

        /// <summary>
        /// The components are initialised before the services are resolved. TileOverrides is not
        /// created here, so InitializeOverrides must follow before any override-related call.
        /// </summary>
        public void Initialise(TileModel tileModel, int tileId, Transform gameBoard, List<IOverrides> overridesList)
        {
            _gameBoard = gameBoard;

            TileModel = tileModel;
            TileId = tileId;

            tileAnimationController.Initialise(this);
            tileView.Initialise();
            tileInteraction.Initialise(this);

            _overridesList = overridesList;

            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();

            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        #region EXTERNAL_FUNCTIONS

        /// <summary>
        /// Any remaining immediate parent blocks the tile. With one or more parent ids it is made
        /// non-interactive and tinted; with none it becomes interactive and the tint fades out.
        /// Call it again whenever the parent list changes so the visuals match the list.
        /// </summary>
        public void HandleInteractability()
        {
            if (TileModel.TileDynamicData.ImmediateParentDynamicList.Count > 0)
            {
                tileInteraction.SetInteraction(false);
                tileAnimationController.PlayTint(true);
                return;
            }

            tileInteraction.SetInteraction(true);
            tileAnimationController.PlayTint(false);
        }

        public void ForceClickOnTile()
        {
            tileInteraction.HandleClick();
        }

        public bool IsTilePlayable()
        {
            return tileInteraction.IsTilePlayable();
        }

        public void SetTileInteraction(bool isInteractable)
        {
            tileInteraction.SetInteraction(isInteractable);
        }

        public void RemoveTileTint()
        {
            tileAnimationController.PlayTint(false);
        }

        public void PlayTileSettleAudio()
        {
            tileAnimationController.PlayTileSettleAudio();
        }

        public void PlayTileTapAudio()
        {
            tileAnimationController.PlayTileTapAudio();
        }

        #endregion

        #region INTERNAL_FUNCTIONS

        /// <summary>
        /// tileIndex is passed on so the controller can play pop audio only for every fifth tile.
        /// </summary>
        public void AnimateTilePop(int tileIndex, Action callBack = null)
        {
            tileAnimationController.PlayTileInPopAnimation(tileIndex, callBack);
        }

        public void SetTileCurrentArea(TileCurrentArea tileCurrentArea)
        {
            TileCurrentArea = tileCurrentArea;
        }

        public void PlayHighlightTile()
        {
            tileAnimationController.PlayHighlightTile();
        }

        public void PlayDeHighlightTile(bool setTileLayer = false)
        {
            tileAnimationController.PlayDeHighlightTile(setTileLayer);
        }

        public void PlayTileEndDiscard(Action callBack = null)
        {
            tileAnimationController.PlayTileEndDiscard(callBack);
        }

        public void DiscardTile(Action callBack = null)
        {
            tileAnimationController.PlayDisappearAnimation(callBack);
        }

        /// <summary>
        /// The assert reports a missing model where Unity assertions are enabled; elsewhere the
        /// dereference below throws instead.
        /// </summary>
        public Tiletype GetTileType()
        {
            Debug.Assert(TileModel != null, "TileData is Empty");
            return TileModel.Tiletype;
        }

        public void SetSortingOrder(int value)
        {
            tileView.SetSortingOrder(value);
        }

        public void UpdateTileIcon(Sprite tile)
        {
            tileView.UpdateTileIcon(tile);
        }

        public Bounds GetTileVisualBounds()
        {
            return tileView.GetTileViewBounds();
        }

        #endregion



        /// <summary>
        /// Called only from OnReset. Restores identity rotation, unit scale and the Tile layer with
        /// sorting order 0, and lets each component clear its own state. It finally disposes the
        /// overrides, so TileOverrides must exist before the tile goes back to the pool.
        /// </summary>
        private void Dispose()
        {
            ResetRotation();
            ResetLayer();
            tileAnimationController.Dispose();
            tileView.Dispose();
            tileInteraction.Dispose();
            gameObject.transform.localScale = Vector3.one;

            //Dispose Other overrides completely
            TileOverrides.Dispose();
        }

        private void ResetRotation()
        {
            transform.rotation = Quaternion.identity;
        }

        private void ResetLayer()
        {
            transform.SetLayer(LayerIds.Tile);
            SetSortingOrder(0);
        }

        /// <summary>
        /// Called on a child when one of its parents leaves the board. The id is removed first so
        /// the interactability and reveal checks see the new count. Example: parents {3,7} become
        /// {7} after tile 3 moves, so the tile stays tinted. Only when tile 7 moves as well does
        /// the count reach 0 and HiddenToRevealed fire.
        /// </summary>
        public void HandleParentMove(Tile tile)
        {
            RemoveParent(tile);
            HandleInteractability();
            CheckIfAllParentsAreRemoved();
        }

        public void CheckIfAllParentsAreRemoved()
        {
            if (TileModel.TileDynamicData.ImmediateParentDynamicList.Count == 0)
            {
                TileOverrides.GetOverrideStateMachine().RaiseStateMachineTransition(Transitions.HiddenToRevealed);
            }
        }

        public void RemoveParent(Tile tile)
        {
            // List.Remove drops only the first occurrence and does nothing if the id is absent;
            // the overrides are told about the parent click either way.
            TileModel.TileDynamicData.ImmediateParentDynamicList.Remove(tile.TileId);
            TileOverrides.HandleParentClick(tile.TileId);
        }

        public void SetParent(Transform parentTransform)
        {
            transform.SetParent(parentTransform);
        }

        /// <summary>
        /// Recomputes this tile's immediate children, re-adds this tile as a parent on each of
        /// them, then refreshes their tint and interactivity.
        /// </summary>
        public void CorrectImmediateChildren()
        {
            UpdateDynamicData();
            RefreshImmediateChildrenData();
            RefreshImmediateChildrenInteractable();
        }

        /// <summary>
        /// Puts this tile back on the board. Children are recomputed and re-linked, and each child
        /// receives OnUndo before this tile is reparented and moved. The children's interactability
        /// is refreshed only after the move ends, in OnUndoVisualComplete.
        /// </summary>
        public void ExecuteUndo()
        {
            UpdateDynamicData();
            RefreshImmediateChildrenData();
            foreach (var immediateChildId in TileModel.TileDynamicData.ImmediateChildrenDynamicList)
            {
                Tile tile = _tileRegistry.GetTileFromTileId(immediateChildId);
                tile.TileOverrides.GetOverrideStateMachine()
                    .RaiseStateMachineTransition(Transitions.OnUndo);
            }

            // Reparenting first matters because the move tweens the local position, so
            // TileModel.position is read relative to the board.
            SetParent(_gameBoard);

            _audioPlayerFacade.PlayOneShot("undo_powerup");
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            MoveTileTo(TileModel.position, OnUndoVisualComplete);
            TileOverrides.GetOverrideStateMachine().RaiseStateMachineTransition(Transitions.OnUndo);
        }

        private void OnUndoVisualComplete()
        {
            RefreshImmediateChildrenInteractable();
            _signalBus.Fire(new SignalOnAnimationsStartComplete(false));
        }

        /// <summary>
        /// Derives immediate children from the static list of all children. A child still in
        /// PlayArea stays but removes its own children, since those are reached through it; a child
        /// elsewhere is dropped. Example: static {2,5,9}, tile 2 in PlayArea with children {5},
        /// tile 9 in the rack. Processing 2 gives {2,9}; 5 then removes nothing more; 9 leaves {2}.
        /// </summary>
        private void UpdateDynamicData()
        {
            // Get from static
            List<int> staticImmediateChildren = TileModel.TileStaticData.AllChildrenStaticList;

            // Duplicate of static initial data  
            List<int> newDynamicImmediateChildren = new List<int>(staticImmediateChildren);
            foreach (var childStaticTileId in staticImmediateChildren)
            {
                Tile childTile = _tileRegistry.GetTileFromTileId(childStaticTileId);
                if (childTile.TileCurrentArea == TileCurrentArea.PlayArea)
                {
                    // Enumerable.Except also drops duplicate ids from the running list.
                    newDynamicImmediateChildren = newDynamicImmediateChildren
                        .Except(childTile
                            .TileModel.TileStaticData.AllChildrenStaticList).ToList();
                }
                else
                {
                    newDynamicImmediateChildren.Remove(childStaticTileId);
                }
            }

            TileModel.TileDynamicData.ImmediateChildrenDynamicList = newDynamicImmediateChildren;
        }

        /// <summary>
        /// Adds this tile's id to each immediate child's parent list, skipping ids already present
        /// so repeated calls create no duplicates. It only adds and never removes other parents.
        /// </summary>
        private void RefreshImmediateChildrenData()
        {
            foreach (var immediateChildId in TileModel.TileDynamicData.ImmediateChildrenDynamicList)
            {
                Tile tile = _tileRegistry.GetTileFromTileId(immediateChildId);
                if (!tile.TileModel.TileDynamicData.ImmediateParentDynamicList
                        .Contains(TileId))
                {
                    tile.TileModel.TileDynamicData.ImmediateParentDynamicList
                        .Add(TileId);
                }
            }
        }

        private void RefreshImmediateChildrenInteractable()
        {
            foreach (var immediateChildId in TileModel.TileDynamicData.ImmediateChildrenDynamicList)
            {
                Tile tile = _tileRegistry.GetTileFromTileId(immediateChildId);
                tile.HandleInteractability();
            }
        }

        /// <summary>
        /// Removes parent ids whose tiles are no longer in PlayArea. Ids are collected first and
        /// removed in a second loop, because removing from a List during foreach throws
        /// InvalidOperationException. Only the list changes; tint, interaction and override state
        /// are not updated here.
        /// </summary>
        public void CheckIfAllParentsExist()
        {
            List<int> invalidParents = new List<int>();
            foreach (var parentId in TileModel.TileDynamicData.ImmediateParentDynamicList)
            {
                if (_tileRegistry.GetTileFromTileId(parentId).TileCurrentArea != TileCurrentArea.PlayArea)
                {
                    invalidParents.Add(parentId);
                }
            }

            foreach (var invalidParent in invalidParents)
            {
                TileModel.TileDynamicData.ImmediateParentDynamicList.Remove(invalidParent);
            }
        }

        public void OnCreate()
        {
            //Do Nothing
        }

        /// <summary>
        /// Pool hook on take: it resets only liveness, the view and scale, while model, id and
        /// services come from Initialise.
        /// </summary>
        public void OnInitialize()
        {
            IsTileLive = true;
            tileView.Initialise();
            gameObject.transform.localScale = Vector3.one;
        }

        public void OnReset()
        {
            IsTileLive = false;
            Dispose();
        }

        /// <summary>
        /// Based on GetHashCode, so the id belongs to this instance and not to TileId.
        /// </summary>
        public int PoolId => GetHashCode();

        /// <summary>
        /// Applies to the view child, not the tile root, so root moves from the animation
        /// controller combine with this local offset, rotation and scale.
        /// </summary>
        public void SetInitialTransform(Vector3 position, Vector3 rotation, Vector3 scale)
        {
            tileViewTransform.localPosition = position;
            tileViewTransform.localEulerAngles = rotation;
            tileViewTransform.localScale = scale;
        }

        public void RegisterForTileClick(Action onTileClicked)
        {
            tileInteraction.RegisterForTileClick(onTileClicked);
        }

        public void UnregisterForTileClick(Action onTileClicked)
        {
            tileInteraction.UnregisterForTileClick(onTileClicked);
        }

        public void PlayHintAnimation()
        {
            tileAnimationController.HintHighlight();
        }

        public void StopHintAnimation()
        {
            tileAnimationController.HintDeHighlight();
            tileView.ResetTileIconScale();
        }

        #region POWERUP_FUNCTIONS

        /// <summary>
        /// The coroutine runs on the controller's MonoBehaviour, so it stops if that component's
        /// GameObject is deactivated.
        /// </summary>
        private void MoveTileTo(Vector3 pos, Action callback = null)
        {
            tileAnimationController.StartCoroutine(tileAnimationController.MoveTileTo(pos, callback));
        }

        #endregion

        #region FLY_ANIMATION

        /// <summary>
        /// Both this and PlayTileSettleAnimation call MoveTileToPos, which either starts or
        /// retargets a board-to-rack flight or moves the tile within the rack, depending on the
        /// controller's state.
        /// </summary>
        public void UpdateTilePosition(Vector3 pos, float duration)
        {
            tileAnimationController.MoveTileToPos(pos, duration);
        }

        public void PlayTileSettleAnimation(Vector3 pos, float duration)
        {
            tileAnimationController.MoveTileToPos(pos, duration);
        }

        public bool IsTileFlyAnimationRunning()
        {
            return tileAnimationController.IsTileFlyAnimationRunning();
        }

        #endregion

        #region HELPER_FUNCTIONS

        /// <summary>
        /// Needs TileOverrides. It chooses the first override state from the parent count: no
        /// parents gives revealed, any parent gives hidden.
        /// </summary>
        public void SetTileStateAfterInitialize()
        {
            OverrideStateMachine overrideStateMachine = TileOverrides.GetOverrideStateMachine();
            if (TileModel.TileDynamicData.ImmediateParentDynamicList.Count == 0)
            {
                overrideStateMachine.RaiseStateMachineTransition(Transitions.InitializeToRevealed);
            }
            else
            {
                overrideStateMachine.RaiseStateMachineTransition(Transitions.InitializeToHidden);
            }
        }

        public void UpdateTileBg()
        {
            if (GetTileType() == Tiletype.eventStar)
            {
                tileView.SetEventTileView();
                return;
            }

            tileView.SetNormalTileView();
        }

        /// <summary>
        /// The list is null until Initialise runs; additions are meant to land before
        /// InitializeOverrides hands the list to TileOverrides.
        /// </summary>
        public void AddOverrideToList(IOverrides overrides)
        {
            _overridesList.Add(overrides);
        }

        #endregion

        /// <summary>
        /// Needs Initialise first, since it passes tileView and the stored overrides list.
        /// </summary>
        public void InitializeOverrides()
        {
            TileOverrides = new TileOverrides(this, tileView, _overridesList);
        }
    }
}
