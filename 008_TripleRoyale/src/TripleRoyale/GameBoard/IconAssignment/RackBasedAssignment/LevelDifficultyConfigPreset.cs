/*
 * A named preset: an ordered list of difficulty bands that RackBasedTileIconPopulator walks across
 * the board's tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment
{
    [Serializable]
    public class LevelDifficultyConfigPreset
    { 
        [SerializeField] public string presetName;
        [SerializeField] public List<LevelDifficultyConfig> levelDifficultyConfigs;
    }
}
