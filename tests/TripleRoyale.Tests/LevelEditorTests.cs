using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.BonusLevelsConfigData;
using Data.ConfigData.NormalChallengeConfigData;
using Managers;
using Newtonsoft.Json;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard;
using TripleRoyale.LevelEditor;
using TripleRoyale.LevelEditor.FinaliseMode;
using TripleRoyale.LevelEditor.Layer;
using TripleRoyale.LevelEditor.LayoutMode;
using TripleRoyale.LevelEditor.OverrideMode;
using TripleRoyale.LevelEditor.OverrideMode.HardCodedSymbolOverrideEditor;
using TripleRoyale.LevelEditor.OverrideMode.HiddenSymbolManagerEditor;
using TripleRoyale.LevelEditor.SymbolMode;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using UnityEngine;
using UnityEngine.UI;
using WELREREN;
using Xunit;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// The level editor screen (a prefab, not written) built with the game's own components, driven
    /// through its buttons, toggles, fields and tiles, in a temporary working folder that holds the
    /// editor's Assets/LocalConfigurations as a git repository.
    /// </summary>
    public class LevelEditorTests : EngineTest
    {
        private readonly string _previousFolder = Directory.GetCurrentDirectory();
        private readonly string _project = Path.Combine(Path.GetTempPath(), "tr-editor-" + Guid.NewGuid().ToString("N"));

        private EditorBoard _board;
        private EditorLayerManager _layers;
        private Button _add, _delete, _undo, _symbolButton, _overridesButton, _finaliseButton, _reloadButton, _fillEqually, _save, _saveAndPlay, _load, _generate;
        private Toggle _symX;
        private TMP_InputField _windowSize, _affinity, _seeds, _symbolsWanted, _hiddenCount, _contentId, _fileName, _timer, _loadLevel, _tilesWanted;
        private TMP_Dropdown _overrideDropdown, _gameMode;
        private WELRERENButton _hiddenSubmit;
        private Transform _densities;

        public LevelEditorTests()
        {
            Directory.CreateDirectory(_project);
            Directory.SetCurrentDirectory(_project);
            DependencyProvider.BindInstanceAsSingle<IAssetProvider>(new AssetProvider(new AddressableAssetLoader(), new AddressableAssetDownloader()));
            DependencyProvider.BindInstanceAsSingle(new LevelManager());
            DependencyProvider.BindInstanceAsSingle(new GameModeManager());
        }

        public override void Dispose()
        {
            _board?.Dispose();
            Directory.SetCurrentDirectory(_previousFolder);
            Directory.Delete(_project, true);
            base.Dispose();
        }

        [Fact]
        public void LayoutModeAddsAndRemovesTilesAndLayersMirrorsThemAndTakesEachMoveBack()
        {
            OpenEditor();
            Click(_add);
            Tap(1, 0, 0);
            Assert.Equal(1, _layers.GetTotalNumberOfTiles());

            _symX.OnPointerClick(null);
            Tap(1, 2, 3);
            Assert.True(TileAt(1, 2, 6).IsTileFilled());
            Assert.Equal(3, _layers.GetTotalNumberOfTiles());
            Tap(1, 2, 3);
            Assert.Equal(1, _layers.GetTotalNumberOfTiles());

            Click(_undo);
            Click(_undo);
            Assert.Equal(3, _layers.GetTotalNumberOfTiles());

            Click(_add);
            Tap(2, 0, 0);
            Click(_delete);
            Assert.Equal(1, _layers.GetNumLayerCreated());
            Assert.Equal(3, _layers.GetTotalNumberOfTiles());
            Click(_undo);
            Assert.Equal(2, _layers.GetNumLayerCreated());
            Assert.Equal(5, _layers.GetTotalNumberOfTiles());
            Assert.Equal(new[] { "1t25e1t23e1t29e", "1t55e1t6e" }, _layers.GetModeOutput().LayerDatas.Select(l => l.TileData));
        }

        [Fact]
        public void AfterAReloadOneClickAddsOneLayerAndOneToggleTurnsSymmetryOn()
        {
            OpenEditor();
            Click(_add);
            Click(_reloadButton);
            Assert.Equal(0, _layers.GetNumLayerCreated());

            Click(_add);
            Assert.Equal(1, _layers.GetNumLayerCreated());
            _symX.OnPointerClick(null);
            Tap(1, 0, 0);
            Assert.True(TileAt(1, 0, 9).IsTileFilled());
        }

        [Fact]
        public void SymbolModeOpensOnWholeSetsAndItsDensitiesGiveEachSymbolAMultipleOfThree()
        {
            OpenEditor();
            Click(_add);
            FillTiles(1, 13);
            Click(_symbolButton);
            Assert.False(_densities.gameObject.activeInHierarchy);

            Tap(1, 0, 0);
            EnterSymbols(3);
            Assert.True(_densities.gameObject.activeInHierarchy);
            Assert.Equal(new[] { 6, 3, 3 }, _board.GetSymbolModeOutput().TileIconCounts.Values.OrderByDescending(c => c));
        }

        [Fact]
        public void OverrideModeMarksHiddenSymbolsAboveTheFirstLayerAndHardCodedSymbolsInWholeSets()
        {
            OpenEditor();
            Click(_add);
            FillTiles(1, 6);
            Click(_add);
            FillTiles(2, 6);
            EnterSymbols(3);
            Click(_overridesButton);

            TileTypeDensityHandler symbol = _densities.GetComponentsInChildren<TileTypeDensityHandler>()[0];
            symbol.OnPointerDown(null);
            Tap(1, 0, 0);
            Assert.False(OverrideModeValid());
            Tap(1, 1, 0);
            Tap(1, 2, 0);
            Assert.True(OverrideModeValid());

            _overrideDropdown.value = 1;
            _hiddenCount.text = "4";
            _hiddenSubmit.onClick.Invoke();

            Dictionary<int, List<IOverrides>> overrides = _layers.GetModeOutput().Overrides;
            Assert.Equal(new[] { 1, 2, 3 }, overrides.Where(o => o.Value.Any(v => v is HardCodedSymbolOverride h && h.Tiletype == symbol.Tiletype)).Select(o => o.Key));
            Assert.Equal(4, overrides.Count(o => o.Key > 6 && o.Value.Any(v => v.OverrideType == OverrideType.HiddenSymbol)));
            Assert.DoesNotContain(overrides, o => o.Key <= 6 && o.Value.Any(v => v.OverrideType == OverrideType.HiddenSymbol));
        }

        [Fact]
        public void FinaliseWritesALevelSetThatTheGameDecodesToTheSameLayout()
        {
            StartLevels();
            CommitProject(("LevelDesignData/ContentId0/Level1ConfigData.json", "{}"), ("LevelDesignData/ContentId0/Level2ConfigData.json", "{}"));
            OpenEditor();
            Click(_add);
            FillTiles(1, 6);
            Click(_add);
            FillTiles(2, 3);
            EnterSymbols(3);
            Click(_finaliseButton);
            _contentId.text = "0";
            _fileName.text = "2";
            Click(_saveAndPlay);
            PlayerLoop.RunFor(0.5f);

            BaseLevelConfigData level = null;
            DependencyProvider.GetInstanceAsSingle<LevelManager>().GetLevelConfig(2, loaded => level = loaded);
            Assert.True(PlayerLoop.RunUntil(() => level != null, 5f));
            Assert.Equal(new[] { "6t74e", "3t60e" }, level.LayerData.Select(l => l.TileData));
            Assert.Equal(new[] { 8, 7 }, level.LayerData.Select(l => l.Width));
            Assert.Equal(9, level.TileIconCounts.Values.Sum());
        }

        [Fact]
        public void ABonusLevelSavedInBonusModeIsInTheBonusPack()
        {
            StartLevels();
            CommitProject(("BonusLevelDesignData/Level1ConfigData.json", "{}"), ("BonusLevelGroupData/BonusLevelToNormalLevelMapping.json", "[4, 9]"));
            OpenEditor();
            Click(_add);
            FillTiles(1, 3);
            EnterSymbols(1);
            Click(_finaliseButton);
            _gameMode.value = 2;
            _timer.text = "90";
            _fileName.text = "2";
            Click(_save);

            var pack = new BonusLevelsLevelConfigDataManager(null);
            BaseLevelConfigData level = null;
            pack.GetConfigDataForLevel(2, 1, loaded => level = loaded);
            Assert.True(PlayerLoop.RunUntil(() => level != null, 5f));
            Assert.Equal("3t77e", level.LayerData.Single().TileData);
            Assert.Equal(90, ((TimedBonusLevelObjectiveParameter)((BonusLevelConfigData)level).LevelObjectiveParameter).Time);
        }

        [Fact]
        public void LoadLayoutReadsASavedLevelIntoTheLayers()
        {
            var saved = new LevelConfigData
            {
                LayerData = new List<LayerData> { new LayerData { Width = 8, Height = 10, TileData = "3e2t75e" }, new LayerData { Width = 7, Height = 9, TileData = "61e2t" } }
            };
            string folder = Path.Combine(_project, "Assets", "LocalConfigurations", "LevelDesignData", "ContentId0");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Level5ConfigData.json"), JsonConvert.SerializeObject(saved));
            OpenEditor();
            _loadLevel.text = "5";
            Click(_load);

            Assert.Equal(4, _layers.GetTotalNumberOfTiles());
            Assert.True(TileAt(1, 3, 0).IsTileFilled() && TileAt(1, 4, 0).IsTileFilled() && TileAt(2, 5, 8).IsTileFilled());
            Assert.Equal(new[] { "3e2t75e", "61e2t" }, _layers.GetModeOutput().LayerDatas.Select(l => l.TileData));
        }

        [Fact]
        public void TheGeneratorLaysAboutTheAskedTilesInWholeSetsOnTheEditorsGrids()
        {
            OpenEditor();
            _tilesWanted.text = "60";
            Click(_generate);

            int tiles = _layers.GetTotalNumberOfTiles();
            Assert.Equal(0, tiles % 3);
            Assert.InRange(tiles, 48, 72);
            List<LayerData> layers = _layers.GetModeOutput().LayerDatas;
            Assert.All(layers.Select((layer, i) => (layer, i)), l => Assert.Equal(l.i % 2 == 0 ? 8 : 7, l.layer.Width));
        }

        // ---- the editor screen, built as its prefab holds it ----

        private void OpenEditor()
        {
            var prefabs = new GameObject("Prefabs").transform;
            GameObject tile = Child(prefabs, "Tile", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(EditorTile));
            Set(tile.GetComponent<EditorTile>(), "tileIcon", Child(tile.transform, "Icon", typeof(SpriteRenderer)));
            Set(tile.GetComponent<EditorTile>(), "tileOverride", Child(tile.transform, "Override", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
            GameObject layer = Child(prefabs, "Layer", typeof(EditorLayer));
            Set(layer.GetComponent<EditorLayer>(), "tileSquare", tile);
            GameObject panel = Child(prefabs, "LayerPanel", typeof(Image), typeof(EditorLayerPanel));
            Set(panel.GetComponent<EditorLayerPanel>(), "selectionButton", Child(panel.transform, "Select", typeof(Button)).GetComponent<Button>());
            Set(panel.GetComponent<EditorLayerPanel>(), "visibilityButton", Child(panel.transform, "Eye", typeof(Button)).GetComponent<Button>());
            Set(panel.GetComponent<EditorLayerPanel>(), "visibilitySprite", Child(panel.transform, "EyeIcon", typeof(Image)).GetComponent<Image>());
            Set(panel.GetComponent<EditorLayerPanel>(), "layerNumText", Child(panel.transform, "Name", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            GameObject cell = Child(prefabs, "Cell", typeof(Cell));
            Set(cell.GetComponent<Cell>(), "tileTypeImage", Child(cell.transform, "Image", typeof(WELRERENImage)).GetComponent<WELRERENImage>());
            Set(cell.GetComponent<Cell>(), "button", Child(cell.transform, "Button", typeof(Button)).GetComponent<Button>());
            GameObject density = Child(prefabs, "Density", typeof(WELRERENImage), typeof(TileTypeDensityHandler));
            Slider slider = Child(density.transform, "Slider", typeof(Slider)).GetComponent<Slider>();
            slider.maxValue = 100;
            slider.wholeNumbers = true;
            Set(density.GetComponent<TileTypeDensityHandler>(), "slider", slider);
            Set(density.GetComponent<TileTypeDensityHandler>(), "image", Child(density.transform, "Image", typeof(WELRERENImage)).GetComponent<WELRERENImage>());
            Set(density.GetComponent<TileTypeDensityHandler>(), "sliderValue", Text(density.transform));
            GameObject detail = Child(prefabs, "Detail", typeof(Detail));
            Set(detail.GetComponent<Detail>(), "label", Text(detail.transform));
            Set(detail.GetComponent<Detail>(), "value", Text(detail.transform));

            var root = new GameObject("LevelEditorScreen");
            _board = root.AddComponent<EditorBoard>();
            var assets = root.AddComponent<GameBoardTileAssetProvider>();
            Set(_board, "gameBoardTileAssetProvider", assets);
            _layers = Child(root.transform, "Layers", typeof(EditorLayerManager)).GetComponent<EditorLayerManager>();
            Set(_layers, "editorLayer", layer);
            Set(_board, "layerScroller", Child(root.transform, "LayerScroller"));
            GameObject distribution = Child(root.transform, "SymbolDistribution", typeof(SymbolDensityPanel));
            _densities = distribution.transform;
            Set(_board, "symbolDistributionPanel", distribution);
            Set(distribution.GetComponent<SymbolDensityPanel>(), "tileTypeDensityPrefab", density);
            Set(distribution.GetComponent<SymbolDensityPanel>(), "setsInfo", Text(distribution.transform));
            foreach (string name in new[] { "layoutButton", "symbolButton", "overridesButton", "finaliseButton", "reloadButton", "exitButton" })
            {
                Set(_board, name, Child(root.transform, name, typeof(Button)).GetComponent<Button>());
            }
            _symbolButton = Get<Button>(_board, "symbolButton");
            _overridesButton = Get<Button>(_board, "overridesButton");
            _finaliseButton = Get<Button>(_board, "finaliseButton");
            _reloadButton = Get<Button>(_board, "reloadButton");

            GameObject layout = Child(root.transform, "LayoutMode", typeof(LayoutModeManager));
            var layoutManager = layout.GetComponent<LayoutModeManager>();
            Set(_board, "layoutMode", layout);
            Set(_board, "layoutModeManager", layoutManager);
            Set(layoutManager, "editorLayerManager", _layers);
            GameObject holder = Child(layout.transform, "LayerPanels", typeof(EditorLayerPanelHolder));
            Set(holder.GetComponent<EditorLayerPanelHolder>(), "editorLayerPanel", panel);
            Set(layoutManager, "editorLayerPanelHolder", holder.GetComponent<EditorLayerPanelHolder>());
            GameObject total = Child(layout.transform, "Total", typeof(TotalTilesCountHandler));
            Set(total.GetComponent<TotalTilesCountHandler>(), "totalTilesCountText", Text(total.transform));
            Set(layoutManager, "totalTilesCountHandler", total.GetComponent<TotalTilesCountHandler>());
            var options = Child(layout.transform, "LayerOptions", typeof(LayerOptionsManager)).GetComponent<LayerOptionsManager>();
            Set(layoutManager, "layerOptionsManager", options);
            _add = Set(options, "addButton", Child(options.transform, "Add", typeof(Button)).GetComponent<Button>());
            _delete = Set(options, "deleteButton", Child(options.transform, "Delete", typeof(Button)).GetComponent<Button>());
            _undo = Set(options, "undoButton", Child(options.transform, "Undo", typeof(Button)).GetComponent<Button>());
            _symX = Set(options, "symmetryX", Child(options.transform, "SymX", typeof(Toggle)).GetComponent<Toggle>());
            Toggle symY = Set(options, "symmetryY", Child(options.transform, "SymY", typeof(Toggle)).GetComponent<Toggle>());
            // The prefab wires the toggles to these handlers (persistent listeners).
            _symX.onValueChanged.AddListener(options.SymmetryXFunc);
            symY.onValueChanged.AddListener(options.SymmetryYFunc);
            var loader = Child(layout.transform, "LoadLayout", typeof(LoadLayoutFromJson)).GetComponent<LoadLayoutFromJson>();
            Set(layoutManager, "loadLayoutFromJson", loader);
            Set(loader, "contentIdText", Input(loader.transform));
            _loadLevel = Set(loader, "levelNumText", Input(loader.transform));
            _tilesWanted = Set(loader, "tilesRequired", Input(loader.transform));
            Set(loader, "dropdown", Child(loader.transform, "Mode", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
            _load = Set(loader, "loadLevelButton", Child(loader.transform, "Load", typeof(Button)).GetComponent<Button>());
            _generate = Set(loader, "generateRandomLayoutButton", Child(loader.transform, "Generate", typeof(Button)).GetComponent<Button>());

            GameObject symbols = Child(root.transform, "SymbolMode", typeof(SymbolModeManager));
            var symbolManager = symbols.GetComponent<SymbolModeManager>();
            Set(_board, "symbolMode", symbols);
            Set(_board, "symbolModeManager", symbolManager);
            Set(symbolManager, "editorLayerManager", _layers);
            Set(symbolManager, "gameBoardTileAssetProvider", assets);
            Set(symbolManager, "symbolDensityPanel", distribution.GetComponent<SymbolDensityPanel>());
            var selection = Child(symbols.transform, "Selection", typeof(SymbolSelectionPanel)).GetComponent<SymbolSelectionPanel>();
            Set(selection, "row", Child(prefabs, "Row"));
            Set(selection, "cell", cell);
            Set(selection, "MAX_COLUMNS", 6);
            Set(symbolManager, "symbolSelectionPanel", selection);
            _windowSize = Set(symbolManager, "windowSize", Input(symbols.transform));
            _affinity = Set(symbolManager, "sameSymbolAffinity", Input(symbols.transform));
            _seeds = Set(symbolManager, "seedsInput", Input(symbols.transform));
            _symbolsWanted = Set(symbolManager, "tileSetReqd", Input(symbols.transform));
            Set(symbolManager, "generatedSeed", Text(symbols.transform));
            Set(symbolManager, "generateSeedButton", Child(symbols.transform, "Seed", typeof(Button)).GetComponent<Button>());
            _fillEqually = Set(symbolManager, "equallyFillSymbols", Child(symbols.transform, "FillEqually", typeof(Button)).GetComponent<Button>());

            GameObject overrides = Child(root.transform, "OverrideMode", typeof(OverrideModeUIController));
            var overrideUi = overrides.GetComponent<OverrideModeUIController>();
            Set(_board, "overrideMode", overrides);
            Set(_board, "overrideModeUIController", overrideUi);
            _overrideDropdown = Set(overrideUi, "overrideDropdown", Child(overrides.transform, "Type", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
            var hardCoded = Child(overrides.transform, "HardCoded", typeof(HardCodedSymbolUIController)).GetComponent<HardCodedSymbolUIController>();
            Set(overrideUi, "hardCodedSymbolUIController", hardCoded);
            Set(hardCoded, "detailPanel", Child(hardCoded.transform, "Details"));
            Set(hardCoded, "totalTilesForSymbol", Text(hardCoded.transform));
            Set(hardCoded, "availableTilesForSymbol", Text(hardCoded.transform));
            Set(hardCoded, "totalSymbolsHardCoded", Text(hardCoded.transform));
            var hidden = Child(overrides.transform, "Hidden", typeof(HiddenSymbolUIController)).GetComponent<HiddenSymbolUIController>();
            Set(overrideUi, "hiddenSymbolUIController", hidden);
            Set(hidden, "detailPanel", Child(hidden.transform, "Details"));
            Set(hidden, "controlPanel", Child(hidden.transform, "Controls"));
            Set(hidden, "totalHiddenTilesAdded", Text(hidden.transform));
            _hiddenCount = Set(hidden, "numberOfHiddenSymbol", Input(hidden.transform));
            _hiddenSubmit = Set(hidden, "submitButton", Child(hidden.transform, "Submit", typeof(WELRERENButton)).GetComponent<WELRERENButton>());

            GameObject finalise = Child(root.transform, "FinaliseMode", typeof(FinaliseModeManager));
            var finaliseManager = finalise.GetComponent<FinaliseModeManager>();
            Set(_board, "finaliseMode", finalise);
            Set(_board, "finaliseModeManager", finaliseManager);
            _save = Set(finaliseManager, "saveButton", Child(finalise.transform, "Save", typeof(Button)).GetComponent<Button>());
            _saveAndPlay = Set(finaliseManager, "saveAndPlayButton", Child(finalise.transform, "SaveAndPlay", typeof(Button)).GetComponent<Button>());
            Set(finaliseManager, "playArea", Child(finalise.transform, "PlayArea"));
            Set(finaliseManager, "contentIdText", Text(finalise.transform));
            Set(finaliseManager, "levelNumText", Text(finalise.transform));
            _contentId = Set(finaliseManager, "contentId", Input(finalise.transform));
            _fileName = Set(finaliseManager, "fileName", Input(finalise.transform));
            _timer = Set(finaliseManager, "timerVal", Input(finalise.transform));
            Set(finaliseManager, "timerObj", Child(finalise.transform, "Timer"));
            Set(finaliseManager, "detailsParent", Child(finalise.transform, "Details").transform);
            Set(finaliseManager, "details", detail);
            _gameMode = Set(finaliseManager, "dropdown", Child(finalise.transform, "Mode", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
            Set(finaliseManager, "levelObjectiveDropdown", Child(finalise.transform, "Objective", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
            _gameMode.AddOptions(new List<string> { "Normal", "Daily challenge", "Bonus level" });
            _gameMode.onValueChanged.AddListener(_ => finaliseManager.UpdateDropdownValue());

            PlayerLoop.RunFor(0.1f);
        }

        private static GameObject Child(Transform parent, string name, params Type[] components)
        {
            var child = new GameObject(name, components);
            child.transform.SetParent(parent, false);
            return child;
        }

        private static WELRERENText Text(Transform parent) => Child(parent, "Text", typeof(WELRERENText)).GetComponent<WELRERENText>();

        private static TMP_InputField Input(Transform parent)
        {
            var field = Child(parent, "Input", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            field.placeholder = Child(field.transform, "Placeholder", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            return field;
        }

        private static T Set<T>(object target, string field, T value)
        {
            GameplayScene.SetField(target, field, value);
            return value;
        }

        private static T Get<T>(object target, string field) => (T)GameplayScene.Field(target, field);

        private static void Click(Button button)
        {
            button.OnPointerClick(null);
            PlayerLoop.Step();
        }

        private EditorLayer Layer(int layerNum) => Get<SortedDictionary<int, EditorLayer>>(_layers, "_layerMapsDict")[layerNum];

        private EditorTile TileAt(int layerNum, int column, int row) => Get<List<List<EditorTile>>>(Layer(layerNum), "_layerInfo")[column][row];

        /// <summary>A press and release on a tile, as the pointer events reach it.</summary>
        private void Tap(int layerNum, int column, int row)
        {
            EditorTile tile = TileAt(layerNum, column, row);
            tile.OnPointerDown(null);
            tile.OnPointerUp(null);
        }

        /// <summary>Fills the first count cells of a layer's first row, then the next rows.</summary>
        private void FillTiles(int layerNum, int count)
        {
            int columns = Layer(layerNum).GetLayerWidth();
            for (int i = 0; i < count; i++) Tap(layerNum, i % columns, i / columns);
        }

        /// <summary>Opens symbol mode and spreads the sets over the given number of symbols.</summary>
        private void EnterSymbols(int symbolCount)
        {
            Click(_symbolButton);
            _symbolsWanted.text = symbolCount.ToString();
            Click(_fillEqually);
            _windowSize.text = "5";
            _affinity.text = "20";
            _seeds.text = "2";
        }

        private static bool OverrideModeValid() => DependencyProvider.GetInstanceAsSingle<OverrideModeManager>().IsOverrideModeValidated();

        /// <summary>The game's persistence and level managers, bound and started as GameManager does.</summary>
        private static void StartLevels()
        {
            new GameObject("GameManager").AddComponent<TimeManager>();
            PSGameUtil.Initialize();
            Data.Game.Instance.Initialize();
            DependencyProvider.BindInstanceAsSingle(new SignalBus.SignalBus());
            DependencyProvider.BindInstanceAsSingle(new Data.Download.ObsaRio.DownloadManager());
            DependencyProvider.BindInstanceAsSingle(new TripleRoyale.Reward.GameRewardsManager());
            DependencyProvider.BindInstanceAsSingle(new AttributesManager());
            System.Threading.Tasks.Task start = DependencyProvider.GetInstanceAsSingle<LevelManager>().Initialize();
            Assert.True(PlayerLoop.RunUntil(() => start.IsCompleted, 5f));
            Assert.Null(start.Exception);
        }

        /// <summary>
        /// The editor's project: Assets/LocalConfigurations with the given files committed in a git
        /// repository of its own, and the folders the level tools write to.
        /// </summary>
        private void CommitProject(params (string Path, string Text)[] files)
        {
            string configs = Path.Combine(_project, "Assets", "LocalConfigurations");
            foreach (string folder in new[] { "LevelDesignData/ContentId0", "TileLevelDesignData/ContentId0", "BonusLevelDesignData", "BonusLevelGroupData" })
            {
                Directory.CreateDirectory(Path.Combine(configs, folder));
            }
            foreach (var file in files) File.WriteAllText(Path.Combine(configs, file.Path), file.Text);
            Git("init -q");
            Git("add -A");
            Git("-c user.name=editor -c user.email=editor@example.com commit -qm levels");
        }

        private static void Git(string args)
        {
            var info = new ProcessStartInfo("git", args) { WorkingDirectory = Directory.GetCurrentDirectory(), RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process git = Process.Start(info))
            {
                git.WaitForExit();
                Assert.True(git.ExitCode == 0, git.StandardError.ReadToEnd());
            }
        }
    }
}
