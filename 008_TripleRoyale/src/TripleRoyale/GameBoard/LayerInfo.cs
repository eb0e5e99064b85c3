/*
 * Marks a layer as BASE or ALT and maps integer-pair keys to the tiles found there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    public class LayerInfo 
    {
        public enum LayerType {
            BASE,
            ALT
        }

        public LayerType layerType;

        public Dictionary<Tuple<int, int>, List<TileInfo>> tilePositionalInfo;
        
    }
}
