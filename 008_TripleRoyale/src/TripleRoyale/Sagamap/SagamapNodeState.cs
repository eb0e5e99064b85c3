/*
 * Display state of a saga-map node; Locked is 0, the default.
 */
namespace TripleRoyale.Sagamap
{
    public enum SagamapNodeState
    {
        Locked,
        Completed,
        Active,
        MileStone
    }
}
