using TripleRoyale.GameBoard;
using TripleRoyale.GoldenTileEvent;
using TripleRoyale.Popup.LevelOutro.LevelCompletePopup;
using TripleRoyale.Powerup;
using UnityEngine;
using Xunit;

namespace TripleRoyale.Tests
{
    public class GoldenTileTests : GameModeTest
    {
        [Fact]
        public void GoldenTilesCollectedInPlayMoveTheTierOnTheOutroItsRewardIsGrantedOnceAndAnEndedEventResetsAtTheNextStart()
        {
            // The event's levels start at 6; a player who won level 1 has the event bound.
            StartAtLevel(6, "golden_tile");
            var golden = Get<GoldenTileEventManager>();
            Assert.Equal(GoldenTileEventState.Active, golden.GetGoldenTileEventState());
            int undo = PowerUps(PowerUpType.Undo);

            // Each level's golden tiles are collected first, until an outro passes the first tier's 10.
            int collected = 0;
            while (true)
            {
                GameplayScene.PlayToEnd(Get<GameplayStateCacheManager>().GoldenTileType);
                WaitFor<LevelCompletePopup>();
                collected += golden.GetCurrentLevelGoldenTileCollectedTempWallet();
                if (collected >= 10) break;
                Assert.Equal(1, golden.GetActiveTierId());
                GameplayScene.Next();
            }
            Assert.Equal(2, golden.GetActiveTierId());
            Assert.Equal(collected - 10, golden.GetGoldenTilesCollected());
            // The outro's progress bar grants the tier's reward (one undo) as it fills; the next level's start does not again.
            Assert.True(GameplayScene.RunUntil(() => golden.GetRewardGrantedForTier(1), 20f));
            Assert.Equal(undo + 1, PowerUps(PowerUpType.Undo));
            GameplayScene.Next();
            Assert.Equal(undo + 1, PowerUps(PowerUpType.Undo));

            // The first start after the event's 48 hours resets it.
            PassDays(2);
            GameplayScene.Restart(() => Object.FindObjectOfType<Sagamap.SagamapScreen>() != null);
            golden = Get<GoldenTileEventManager>();
            Assert.True(GameplayScene.RunUntil(() => golden.GetGoldenTileEventState() == GoldenTileEventState.InActive, 10f));
            Assert.Equal(1, golden.GetActiveTierId());
            Assert.Equal(0, golden.GetGoldenTilesCollected());
        }
    }
}
