/*
 * Asset holding one range config per difficulty. LevelDifficultyConfigManager's lookup expects the
 * entries ordered by difficulty value, starting at 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment
{
    [CreateAssetMenu(fileName = "LevelDifficultyRangeConfigScriptableObject", menuName = "ScriptableObjects/LevelDifficultyRangeConfigScriptableObject", order = 0)]
    public class LevelDifficultyRangeConfigScriptableObject : ScriptableObject
    {
        public List<LevelDifficultyRangeConfig> rangeConfigs;
    }
}
