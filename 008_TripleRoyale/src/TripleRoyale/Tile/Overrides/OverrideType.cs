/*
 * Override kinds from 1; 0 is unnamed but is the default.
 */
namespace TripleRoyale.Tile.Overrides
{
    public enum OverrideType
    {
        HardCodedSymbol = 1,
        HiddenSymbol = 2,
        GoldenTile = 3,
    }
}
