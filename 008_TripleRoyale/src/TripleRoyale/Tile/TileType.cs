/*
 * Tile symbols, valued implicitly from 0 in declaration order: none is 0 and thunder, the last, is
 * 42. Adding a symbol anywhere but the end shifts the value of every symbol after it, so any
 * number stored for a symbol would then name another one.
 */
namespace TripleRoyale.Tile
{
    public enum Tiletype
    {
        /// <summary>
        /// Being 0, none is what an unset Tiletype field holds.
        /// </summary>
        none,
        eventStar,
        chestnut,
        bag,
        blueberry,
        carrot,
        apple,
        clover,
        diamond,
        grapes,
        mushroom,
        flower,
        pineapple,
        seashell,
        strawberry,
        fire,
        beetroot,
        waterDrop,
        watermelon,
        starfish,
        avocado,
        peach,
        dragonfruit,
        cherry,
        snowflake,
        butterfly,
        raspberry,
        feather,
        banana,
        coconut,
        marshmallow,
        twig,
        wheat,
        lotus,
        compass,
        corn,
        honeycomb,
        map,
        bottle,
        capsicum,
        candy,
        lavender,
        thunder,
    }
}
