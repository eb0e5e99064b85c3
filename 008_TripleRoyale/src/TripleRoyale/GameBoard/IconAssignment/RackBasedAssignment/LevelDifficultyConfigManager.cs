/*
 * Holds the difficulty tuning read by rack-based icon assignment. Two scriptable-object assets
 * supply per-difficulty rack and probability ranges and a list of named presets. Start copies
 * their lists into fields, selects the preset at chosenPresetIndex, keeps the object across scene
 * loads and binds it as a singleton, which lets RackBasedTileIconPopulator fetch it through
 * DependencyProvider. LevelDifficultyConfig pairs a difficulty with the percentage band of board
 * tiles it covers, serialized under short JSON keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObsaRio.DependencyManagement;
using UnityEngine;
using Utils;

namespace TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment
{
    [Serializable]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LevelDifficultyConfig
    {
        [JsonProperty("ldrc")] public DifficultyType difficulty;
        /// <summary>
        /// Percentages of the board's tiles; the populator reads only second, as the band's
        /// cumulative upper cutoff.
        /// </summary>
        [JsonProperty("tpr")] public SerializableTuple<int, int> tilePercentageRange;

        public LevelDifficultyConfig(DifficultyType difficulty, SerializableTuple<int, int> tilePercentageRange)
        {
            this.difficulty = difficulty;
            this.tilePercentageRange = tilePercentageRange;
        }
    }

    public class LevelDifficultyConfigManager : MonoBehaviour, IDisposable
    {
        [SerializeField] private LevelDifficultyConfigPresetScriptableObject presetScriptableObject;
        [SerializeField] private LevelDifficultyRangeConfigScriptableObject rangeConfigScriptableObject;
        [SerializeField] private List<LevelDifficultyRangeConfig> levelDifficultyRangeConfigs;

        [SerializeField] private int chosenPresetIndex;
        [SerializeField] private LevelDifficultyConfigPreset chosenPresetConfig;
        [SerializeField] private bool useSymbolsFromConfig = true;
        [SerializeField] private bool forceMatchesPlusOnTop = false;

        public List<LevelDifficultyConfigPreset> presetConfigs;
        
        public bool ForceMatchesPlusOnTop => forceMatchesPlusOnTop;

        public bool UseSymbolsFromConfig => useSymbolsFromConfig;
        
        /// <summary>
        /// Reads the chosen preset, which Start sets from presetConfigs; before Start it is
        /// whatever the serialized field holds.
        /// </summary>
        public List<LevelDifficultyConfig> LevelDifficultyConfigs => chosenPresetConfig.levelDifficultyConfigs;

        public LevelDifficultyConfigPresetScriptableObject PresetScriptableObject => presetScriptableObject;

        public LevelDifficultyRangeConfigScriptableObject RangeConfigScriptableObject =>
            rangeConfigScriptableObject;

        public List<LevelDifficultyRangeConfig> LevelDifficultyRangeConfigs => levelDifficultyRangeConfigs;

        private void Start()
        {
            DontDestroyOnLoad(gameObject);
            DependencyProvider.BindInstanceAsSingle(this);
            InitializeLevelDifficultyConfigs();
            UpdateChosenPresetConfig();
        }

        public LevelDifficultyRangeConfig GetDifficultyRangeConfig(DifficultyType difficultyType)
        {
            // Difficulty values map to positions one-based: value 1 is index 0, so the range list
            // must be ordered by difficulty with no gaps.
            return levelDifficultyRangeConfigs[(int)difficultyType - 1];
        }

        private void InitializeLevelDifficultyConfigs()
        {
            levelDifficultyRangeConfigs = rangeConfigScriptableObject.rangeConfigs;
            presetConfigs = presetScriptableObject.presets;
        }

        private void UpdateChosenPresetConfig()
        {
            chosenPresetConfig = presetConfigs[chosenPresetIndex];
        }

        public List<LevelDifficultyConfigPreset> GetUpdatedPresets()
        {
            // The chosen config is written back into its slot before the live presetConfigs list
            // is returned, so edits to the chosen entry show in the result.
            presetConfigs[chosenPresetIndex] = chosenPresetConfig;
            return presetConfigs;
        }

        /// <summary>
        /// Changing the index re-reads chosenPresetConfig. useConfig sets UseSymbolsFromConfig,
        /// which the populator reads at each AssignTileIcons call.
        /// </summary>
        public void UpdateChosenPreset(int index, bool useConfig)
        {
            useSymbolsFromConfig = useConfig;
            chosenPresetIndex = index;
            UpdateChosenPresetConfig();
        }

        public void Dispose()
        {
        }
    }
}
