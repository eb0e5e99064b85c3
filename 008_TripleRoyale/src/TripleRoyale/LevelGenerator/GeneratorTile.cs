/*
 * Plain data for one generated tile: position, id and tile type, plus shared size constants.
 */
using TripleRoyale.Tile;
using UnityEngine;

namespace TripleRoyale.LevelGenerator
{
    public class GeneratorTile
    {
        public const float Side = 0.66f;
        public const float RotationAlongXAxis = 0;

        public Vector3 Pos { get; set; }

        public int TileId { get; set; }

        public Tiletype Tiletype { get; set; }
    }
}
