/*
 * Golden tile event status: inactive, active or expired.
 */
namespace TripleRoyale.GoldenTileEvent
{
    public enum GoldenTileEventState
    {
        InActive,
        Active,
        Expired
    }
}
