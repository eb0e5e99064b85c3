/*
 * Numbers the tile symbol kinds with explicit integer values.
 */
namespace Data.ConfigData.UtilityClasses
{
    public enum NewTileType
    {
        /// <summary>
        /// Since none is zero, it is the value an unset field of this type holds.
        /// </summary>
        none = 0,
        chestnut = 1,
        bag = 2,
        blueberry = 3,
        carrot = 4,
        apple = 5,
        clover = 6,
        diamond = 7,
        grapes = 8,
        mushroom = 9,
        flower = 10,
        pineapple = 11,
        seashell = 12,
        strawberry = 13,
        fire = 14,
        beetroot = 15,
        waterDrop = 16,
        watermelon = 17,
        starfish = 18
    }
}
