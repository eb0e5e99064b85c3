/*
 * Picks how a button is triggered; TAP is 0, the default value.
 */
namespace TripleRoyale.Popup.LevelOutro.LevelComplete
{
    public enum ButtonTapMode
    {
        TAP,
        AUTO
    }
}
