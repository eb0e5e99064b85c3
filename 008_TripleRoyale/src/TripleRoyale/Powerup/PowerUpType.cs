/*
 * Power-up kinds with explicit values from 1; 0 is unnamed yet is default(PowerUpType).
 */
namespace TripleRoyale.Powerup
{
    public enum PowerUpType
    {
        Undo = 1,
        Shuffle = 2,
        Wand = 3,
    }
}
