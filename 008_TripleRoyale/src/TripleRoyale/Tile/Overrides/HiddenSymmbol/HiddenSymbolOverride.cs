/*
 * Data-free override marker. Clone just returns a fresh instance.
 */
namespace TripleRoyale.Tile.Overrides.HiddenSymmbol
{
    public class HiddenSymbolOverride : IOverrides
    {
        public OverrideType OverrideType => OverrideType.HiddenSymbol;

        public object Clone() => new HiddenSymbolOverride();
    }
}
