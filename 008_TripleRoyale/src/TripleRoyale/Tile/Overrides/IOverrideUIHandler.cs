namespace TripleRoyale.Tile.Overrides
{
    /// <summary>
    /// Marks the component that draws a tile override (golden tile states, hidden symbol cover).
    /// Each override controller drives its own handler type, so no members are shared.
    /// </summary>
    public interface IOverrideUIHandler
    {
    }
}
