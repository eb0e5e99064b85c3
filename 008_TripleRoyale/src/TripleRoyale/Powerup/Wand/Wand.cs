/*
 * Runs the Wand power-up button. It picks one of five visual states from the unlock level,
 * inventory, ad availability and connectivity. A click shows a locked toast, spends a Wand, or
 * asks PowerUpManager to offer a rewarded ad. Using the Wand picks a tile type from the rack or
 * the play area, removes enough matching play-area tiles to make a triple, fires the tile signals
 * and repairs parent and child links. A signal-bus flag blocks clicks while animations run, and a
 * game-over signal blocks them entirely. Initialise must run first, and Dispose removes its signal
 * registrations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using SignalBus;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.GameBoard;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using UnityEngine;

namespace TripleRoyale.Powerup.Wand
{
    public class Wand : PowerUpViewBase
    {
        private PowerUpManager _powerUpManager;
        private SignalBus.SignalBus _signalBus;
        private TileRegistry _tileRegistry;
        private Managers.LevelManager _levelManager;
        private IAudioPlayerFacade _audioPlayerFacade;
        /// <summary>
        /// Set from SignalGameOver; while true, OnClick does nothing.
        /// </summary>
        private bool _isGameOver;

        /// <summary>
        /// Services and signal handlers are set up before SetupView, which reads PowerUpManager and
        /// LevelManager. The ad callbacks are registered after that, and base.Initialise runs last.
        /// </summary>
        public override void Initialise(params System.Object[] args)
        {
            _isGameOver = false;
            _powerUpManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            _signalBus.Register<SignalOnAnimationsStartComplete>(SetCanPowerUpBeUsed);
            _signalBus.Register<SignalGameOver>(SignalGameOver);
            

            IsAnimationOnGoing = false;
            SetupView();
            RegisterForCallbacks();
            base.Initialise(args);
        }

        private void SignalGameOver(SignalGameOver signal)
        {
            _isGameOver = signal.IsGameOver;
        }

        /// <summary>
        /// This handler also receives the signals the class fires itself: true from ExecuteWand
        /// blocks further clicks, and false from OnAdWatchFailure allows them again.
        /// </summary>
        private void SetCanPowerUpBeUsed(SignalOnAnimationsStartComplete signalData)
        {
            IsAnimationOnGoing = signalData.IsAnimationOnGoing;
        }

        /// <summary>
        /// Registers ExecuteWandPostAd and OnAdWatchFailure with PowerUpManager for the Wand type;
        /// TryExecutingWand relies on these when the inventory is empty.
        /// </summary>
        private void RegisterForCallbacks()
        {
            _powerUpManager.RegisterForCallbacks(PowerUpType.Wand, ExecuteWandPostAd, OnAdWatchFailure);
        }

        /// <summary>
        /// State priority: locked first, then a positive inventory shown as a number, then an
        /// available ad, then no internet, and otherwise loading. For example, with zero wands, no
        /// ad ready and a working connection, the button shows the loading sprite but stays active.
        /// </summary>
        public void SetupView()
        {
            if(IsPowerUpUnlocked()==false)
            {
                SwitchToLockedState();
                return;
            }

            inventoryHolder.gameObject.SetActive(true);
            int wandInInventory = _powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Wand);
            if (wandInInventory > 0)
            {
                SwitchToUsableState(wandInInventory);
                return;
            }

            if (_powerUpManager.IsAdsAvailable())
            {
                SwitchToAdsState();
                return;
            }

            if (!ConnectionWrapper.IsInternetConnected(false))
            {
                SwitchToNoInternetState();
                return;
            }
            
            SwitchToLoadingState();

        }

        private void SwitchToLoadingState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Wand_Active");
            
            adLabel.gameObject.SetActive(false);
            count.gameObject.SetActive(false);
            
            adLabel.gameObject.SetActive(true);
            adLabel.sprite = loadingSprite;
            inventoryHolder.color = loading;
            lockBanner.gameObject.SetActive(false);
        }
        /// <summary>
        /// Apart from the locked state, this is the only state that disables the button.
        /// </summary>
        private void SwitchToNoInternetState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Disabled, "Wand_Disable");
            
            count.gameObject.SetActive(false);
            
            adLabel.gameObject.SetActive(true);
            adLabel.sprite = noInternetSprite;
            inventoryHolder.color = noInternet;
            lockBanner.gameObject.SetActive(false);
        }

        private void SwitchToAdsState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Wand_Active");
            
            count.gameObject.SetActive(true);
            count.text = AD_LABEL;
            count.color = adLabelColor;

            adLabel.gameObject.SetActive(false);
            inventoryHolder.color = adsBackground;
            
            lockBanner.gameObject.SetActive(false);
        }

        private void SwitchToUsableState(int wandInInventory)
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Wand_Active");
            count.gameObject.SetActive(true);
            count.text = wandInInventory.ToString();
            count.color = labelColor;

            adLabel.gameObject.SetActive(false);
            inventoryHolder.color = inventory;
            lockBanner.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// The level 4 shown on the banner matches the threshold used in IsPowerUpUnlocked and
        /// IsLevelPowerUpUnlockLevel.
        /// </summary>
        private void SwitchToLockedState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Disabled, "Wand_Disable");
            
            inventoryHolder.color = inventory;
            
            adLabel.sprite = lockSprite;
            adLabel.color = labelColor;
            
            unlockLevel.text = string.Format(UNLOCK_LEVEL_FORMAT, 4);
            
            lockBanner.gameObject.SetActive(true);
            
            inventoryHolder.gameObject.SetActive(true);
            adLabel.gameObject.SetActive(true);
            count.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clicks are dropped after game over. A locked Wand shows a pooled toast that goes back to
        /// the pool when its tween finishes. An unlocked one runs only when no animation is flagged
        /// and the base class's CanPowerUpBeUsed agrees.
        /// </summary>
        public override void OnClick()
        {
            if (_isGameOver)
            {
                return;
            }
            
            if (IsPowerUpUnlocked()==false)
            {
                Track.TrackCounter("dialog",
                    TrackingUtils.GetPackId(),
                    TrackingUtils.GetPuzzleId(),
                    "toaster",
                    "powerup_locked",
                    "wand");

                ToasterViewHandler toaster = powerUpToasterProvider.GetToasterFromPool();
                toaster.SetParent(toasterHolder);
                toaster.UpdateToasterLabel(string.Format("Unlocks at Level {0}", 4));
                toaster.PlayToasterIn(() =>
                                       {
                    powerUpToasterProvider.ReturnToasterToPool(toaster);
                                       });
            }
            else if (!IsAnimationOnGoing && CanPowerUpBeUsed())
            {
                TryExecutingWand();
            }
        }

        /// <summary>
        /// A successful deduction uses the Wand straight away. Otherwise AdWatchInProgress is set
        /// and PowerUpManager handles the shortfall, which can end in ExecuteWandPostAd or
        /// OnAdWatchFailure.
        /// </summary>
        private void TryExecutingWand()
        {
            var isSuccess = _powerUpManager.TryDeductPowerUp(PowerUpType.Wand);
            if (isSuccess)
            {
                _powerUpManager.SendPowerUpClickTracking(PowerUpType.Wand, "spend");
                ExecuteWand();
            }
            else
            {
                AdWatchInProgress = true;
                _powerUpManager.HandleOutOfPowerUp(PowerUpType.Wand);
            }
        }

        /// <summary>
        /// Clears the ad flag and fires the animation signal with false so the button accepts
        /// clicks again.
        /// </summary>
        private void OnAdWatchFailure()
        {
            AdWatchInProgress = false;
            _signalBus.Fire(new SignalOnAnimationsStartComplete(false));
            SendWatchToEarnTracking("fail");
            SendWandTracking("fail", "ad_failed");
        }
        
        private void SendWandTracking(string trackF, string trackG)
        {
            // The layout id joins the rack and play-area tile counts; for example, 2 rack tiles
            // and 40 play tiles give "2_40".
            string layoutId = _tileRegistry.GetTilesOfTileRack().Count + "_" + _tileRegistry.GetPlayAreaTiles().Count;
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(),
                TrackingUtils.GetSeedIdAttemptNumber(),
                "wand", trackF, trackG, layoutId);
        }

        private void SendWatchToEarnTracking(string trackF)
        {
            Track.TrackCounter("dialog",
                TrackingUtils.GetPackId(),
                TrackingUtils.GetPuzzleId(),
                "w2e",
                trackF,
                "wand",
                TrackingUtils.GetAdType());
        }
        
        /// <summary>
        /// The Wand runs after a half-second delay in ExecuteWandCoroutine, so the "grant" event is
        /// sent before any tiles are actually removed.
        /// </summary>
        private void ExecuteWandPostAd()
        {
            AdWatchInProgress = false;
            SendWatchToEarnTracking("success");
            StartCoroutine(ExecuteWandCoroutine());
            SendWatchToEarnTracking("grant");
        }

        private IEnumerator ExecuteWandCoroutine()
        {
            yield return new WaitForSeconds(0.5f);
            ExecuteWand();
        }
        
        private void ExecuteWand()
        {
            // Flags animations as ongoing before any tile changes, so repeated clicks are blocked.
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            GameEvents.Log("wand");
            _signalBus.Fire<SignalPowerUpPlayed>();
            //fetching tiles in tile rack
            List<TileModel> tilesInTileRack = _tileRegistry.GetTilesOfTileRack();
            List<Tile.Tile> tilesInPlayArea = _tileRegistry.GetPlayAreaTiles();
            
            //finding the tile icon that needs to be removed
            Tiletype tileIconToRemove = Tiletype.none;
            // tileCount is how many tiles of the chosen type already sit in the rack. The first
            // rack tile is the default choice, with a count of 1. If two adjacent rack entries
            // share a type, that type wins with a count of 2. For example, a rack of A, B, B picks
            // B with 2, and a rack of A, C picks A with 1.
            int tileCount = 0;
            if (tilesInTileRack.Count > 0)
            {
                tileIconToRemove = tilesInTileRack[0].Tiletype;
                tileCount = 1;
            }
            for (int i = 1; i < tilesInTileRack.Count; ++i)
            {
                if (tilesInTileRack[i].Tiletype == tilesInTileRack[i - 1].Tiletype)
                {
                    tileIconToRemove = tilesInTileRack[i].Tiletype;
                    tileCount = 2;
                    break;
                }
            }

            //if the rack is empty, then find the tile icon from play area
            if (tileIconToRemove == Tiletype.none)
            {
                // With an empty rack, the first play-area tile's type is used and tileCount stays
                // 0, so all three tiles come from the play area.
                if (tilesInPlayArea.Count > 0)
                {
                    tileIconToRemove = tilesInPlayArea[0].GetTileType();
                }
                else
                {
                    Debug.LogError("Cant use wand power up");
                    return;
                }
            }
            _audioPlayerFacade.PlayOneShot("magic_powerup");
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            SendWandTracking("success", tileIconToRemove.ToString());
            RemoveTilesUsingWand(tileIconToRemove,tileCount);
            
            // Rebuilds the button so the reduced inventory, or a new state, is shown.
            SetupView();
        }

        private void RemoveTilesUsingWand(Tiletype tileIconToRemove, int tileCount)
        {
            List<Tile.Tile> tilesInPlayArea = _tileRegistry.GetPlayAreaTiles();

            List<Tile.Tile> matchingTileInPlayArea = new List<Tile.Tile>();

            // Fixed before the scan: a rack pair needs 1 more tile, a single rack tile needs 2,
            // and an empty rack needs 3.
            int tilesNeeded = 3 - tileCount;
            

            for (int i = 0; i < tilesInPlayArea.Count; ++i)
            {
                Tile.Tile tile = tilesInPlayArea[i];
                //tiles with a hidden symbol go to the back of the list
                if (tile.GetTileType() == tileIconToRemove && tile.TileCurrentArea == TileCurrentArea.PlayArea)
                {
                    // Visible matches go to the front of the list and are counted, while
                    // hidden-symbol matches are appended and not counted. The scan therefore
                    // continues until three visible matches are found, and visible tiles are
                    // chosen first.
                    if (tile.TileOverrides.OverridesList.Any(x=>x.OverrideType==OverrideType.HiddenSymbol))
                    {
                        matchingTileInPlayArea.Add(tile);
                    }
                    else
                    {
                        matchingTileInPlayArea.Insert(0,tile);
                        tileCount++;
                    }

                    if (tileCount>=3)
                    {
                        break;
                    }
                }
            }

            // Each chosen tile goes through the OnWand override transition and is reported with
            // the same played and play-complete signals as a normal tap.
            for (int i = 0; i < tilesNeeded; i++)
            {
                Debug.Log("found tile icon to remove "+tileIconToRemove);
                Tile.Tile tile = matchingTileInPlayArea[i];
                tile.RemoveTileTint();
                tile.TileOverrides.GetOverrideStateMachine().RaiseStateMachineTransition(TripleRoyale.Tile.Overrides.Transitions.OnWand);
                _signalBus.Fire(new SignalTilePlayed(tile, "magic_wand", true));
                _signalBus.Fire(new SignalTilePlayComplete(tile));

                // Detaches the removed tile from its dynamic children and parents so neither side
                // still refers to it.
                foreach (var id in tile.TileModel.TileDynamicData.ImmediateChildrenDynamicList)
                {
                    var child = _tileRegistry.GetTileFromTileId(id);
                    child.RemoveParent(tile);
                }

                foreach (var id in tile.TileModel.TileDynamicData.ImmediateParentDynamicList)
                {
                    var parent = _tileRegistry.GetTileFromTileId(id);
                    parent.TileModel.TileDynamicData.ImmediateChildrenDynamicList.Remove(tile.TileId);
                }
                
                // Breadth-first walk up the static parent lists from the removed tile; each
                // ancestor still in the play area has its immediate children corrected.
                var queue = new Queue<int>(tile.TileModel.TileStaticData.ImmediateParentStaticList);

                while (queue.Count>0)
                {
                    var parentId = queue.Dequeue();
                    var parent = _tileRegistry.GetTileFromTileId(parentId);
                    foreach (var grandParentId in parent.TileModel.TileStaticData.ImmediateParentStaticList)
                    {
                        queue.Enqueue(grandParentId);
                    }

                    if (parent.TileCurrentArea == TileCurrentArea.PlayArea)
                    {
                        parent.CorrectImmediateChildren();
                    }
                }
                
                //update the dynamic properties of all the children tiles.
                foreach (var childId in tile.TileModel.TileDynamicData.ImmediateChildrenDynamicList)
                {
                    var childTile = _tileRegistry.GetTileFromTileId(childId);
                    // Each child re-checks its parents and interactability, so tiles uncovered by
                    // the removal can become tappable.
                    childTile.CheckIfAllParentsExist();
                    childTile.HandleInteractability();
                    childTile.CheckIfAllParentsAreRemoved();
                }
            }
        }

        /// <summary>
        /// Unlocked once the latest reached normal-challenge level is 4 or higher, whereas
        /// IsLevelPowerUpUnlockLevel checks that the current level is exactly 4.
        /// </summary>
        public override bool IsPowerUpUnlocked()
        {
            return _levelManager.GetLatestLevelForNormalChallenge()>=4;
        }

        public override bool IsLevelPowerUpUnlockLevel()
        {
            return _levelManager.GetCurrentLevel()==4;
        }

        /// <summary>
        /// Removes the two signal registrations added in Initialise before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            _signalBus.Unregister<SignalOnAnimationsStartComplete>(SetCanPowerUpBeUsed);
            _signalBus.Unregister<SignalGameOver>(SignalGameOver);
            base.Dispose();
        }
    }
}
