/*
 * Payload types for game-board events sent through the signal bus. Each struct is the key a
 * listener registers under, and its fields are the data sent with it. Readonly structs with no
 * fields only mark that something happened. Some payloads carry the Tile involved,
 * SignalTileMatched carries a tile type and a position, and SignalGamePlayInitializeStarted
 * carries a level number and a gameplay mode. TutorialDismissal listens for SignalTilePlayed and
 * SignalGamePlayEnded.
 */
using TripleRoyale.Tile;
using UnityEngine;

namespace Signals
{
    public class GameBoardSignals
    {
        public readonly struct SignalTilePlayed
        {
            public readonly Tile TilePlayed;
            /// <summary>
            /// Free-form label passed in by the sender and stored as given.
            /// </summary>
            public readonly string TrackSource;
            public readonly bool DidUsePowerUp;

            /// <summary>
            /// didUsePowerUp defaults to false, so ordinary plays can leave out the third argument.
            /// </summary>
            public SignalTilePlayed(Tile tilePlayed, string trackSource, bool didUsePowerUp = false)
            {
                TilePlayed = tilePlayed;
                TrackSource = trackSource;
                DidUsePowerUp = didUsePowerUp;
            }
        }

        public readonly struct SignalGameOver
        {
            public readonly bool IsGameOver;

            public SignalGameOver(bool isGameOver)
            {
                IsGameOver = isGameOver;
            }
        }
        
        /// <summary>
        /// This struct is not readonly, so its field can be reassigned after construction, unlike
        /// SignalTilePlayed.
        /// </summary>
        public struct SignalTilePlayComplete
        {
            public Tile TilePlayed;

            public SignalTilePlayComplete(Tile tilePlayed)
            {
                TilePlayed = tilePlayed;
            }
        }
        
        public readonly struct SignalUndoPlayed
        {
            public readonly Tile TilePlayed;

            public SignalUndoPlayed(Tile tilePlayed)
            {
                TilePlayed = tilePlayed;
            }
        }


        public struct SignalOnAnimationsStartComplete
        {
            public bool IsAnimationOnGoing;
            public SignalOnAnimationsStartComplete(bool isAnimationOnGoing)
            {
                IsAnimationOnGoing = isAnimationOnGoing;
            }
        }
        
        public struct SignalGamePlayInitializeStarted
        {
            public readonly int LevelNum;
            public readonly TripleRoyale.GameBoard.GameplayModes GameplayMode;

            public SignalGamePlayInitializeStarted(int levelNum, TripleRoyale.GameBoard.GameplayModes gameplayMode)
            {
                LevelNum = levelNum;
                GameplayMode = gameplayMode;
            }
        }
        
        public struct SignalTileMatched
        {
            /// <summary>
            /// Position of the match, paired with the type of the tiles that were matched.
            /// </summary>
            public readonly Vector3 MatchPosition;
            public readonly Tiletype Tiletype;

            public SignalTileMatched(Tiletype tiletype, Vector3 matchPosition)
            {
                Tiletype = tiletype;
                MatchPosition = matchPosition;
            }
        }

        public struct SignalOnAnyTileClicked
        {
            public readonly Tile Tile;

            public SignalOnAnyTileClicked(Tile tile)
            {
                Tile = tile;
            }
        }
        
        public struct SignalOnGoldenTileCollected
        {
            public readonly Tile Tile;

            public SignalOnGoldenTileCollected(Tile tile)
            {
                Tile = tile;
            }
        }
    

        /// <summary>
        /// From here down the structs carry no data, so registering for the type is the whole
        /// subscription.
        /// </summary>
        public readonly struct SignalLevelWon
        {
        }

        public readonly struct SignalGamePlayStarted
        {
        }

        public readonly struct SignalGamePlayEnded
        {
        }

        public readonly struct SignalPauseIdleTimer
        {
        }

        public readonly struct SignalResumeIdleTimer
        {
        }

        public readonly struct SignalPowerUpPlayed
        {
        }

        public readonly struct SignalShufflePlayed
        {
        }

        public readonly struct SignalGameBoardTilesCleared
        {
        }
    }
}
