/*
 * Asset holding the preset list. LevelDifficultyConfigManager copies its presets at Start and
 * selects one by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment
{
    [CreateAssetMenu(fileName = "LevelDifficultyConfigPresetScriptableObject", menuName = "ScriptableObjects/LevelDifficultyConfigPresetScriptableObject", order = 0)]
    public class LevelDifficultyConfigPresetScriptableObject : ScriptableObject
    {
        public List<LevelDifficultyConfigPreset> presets;
    }
}
