/*
 * Drives the level editor end to end the way a designer would: each test opens it from the running
 * game, presses its buttons, types into its fields and taps its tiles through the helpers at the
 * bottom. It then reads the layers' encoded output, private editor state, or the level the game
 * loads. Each test instance runs in a fresh temporary folder that is also the working folder,
 * because the editor's level files live under Assets/LocalConfigurations there. CommitProject runs
 * after OpenEditor and before any save, so the level folders and a git repository exist. Tiles are
 * addressed as layer, column, row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.BonusLevelsConfigData;
using Data.ConfigData.NormalChallengeConfigData;
using Newtonsoft.Json;
using ObsaRio.DependencyManagement;
using TMPro;
using TripleRoyale.LevelEditor;
using TripleRoyale.LevelEditor.FinaliseMode;
using TripleRoyale.LevelEditor.Layer;
using TripleRoyale.LevelEditor.LayoutMode;
using TripleRoyale.LevelEditor.OverrideMode;
using TripleRoyale.LevelEditor.OverrideMode.HiddenSymbolManagerEditor;
using TripleRoyale.LevelEditor.SymbolMode;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// The level editor as the game opens it from the cheats popup (its screen shipped as a
    /// prefab), driven through its buttons, fields and tiles, in a temporary working folder that
    /// holds the editor's Assets/LocalConfigurations as a git repository.
    /// </summary>
    public class LevelEditorTests : EngineTest
    {
        /// <summary>
        /// Kept so Dispose can restore it; the constructor changes the working folder for the whole
        /// process.
        /// </summary>
        private readonly string _previousFolder = Directory.GetCurrentDirectory();
        /// <summary>
        /// A unique folder per test instance, so no two runs share level files.
        /// </summary>
        private readonly string _project = Path.Combine(Path.GetTempPath(), "tr-editor-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Both are set by OpenEditor, and every helper reads through them, so each test calls
        /// OpenEditor before anything else.
        /// </summary>
        private LevelEditorScreen _screen;
        private EditorLayerManager _layers;

        public LevelEditorTests()
        {
            Directory.CreateDirectory(_project);
            Directory.SetCurrentDirectory(_project);
        }

        public override void Dispose()
        {
            // The working folder moves back first, so the temporary folder is no longer current
            // when it is deleted.
            Directory.SetCurrentDirectory(_previousFolder);
            base.Dispose();
            Directory.Delete(_project, true);
        }

        [Fact]
        public void LayoutModeAddsAndRemovesTilesAndLayersMirrorsThemAndTakesEachMoveBack()
        {
            OpenEditor();
            Click<LayerOptionsManager>("addButton");
            Tap(1, 0, 0);
            Assert.Equal(1, _layers.GetTotalNumberOfTiles());

            // With X symmetry on, a tap also fills the mirrored row: on the ten-row layer, row 3
            // pairs with 9 − 3 = 6. So one tap adds two tiles (1 + 2 = 3), and tapping the same
            // tile again clears both.
            Part<LayerOptionsManager>().SymmetryXFunc(true);
            Tap(1, 2, 3);
            Assert.True(TileAt(1, 2, 6).IsTileFilled());
            Assert.Equal(3, _layers.GetTotalNumberOfTiles());
            Tap(1, 2, 3);
            Assert.Equal(1, _layers.GetTotalNumberOfTiles());

            // Two undos bring the count back to three tiles.
            Click<LayerOptionsManager>("undoButton");
            Click<LayerOptionsManager>("undoButton");
            Assert.Equal(3, _layers.GetTotalNumberOfTiles());

            // The second layer's tap at (0,0), with symmetry still on, also fills (0,8) of its
            // nine rows, making two tiles. Deleting the layer drops the total to 3, and the undo
            // restores both the layer and its tiles (5).
            Click<LayerOptionsManager>("addButton");
            Tap(2, 0, 0);
            Click<LayerOptionsManager>("deleteButton");
            Assert.Equal(1, _layers.GetNumLayerCreated());
            Assert.Equal(3, _layers.GetTotalNumberOfTiles());
            Click<LayerOptionsManager>("undoButton");
            Assert.Equal(2, _layers.GetNumLayerCreated());
            Assert.Equal(5, _layers.GetTotalNumberOfTiles());
            // Each string runs over the layer's cells row by row, 8 to a row on layer 1 and 7 on
            // layer 2. Layer 1 has cells 0, 3·8+2 = 26 and 6·8+2 = 50 filled, giving 1, 25, 1, 23,
            // 1 and 29 to make 80. Layer 2 has 0 and 8·7 = 56 filled out of 63.
            Assert.Equal(new[] { "1t25e1t23e1t29e", "1t55e1t6e" }, _layers.GetModeOutput().LayerDatas.Select(l => l.TileData));
        }

        [Fact]
        public void AfterAReloadOneClickAddsOneLayerAndOneToggleTurnsSymmetryOn()
        {
            OpenEditor();
            Click<LayerOptionsManager>("addButton");
            // Reload clears the board down to no layers.
            Click<EditorBoard>("reloadButton");
            Assert.Equal(0, _layers.GetNumLayerCreated());

            // After the reload, a single add gives exactly one layer and a single toggle turns
            // symmetry on: tile (0,0) mirrors to (0,9).
            Click<LayerOptionsManager>("addButton");
            Assert.Equal(1, _layers.GetNumLayerCreated());
            Part<LayerOptionsManager>().SymmetryXFunc(true);
            Tap(1, 0, 0);
            Assert.True(TileAt(1, 0, 9).IsTileFilled());
        }

        [Fact]
        public void SymbolModeOpensOnWholeSetsAndItsDensitiesGiveEachSymbolAMultipleOfThree()
        {
            OpenEditor();
            Click<LayerOptionsManager>("addButton");
            FillTiles(1, 13);
            Click<EditorBoard>("symbolButton");
            // Thirteen tiles are not a whole number of sets of three, and the density panel stays
            // hidden.
            Assert.False(Part<SymbolDensityPanel>().gameObject.activeInHierarchy);

            // The counts asserted below add up to 12, so this tap takes tile (0,0) away and leaves
            // four whole sets.
            Tap(1, 0, 0);
            EnterSymbols(3);
            Assert.True(Part<SymbolDensityPanel>().gameObject.activeInHierarchy);
            // Twelve tiles over three symbols come out as one symbol with two sets and two with
            // one; sorted, that is 6, 3, 3.
            Assert.Equal(new[] { 6, 3, 3 }, Part<EditorBoard>().GetSymbolModeOutput().TileIconCounts.Values.OrderByDescending(c => c));
        }

        [Fact]
        public void OverrideModeMarksHiddenSymbolsAboveTheFirstLayerAndHardCodedSymbolsInWholeSets()
        {
            OpenEditor();
            Click<LayerOptionsManager>("addButton");
            // Six tiles on each of two layers, twelve in all, spread over three symbols.
            FillTiles(1, 6);
            Click<LayerOptionsManager>("addButton");
            FillTiles(2, 6);
            EnterSymbols(3);
            Click<EditorBoard>("overridesButton");

            // With the first symbol's density handler picked, the following tile taps put that
            // symbol on those tiles as hard-coded overrides.
            TileTypeDensityHandler symbol = Part<EditorBoard>().GetTileTypeDensityHandlers().Values.First();
            symbol.OnPointerDown(null);
            Tap(1, 0, 0);
            // One marked tile is not a whole set, so the mode only validates once the third tile
            // is marked.
            Assert.False(DependencyProvider.GetInstanceAsSingle<OverrideModeManager>().IsOverrideModeValidated());
            Tap(1, 1, 0);
            Tap(1, 2, 0);
            Assert.True(DependencyProvider.GetInstanceAsSingle<OverrideModeManager>().IsOverrideModeValidated());

            // Dropdown entry 1 brings up the hidden-symbol controls, which take a count of 4 and
            // place them on submit.
            Get<TMP_Dropdown>(Part<OverrideModeUIController>(), "overrideDropdown").value = 1;
            Type<HiddenSymbolUIController>("numberOfHiddenSymbol", "4");
            Click<HiddenSymbolUIController>("submitButton");

            // Overrides are keyed by tile number. As the assertions show, keys 1 to 6 are layer
            // 1's six tiles, and the three hard-coded tiles of row 0 are 1, 2 and 3.
            Dictionary<int, List<IOverrides>> overrides = _layers.GetModeOutput().Overrides;
            Assert.Equal(new[] { 1, 2, 3 }, overrides.Where(o => o.Value.Any(v => v is HardCodedSymbolOverride h && h.Tiletype == symbol.Tiletype)).Select(o => o.Key));
            // All four hidden symbols land on keys above 6, the second layer's tiles, and none
            // land on layer 1.
            Assert.Equal(4, overrides.Count(o => o.Key > 6 && o.Value.Any(v => v.OverrideType == OverrideType.HiddenSymbol)));
            Assert.DoesNotContain(overrides, o => o.Key <= 6 && o.Value.Any(v => v.OverrideType == OverrideType.HiddenSymbol));
        }

        [Fact]
        public void SaveAndPlayWritesTheLevelAndTheGamePlaysItsLayout()
        {
            OpenEditor();
            CommitProject(("LevelDesignData/ContentId0/Level1ConfigData.json", "{}"), ("LevelDesignData/ContentId0/Level2ConfigData.json", "{}"));
            Click<LayerOptionsManager>("addButton");
            FillTiles(1, 6);
            Click<LayerOptionsManager>("addButton");
            FillTiles(2, 3);
            EnterSymbols(3);
            Click<EditorBoard>("finaliseButton");
            // Content id 0 and file name 2 choose the level file that save-and-play writes and the
            // game then loads.
            Type<FinaliseModeManager>("contentId", "0");
            Type<FinaliseModeManager>("fileName", "2");
            Click<FinaliseModeManager>("saveAndPlayButton");

            GameplayScene.WaitForPlay();
            // Six filled cells lead the first layer and three lead the second: 6 + 74 = 80 = 8×10
            // and 3 + 60 = 63 = 7×9.
            Assert.Equal(new[] { "6t74e", "3t60e" }, GameplayScene.LevelConfig.LayerData.Select(l => l.TileData));
            Assert.Equal(new[] { 8, 7 }, GameplayScene.LevelConfig.LayerData.Select(l => l.Width));
            // Nine tiles over three symbols give three of each in the play area.
            Assert.Equal(new[] { 3, 3, 3 }, GameplayScene.Registry.GetPlayAreaTiles().GroupBy(t => t.GetTileType()).Select(g => g.Count()));
        }

        [Fact]
        public void ABonusLevelSavedInBonusModeIsInTheBonusPack()
        {
            OpenEditor();
            CommitProject(("BonusLevelDesignData/Level1ConfigData.json", "{}"), ("BonusLevelGroupData/BonusLevelToNormalLevelMapping.json", "[4, 9]"));
            Click<LayerOptionsManager>("addButton");
            FillTiles(1, 3);
            EnterSymbols(1);
            Click<EditorBoard>("finaliseButton");
            var finalise = Part<FinaliseModeManager>();
            // The prefab wires the game-mode dropdown to UpdateDropdownValue.
            Get<TMP_Dropdown>(finalise, "dropdown").value = 2;
            finalise.UpdateDropdownValue();
            // The timer becomes the saved level's objective time, read back below as 90.
            Type<FinaliseModeManager>("timerVal", "90");
            Type<FinaliseModeManager>("fileName", "2");
            Click<FinaliseModeManager>("saveButton");

            // A fresh bonus pack manager reads the saved level back. Its load finishes through the
            // callback, so the test runs frames for up to 5 seconds until level is set.
            var pack = new BonusLevelsLevelConfigDataManager(null);
            BaseLevelConfigData level = null;
            pack.GetConfigDataForLevel(2, 1, loaded => level = loaded);
            Assert.True(GameplayScene.RunUntil(() => level != null, 5f));
            Assert.Equal("3t77e", level.LayerData.Single().TileData);
            Assert.Equal(90, ((TimedBonusLevelObjectiveParameter)((BonusLevelConfigData)level).LevelObjectiveParameter).Time);
        }

        [Fact]
        public void LoadLayoutReadsASavedLevelIntoTheLayers()
        {
            // Two layers written straight to disk: layer 1 (8 by 10) has 3 empty, 2 filled and 75
            // empty cells, 80 in all; layer 2 (7 by 9) has 61 empty and 2 filled, 63 in all.
            var saved = new LevelConfigData
            {
                LayerData = new List<LayerData> { new LayerData { Width = 8, Height = 10, TileData = "3e2t75e" }, new LayerData { Width = 7, Height = 9, TileData = "61e2t" } }
            };
            // The level folder sits under the project folder, which is also the working folder the
            // editor loads from.
            string folder = Path.Combine(_project, "Assets", "LocalConfigurations", "LevelDesignData", "ContentId0");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Level5ConfigData.json"), JsonConvert.SerializeObject(saved));
            OpenEditor();
            Type<LoadLayoutFromJson>("levelNumText", "5");
            Click<LoadLayoutFromJson>("loadLevelButton");

            Assert.Equal(4, _layers.GetTotalNumberOfTiles());
            // Cells 3 and 4 of layer 1 are columns 3 and 4 of row 0. Cell 61 of layer 2 is column
            // 61 % 7 = 5 of row 61 / 7 = 8.
            Assert.True(TileAt(1, 3, 0).IsTileFilled() && TileAt(1, 4, 0).IsTileFilled() && TileAt(2, 5, 8).IsTileFilled());
            // Loading and then writing back gives the same strings, so the layout survives the
            // round trip unchanged.
            Assert.Equal(new[] { "3e2t75e", "61e2t" }, _layers.GetModeOutput().LayerDatas.Select(l => l.TileData));
        }

        [Fact]
        public void TheGeneratorLaysAboutTheAskedTilesInWholeSetsOnTheEditorsGrids()
        {
            OpenEditor();
            Type<LoadLayoutFromJson>("tilesRequired", "60");
            Click<LoadLayoutFromJson>("generateRandomLayoutButton");

            int tiles = _layers.GetTotalNumberOfTiles();
            // The count stays a multiple of three and within 20% of the 60 asked for (48 to 72).
            Assert.Equal(0, tiles % 3);
            Assert.InRange(tiles, 48, 72);
            List<LayerData> layers = _layers.GetModeOutput().LayerDatas;
            // Widths alternate from the first layer: even-indexed layers are 8 wide and odd ones
            // 7.
            Assert.All(layers.Select((layer, i) => (layer, i)), l => Assert.Equal(l.i % 2 == 0 ? 8 : 7, l.layer.Width));
        }

        /// <summary>The game started as host/ starts it; the cheats popup's Level Editor button opens the editor.</summary>
        private void OpenEditor()
        {
            GameplayScene.Start();
            GameplayScene.PressChild(GameplayScene.OpenCheats(), "levelEditorButton");
            // The screen arrives asynchronously. The wait polls in real time for up to 10 seconds
            // until the screen exists and its board holds an editor manager, which the helpers
            // need before any click.
            Assert.True(GameplayScene.RunUntilRealTime(() => (_screen = Object.FindObjectOfType<LevelEditorScreen>()) != null
                && Get<EditorManager>(Part<EditorBoard>(), "_editorManager") != null, 10f));
            _layers = Part<EditorLayerManager>();
        }

        /// <summary>
        /// Inactive children are included, so a part hidden at the moment, such as the density
        /// panel, is still found; Single throws if the part is missing or appears twice.
        /// </summary>
        private T Part<T>() where T : Component => _screen.GetComponentsInChildren<T>(true).Single();

        /// <summary>
        /// Reads a private field by its name, so renaming the field in the editor breaks these
        /// tests at run time, not at compile time.
        /// </summary>
        private static T Get<T>(object owner, string field) => (T)GameplayScene.Field(owner, field);

        /// <summary>A click on a button of the editor's part, then a frame.</summary>
        private void Click<TPart>(string button) where TPart : Component
        {
            // Calls the button's click handler directly with no event data, then runs one frame
            // before the test carries on.
            Get<Button>(Part<TPart>(), button).OnPointerClick(null);
            PlayerLoop.Step();
        }

        private void Type<TPart>(string field, string text) where TPart : Component => Get<TMP_InputField>(Part<TPart>(), field).text = text;

        /// <summary>
        /// Layers are keyed by their number, starting at 1 as the tests use them.
        /// </summary>
        private EditorLayer Layer(int layerNum) => Get<SortedDictionary<int, EditorLayer>>(_layers, "_layerMapsDict")[layerNum];

        /// <summary>
        /// The grid is indexed column first, then row.
        /// </summary>
        private EditorTile TileAt(int layerNum, int column, int row) => Get<List<List<EditorTile>>>(Layer(layerNum), "_layerInfo")[column][row];

        /// <summary>A press and release on a tile, as the pointer events reach it.</summary>
        private void Tap(int layerNum, int column, int row)
        {
            EditorTile tile = TileAt(layerNum, column, row);
            // A down then an up, with no frame between, makes one tap: it fills an empty tile and
            // clears a filled one, as the layout test shows.
            tile.OnPointerDown(null);
            tile.OnPointerUp(null);
        }

        /// <summary>Fills the first count cells of a layer's first row, then the next rows.</summary>
        private void FillTiles(int layerNum, int count)
        {
            int columns = Layer(layerNum).GetLayerWidth();
            // Cell i goes to column i % width and row i / width: 13 tiles on an 8-wide layer fill
            // all of row 0 and columns 0 to 4 of row 1.
            for (int i = 0; i < count; i++) Tap(layerNum, i % columns, i / columns);
        }

        /// <summary>Opens symbol mode and spreads the sets over the given number of symbols.</summary>
        private void EnterSymbols(int symbolCount)
        {
            Click<EditorBoard>("symbolButton");
            // The number of symbols that equallyFillSymbols spreads the sets over; the other
            // fields are set after that click.
            Type<SymbolModeManager>("tileSetReqd", symbolCount.ToString());
            Click<SymbolModeManager>("equallyFillSymbols");
            Type<SymbolModeManager>("windowSize", "5");
            Type<SymbolModeManager>("sameSymbolAffinity", "20");
            Type<SymbolModeManager>("seedsInput", "2");
        }

        /// <summary>
        /// The editor's project: Assets/LocalConfigurations with the given files committed in a git
        /// repository of its own, and the folders the level tools write to.
        /// </summary>
        private void CommitProject(params (string Path, string Text)[] files)
        {
            string configs = Path.Combine(_project, "Assets", "LocalConfigurations");
            // The folders the level tools write to are made even when no file is committed into
            // them.
            foreach (string folder in new[] { "LevelDesignData/ContentId0", "TileLevelDesignData/ContentId0", "BonusLevelDesignData", "BonusLevelGroupData" })
            {
                Directory.CreateDirectory(Path.Combine(configs, folder));
            }
            foreach (var file in files) File.WriteAllText(Path.Combine(configs, file.Path), file.Text);
            // Git runs in the current folder, which the constructor set to the project folder, so
            // the repository's root is the project folder.
            Git("init -q");
            Git("add -A");
            // The author identity is given on the command line, so the commit works where no git
            // user is configured.
            Git("-c user.name=editor -c user.email=editor@example.com commit -qm levels");
        }

        private static void Git(string args)
        {
            // Both output streams are redirected so git prints nothing into the test output, and
            // stderr becomes the failure message.
            var info = new ProcessStartInfo("git", args) { WorkingDirectory = Directory.GetCurrentDirectory(), RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process git = Process.Start(info))
            {
                git.WaitForExit();
                Assert.True(git.ExitCode == 0, git.StandardError.ReadToEnd());
            }
        }
    }
}
