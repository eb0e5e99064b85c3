/*
 * Holds a level's encoded layers together with per-tile override lists, keyed by global tile
 * number.
 */
using System.Collections.Generic;
using Data.ConfigData.BaseClasses;
using TripleRoyale.Tile.Overrides;
using UnityEngine;

namespace TripleRoyale.LevelEditor.Layer
{
    public class AllLayersData
    {
        public List<LayerData> LayerDatas;
        public Dictionary<int, List<IOverrides>> Overrides;
    }
}
