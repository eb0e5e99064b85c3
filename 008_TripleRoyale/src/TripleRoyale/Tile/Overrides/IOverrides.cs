/*
 * Tile override contract: a cloneable object that reports its kind.
 */
using Newtonsoft.Json;
using System;

namespace TripleRoyale.Tile.Overrides
{
    public interface IOverrides : ICloneable
    {
        /// <summary>
        /// The override kind is written under the JSON key "ot".
        /// </summary>
        [JsonProperty("ot")]
        OverrideType OverrideType { get; }
    }
}
