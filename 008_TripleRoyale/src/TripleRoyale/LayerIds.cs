/*
 * Layer indices looked up by name once, when the class is first used. LayerMask.NameToLayer
 * returns -1 for a name not defined in the project's layers.
 */
using UnityEngine;

namespace TripleRoyale
{
    public static class LayerIds
    {
        public static readonly int TutorialHighlight = LayerMask.NameToLayer ("TutorialHighlight");
        public static readonly int Default           = LayerMask.NameToLayer ("Default");
        public static readonly int Tile              = LayerMask.NameToLayer ("Tile");
        public static readonly int TileTutorial      = LayerMask.NameToLayer ("TileTutorial");
        public static readonly int TileRack          = LayerMask.NameToLayer ("TileRack");
    }
}
