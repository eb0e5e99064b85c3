/*
 * Runs the level editor's four-mode screen: layout, symbol, override and finalise. On Start it
 * builds and registers the OverrideModeManager and EditorManager singletons, initialises each mode
 * manager, wires the toolbar buttons and opens layout mode. Each mode switch toggles the matching
 * panel GameObjects, records the mode on EditorManager and asks the relevant manager to refresh
 * its view. Modes are gated in sequence: symbol mode needs the layout to validate, override mode
 * needs the symbols to validate, and finalise needs both symbol and override validation. Reload
 * resets every manager and returns to layout, while exit opens the gameplay screen and unbinds the
 * singletons.
 */
using System.Collections.Generic;
using Data.ConfigData.BaseClasses;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.LevelEditor.Layer;
using TripleRoyale.LevelEditor.FinaliseMode;
using TripleRoyale.LevelEditor.LayoutMode;
using TripleRoyale.LevelEditor.OverrideMode;
using TripleRoyale.LevelEditor.SymbolMode;
using TripleRoyale.Tile;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.LevelEditor
{
    public class EditorBoard : MonoBehaviour
    {
        /// <summary>
        /// Root objects of the four mode panels. Exactly one of them is active after any successful
        /// mode switch.
        /// </summary>
        [SerializeField] private GameObject layoutMode;
        [SerializeField] private GameObject symbolMode;
        [SerializeField] private GameObject finaliseMode;
        [SerializeField] private GameObject overrideMode;
        [SerializeField] private Button layoutButton;
        [SerializeField] private Button symbolButton;
        [SerializeField] private Button overridesButton;
        [SerializeField] private Button finaliseButton;
        [SerializeField] private Button reloadButton;
        [SerializeField] private Button exitButton;
        
        /// <summary>
        /// Mode managers assigned in the inspector. OverrideModeManager is instead constructed in
        /// InitializeDependencies around overrideModeUIController.
        /// </summary>
        [SerializeField] private SymbolModeManager symbolModeManager;
        [SerializeField] private OverrideModeUIController overrideModeUIController;
        [SerializeField] private LayoutModeManager layoutModeManager;
        [SerializeField] private FinaliseModeManager finaliseModeManager;
        [SerializeField] private GameBoardTileAssetProvider gameBoardTileAssetProvider;

        /// <summary>
        /// layerScroller is shown in layout and override modes. symbolDistributionPanel is shown in
        /// symbol mode and can also be toggled through EditorManager.
        /// </summary>
        [Header("Common Components")]
        [SerializeField] private GameObject layerScroller;
        [SerializeField] private GameObject symbolDistributionPanel;
        
        /// <summary>
        /// Both are created in InitializeDependencies and bound in DependencyProvider. Dispose
        /// unbinds them again.
        /// </summary>
        private EditorManager _editorManager;
        private OverrideModeManager _overrideModeManager;

        /// <summary>
        /// The order matters: ActivateLayoutMode calls _editorManager, so dependencies must exist
        /// before the first mode switch or any button click.
        /// </summary>
        public void Start()
        {
            InitializeDependencies();
            AddListeners();
            OnInitialisationComplete();
        }

        private void OnInitialisationComplete()
        {
            ActivateLayoutMode();
        }

        private void AddListeners()
        {
            layoutButton.onClick.AddListener(ActivateLayoutMode);
            symbolButton.onClick.AddListener(ActivateSymbolMode);
            overridesButton.onClick.AddListener(ActivateOverrideMode);
            finaliseButton.onClick.AddListener(ActivateFinaliseMode);
            reloadButton.onClick.AddListener(ReloadEditor);
            exitButton.onClick.AddListener(ExitButton);
        }

        private void RemoveListeners()
        {
            layoutButton.onClick.RemoveAllListeners();
            symbolButton.onClick.RemoveAllListeners();
            finaliseButton.onClick.RemoveAllListeners();
            overridesButton.onClick.RemoveAllListeners();
            reloadButton.onClick.RemoveAllListeners();
            exitButton.onClick.RemoveAllListeners();
        }
        
        private void InitializeDependencies()
        {
            // The override manager is made first, so EditorManager receives it.
            _overrideModeManager = DependencyProvider.BindInstanceAsSingle(new OverrideModeManager(overrideModeUIController));

            // The board passes itself in so EditorManager can call back for panel toggling and
            // density handlers. The manager's constructor already marks layout mode as current.
            _editorManager = DependencyProvider.BindInstanceAsSingle(new EditorManager(this, gameBoardTileAssetProvider, layoutModeManager, symbolModeManager, _overrideModeManager, finaliseModeManager));
            
            // The mode managers are initialised only after both singletons are bound.
            finaliseModeManager.Initialise();
            symbolModeManager.Initialise();
            _overrideModeManager.Initialise();
            layoutModeManager.Initialise();
        }
        
        /// <summary>
        /// If symbol mode does not validate, the click does nothing and, unlike finalise, logs
        /// nothing. The layer scroller stays visible here, as it does in layout mode.
        /// </summary>
        private void ActivateOverrideMode()
        {
            if (IsSymbolModeValidated())
            {
                finaliseMode.SetActive(false);
                layoutMode.SetActive(false);
                symbolMode.SetActive(false);
                overrideMode.SetActive(true);
                layerScroller.SetActive(true);
                symbolDistributionPanel.SetActive(false);
                
                _editorManager.SetCurrentEditorMode(CurrentEditorMode.OVERRIDE_MODE);
                // The layer layout is refreshed before the override setup runs, because the
                // override setup works on the layered board.
                layoutModeManager.UpdateLayoutForLayers();
                _overrideModeManager.SetupOverrideMode();
            }
        }

        /// <summary>
        /// Public so EditorManager can show or hide the panel on behalf of the symbol tools.
        /// </summary>
        public void ActivateSymbolDistributionPanel()
        {
            symbolDistributionPanel.SetActive(true);
        }
        public void DeactivateSymbolDistributionPanel()
        {
            symbolDistributionPanel.SetActive(false);
        }

        /// <summary>
        /// Opens the gameplay screen in normal play mode, passing an empty first argument, then
        /// tears down this editor's listeners and bindings.
        /// </summary>
        private void ExitButton()
        {
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>(new object[] {"",GameplayModes.NormalGamePlay});
            Dispose();
        }

        /// <summary>
        /// All four managers are reset, but only the layout manager is re-initialised before
        /// returning to layout mode. The other managers are set up again when their modes are
        /// opened.
        /// </summary>
        private void ReloadEditor()
        {
            layoutModeManager.Reset();
            symbolModeManager.Reset();
            finaliseModeManager.Reset();
            _overrideModeManager.Reset();
            
            layoutModeManager.Initialise();
            ActivateLayoutMode();
        }

        /// <summary>
        /// Removes every toolbar listener and unbinds both singletons. ExitButton calls it after
        /// the screen change.
        /// </summary>
        public void Dispose()
        {
            RemoveListeners();
            DependencyProvider.UnbindInstanceAsSingle<EditorManager>();
            DependencyProvider.UnbindInstanceAsSingle<OverrideModeManager>();
        }

        private void ActivateFinaliseMode()
        {
            // Both checks run before branching so the error log can report both results at once.
            var isSymbolInputCorrect = IsSymbolModeValidated();
            var isOverrideInputCorrect = IsOverrideModeValidated();
            
            if (isSymbolInputCorrect && isOverrideInputCorrect)
            {
                finaliseMode.SetActive(true);
                layoutMode.SetActive(false);
                symbolMode.SetActive(false);
                layerScroller.SetActive(false);
                overrideMode.SetActive(false);
                symbolDistributionPanel.SetActive(false);

                _editorManager.SetCurrentEditorMode(CurrentEditorMode.FINALIZE_MODE);
                // The board is passed so the finalise manager can pull outputs through the Get*
                // accessors below.
                finaliseModeManager.SetupFinaliseMode(this);
            }
            else
            {
                Debug.LogError($"Symbol Mode correct -> {isSymbolInputCorrect} Override Mode correct -> {isOverrideInputCorrect}");
            }
        }

        private bool IsOverrideModeValidated()
        {
            return _overrideModeManager.IsOverrideModeValidated();
        }
        
        private bool IsSymbolModeValidated()
        {
            return symbolModeManager.TryValidateMode();
        }

        private void ActivateSymbolMode()
        {
            // Symbol mode opens only if the layout validates. Here the layer scroller is hidden
            // and the distribution panel is shown.
            if (!CanShowSymbolMode())
            {
                return;
            }
            finaliseMode.SetActive(false);
            layoutMode.SetActive(false);
            symbolMode.SetActive(true);
            overrideMode.SetActive(false);
            layerScroller.SetActive(false);
            symbolDistributionPanel.SetActive(true);
            
            _editorManager.SetCurrentEditorMode(CurrentEditorMode.SYMBOL_MODE);
            symbolModeManager.UpdateLayoutForSymbols(this);
        }

        private bool CanShowSymbolMode()
        {
            return layoutModeManager.TryValidateMode();
        }

        /// <summary>
        /// Layout mode has no gate, so it is always reachable. It is used on start and after a
        /// reload.
        /// </summary>
        private void ActivateLayoutMode()
        {
            finaliseMode.SetActive(false);
            layoutMode.SetActive(true);
            symbolMode.SetActive(false);
            overrideMode.SetActive(false);
            layerScroller.SetActive(true);
            symbolDistributionPanel.SetActive(false);

            _editorManager.SetCurrentEditorMode(CurrentEditorMode.LAYOUT_MODE);
            layoutModeManager.UpdateLayoutForLayers();
        }

        /// <summary>
        /// Tiles are cleared in sets of three, and integer division drops any remainder: 100 tiles
        /// gives 33 sets.
        /// </summary>
        public int GetTotalSetsOfTiles()
        {
            return layoutModeManager.GetTotalNumberOfTiles() / 3;
        }

        public SymbolModeOutput GetSymbolModeOutput()
        {
            return symbolModeManager.GetModeOutput();
        }

        public AllLayersData GetLayoutModeOutput()
        {
            return layoutModeManager.GetModeOutput();
        }

        public BaseLevelConfigData GetLevelConfigData()
        {
            return layoutModeManager.GetLoadedLevelConfigData();
        }

        public Dictionary<Tiletype, TileTypeDensityHandler> GetTileTypeDensityHandlers()
        {
            return symbolModeManager.GetTileTypeDensityHandlers();
        }
    }
}
