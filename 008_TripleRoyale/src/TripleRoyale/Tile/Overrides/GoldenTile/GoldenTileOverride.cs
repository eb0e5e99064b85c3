/*
 * Holds a golden tile's current state number; Clone copies it into a new instance.
 */
namespace TripleRoyale.Tile.Overrides.GoldenTile
{
    public class GoldenTileOverride : IOverrides
    {
        public int StateNum;

        public object Clone() => new GoldenTileOverride(StateNum);

        public GoldenTileOverride(int stateNum)
        {
            StateNum = stateNum;
        }

        public OverrideType OverrideType => OverrideType.GoldenTile;
    }
}
