/*
 * Fixes a tile to one tile type, serialized by Json.NET under "tt". Clone copies that type into a
 * new instance.
 */
using Newtonsoft.Json;

namespace TripleRoyale.Tile.Overrides.HardCodedSymbol
{
    public class HardCodedSymbolOverride : IOverrides
    {
        public OverrideType OverrideType => OverrideType.HardCodedSymbol;
        
        [JsonProperty("tt")]
        public Tiletype Tiletype;
        
        public HardCodedSymbolOverride(Tiletype tiletype)
        {
            Tiletype = tiletype;
        }

        public object Clone() => new HardCodedSymbolOverride(Tiletype);
    }
}
