/*
 * Names the points in an animation at which an event can be raised.
 */
namespace TripleRoyale.Common_UI
{
    public enum AnimationEventType
    {
        In,
        HalfWay,
        Out,
        Custom
    }
}
