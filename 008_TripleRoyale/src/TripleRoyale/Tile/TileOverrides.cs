/*
 * Owns the override controllers of one tile and passes every override state-machine hook on to all
 * of them. Constructing it creates the state machine in Idle and raises OnInitialize at once. That
 * action builds one controller for each HiddenSymbol or GoldenTile override. The other hooks are
 * reached by transitions raised through GetOverrideStateMachine. Controllers receive this object
 * and can remove their entry through RemoveObstacle.
 */
using System.Collections.Generic;
using System.Linq;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.Tile.Overrides.GoldenTile;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using TripleRoyale.Tile.Overrides.HiddenSymmbol;

namespace TripleRoyale.Tile
{
    public class TileOverrides
    {
        /// <summary>
        /// Keyed by override type, so a tile holds at most one controller of each type. It is
        /// created only in OnInitialize and stays null until that transition has run.
        /// </summary>
        private Dictionary<OverrideType, OverrideController> _overrideControllers;
        private Tile _tile;
        private readonly TileView _tileView;
        /// <summary>
        /// The list passed in is kept, not copied, so Dispose and RemoveObstacle also change the
        /// caller's list.
        /// </summary>
        public List<IOverrides> OverridesList { get; }
        private readonly OverrideStateMachine _overrideStateMachine;

        public TileOverrides(Tile tile, TileView tileView, List<IOverrides> overridesList)
        {
            _tile = tile;
            _tileView = tileView;
            OverridesList = overridesList;
            _overrideStateMachine = new OverrideStateMachine();
            // Initialize must come before the transition, because the table of delegates is built
            // there.
            _overrideStateMachine.Initialize(this, States.Idle);
            _overrideStateMachine.RaiseStateMachineTransition(Transitions.OnInitialize);
        }

        public OverrideStateMachine GetOverrideStateMachine()
        {
            return _overrideStateMachine;
        }

        public void OnInitialize()
        {
            _overrideControllers = new Dictionary<OverrideType, OverrideController>();
            HandleTileOverrides();
        }

        public HardCodedSymbolOverride GetHardCodedSymbolOverride()
        {
            // Returns the first HardCodedSymbolOverride in list order, or null when there is none.
            var hardCodedSymbolOverrides = OverridesList.Where(x => x is HardCodedSymbolOverride).Cast<HardCodedSymbolOverride>().ToList();
            if (hardCodedSymbolOverrides.Count > 0)
            {
                return hardCodedSymbolOverrides.First();
            }
            return null;
        }

        /// <summary>
        /// Only HiddenSymbol and GoldenTile get controllers, and other types are skipped. Add
        /// throws if the list holds two overrides of the same type. Each controller's OnInitialize
        /// runs right after the controller is registered.
        /// </summary>
        private void HandleTileOverrides()
        {
            foreach (var overrides in OverridesList)
            {
                switch (overrides.OverrideType)
                {
                    case OverrideType.HiddenSymbol:
                        // HiddenSymbol uses the upper obstacle view. GoldenTile gets the middle
                        // view plus the upper one.
                        HiddenSymbolOverrideController hiddenSymbolOverrideController = new HiddenSymbolOverrideController(_tile, _tileView.GetTileObstacleUpperView(), overrides, this);
                        _overrideControllers.Add(OverrideType.HiddenSymbol, hiddenSymbolOverrideController);
                        hiddenSymbolOverrideController.OnInitialize();
                        break;
                    case OverrideType.GoldenTile:
                        GoldenTileOverrideController goldenTileOverrideController = new GoldenTileOverrideController(_tile,_tileView.GetTileObstacleMiddleView(),overrides,this,_tileView.GetTileObstacleUpperView());
                        _overrideControllers.Add(OverrideType.GoldenTile, goldenTileOverrideController);
                        goldenTileOverrideController.OnInitialize();
                        break;
                }
            }
        }

        public void InitializeToHidden()
        {
            // Every hook first copies the values into a list, so a controller can call
            // RemoveObstacle during the loop without breaking the enumeration. A controller
            // removed this way still receives the current call.
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].InitializeToHidden();
            }
        }

        public void HiddenToRevealed()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].HiddenToRevealed();
            }
        }

        public void RevealedToClick()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].RevealedToClick();
            }
        }

        public void ClickToTileRack()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].ClickToTileRack();
            }
        }

        public void TileRackToDisappear()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].TileRackToDisappear();
            }
        }

        public void TileRackToRevealedOnUndo()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].TileRackToRevealedOnUndo();
            }
        }

        public void RevealedToHiddenOnUndo()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].RevealedToHiddenOnUndo();
            }
        }

        public void RevealedToTileRackOnWand()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].RevealedToTileRackOnWand();
            }
        }

        public void HiddenToTileRackOnWand()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].HiddenToTileRackOnWand();
            }
        }

        public void InitializeToRevealed()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].InitializeToRevealed();
            }
        }

        public bool HandlePreClick()
        {
            // Stops asking controllers after the first false. For example, if the first two return
            // true and false, a third controller is not called and the tap is blocked. With no
            // controllers the result is true.
            bool shouldContinue = true;
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                if (shouldContinue)
                {
                    shouldContinue = controllerList[i].HandlePreClick();
                }
            }

            return shouldContinue;
        }

        public void HandlePostClick()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].HandlePostClick();
            }
        }

        /// <summary>
        /// Removes the controller and the first override of that type. A missing type is not an
        /// error; both removals just return false.
        /// </summary>
        public void RemoveObstacle(OverrideType overrideType)
        {
            _overrideControllers.Remove(overrideType);
            OverridesList.Remove(OverridesList.Find(x => x.OverrideType == overrideType));
        }
        
        public void HandleParentClick(int tileId)
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].HandleParentClick(tileId);
            }
        }
        
        /// <summary>
        /// Each controller destroys its obstacle before both collections are emptied. The
        /// controller map is cleared, not set to null, so later hooks run over no controllers.
        /// </summary>
        public void Dispose()
        {
            List<OverrideController> controllerList = _overrideControllers.Values.ToList();
            for (int i = 0; i < controllerList.Count; i++)
            {
                controllerList[i].DestroyObstacleInstance();
            }
            _overrideControllers.Clear();
            OverridesList.Clear();
        }
    }
}
