/*
 * Holds per-level gameplay flags and values as settable properties with no logic of its own. The
 * constructor hides the golden tile and sets its type to none, the easy difficulty flag starts
 * true, and Dispose releases nothing.
 */
using System;
using TripleRoyale.Tile;

namespace TripleRoyale.GameBoard
{
    public class GameplayStateCacheManager : IDisposable
    {
        public bool IsGoldenTileVisibleForLevel { get; set; }
        public bool IsGoldenTileVisibleOnLevelComplete { get; set; }
        public bool IsEasyDifficultySetChosenForLevel { get; set; } = true;
        public Tiletype GoldenTileType { get; set; }

        public Data.ConfigData.GoldenTile.GoldenTileTierConfigData OldGoldenTileTierConfigData { get; set; }

        public int CurrentLevelTargetScore { get; set; }

        public string EasyDifficultySetChosenTrackFamily { get; set; }

        public bool IsTimerEligible { get; set; }


        public GameplayStateCacheManager()
        {
            IsGoldenTileVisibleForLevel = false;
            GoldenTileType = Tiletype.none;
        }

        public void Dispose()
        {
        }
    }
}
