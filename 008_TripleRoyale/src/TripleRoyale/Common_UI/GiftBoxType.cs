/*
 * Gift box sizes: none, small or big.
 */
namespace TripleRoyale.Common_UI
{
    public enum GiftBoxType
    {
        Non,
        Small,
        Big
    }
}
