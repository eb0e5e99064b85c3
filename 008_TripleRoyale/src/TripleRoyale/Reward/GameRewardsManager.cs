/*
 * Turns a stored reward record into an inventory grant: GrantReward maps the reward's type to a
 * power-up and hands the quantity and both tracking strings to the inventory data manager. Sprites
 * for reward types come from a sprite provider owned here and released by Dispose. The inventory
 * singleton is resolved in the constructor, so it must already be bound when the manager is
 * created. Reward fields serialize under the short JSON keys "rt" and "q", so saved data written
 * with other keys would not fill them.
 */
using System;
using ObsaRio.DependencyManagement;
using Object = UnityEngine.Object;

namespace TripleRoyale.Reward
{
    using Data.Persistence.PersistenceManagers;
    using Powerup;
    using UnityEngine;

    /// <summary>
    /// An (struct) instance of a reward from the game
    /// </summary>
    public struct GameReward
    {
        /// <summary>
        /// The type of the reward
        /// </summary>
        [Newtonsoft.Json.JsonProperty("rt")]

        public GameRewardType RewardType;
        
        /// <summary>
        /// The quantity of that reward type
        /// </summary>
        [Newtonsoft.Json.JsonProperty("q")]
        public int Quantity;

        public GameReward(GameRewardType rewardType, int quantity)
        {
            RewardType = rewardType;
            Quantity = quantity;
        }
    }
    
    public class GameRewardsManager : IDisposable
    {
        private readonly InventoryDataManager _inventoryDataManager;
        private readonly GameRewardSpriteProvider _rewardSpriteProvider;

        public GameRewardsManager()
        {
            _inventoryDataManager = DependencyProvider.GetInstanceAsSingle<InventoryDataManager>();
            _rewardSpriteProvider = new GameRewardSpriteProvider();
        }

        /// <summary>
        /// Only UNDO, SHUFFLE and WAND are granted, each as the matching power-up with the same
        /// quantity; any other type logs an error and grants nothing. trackP and source are passed
        /// through unchanged.
        /// </summary>
        public void GrantReward(GameReward reward, string trackP, string source)
        {
            switch (reward.RewardType)
            {
                case GameRewardType.UNDO:
                    GrantPowerUp(PowerUpType.Undo, reward.Quantity, trackP,source);
                    break;
                case GameRewardType.SHUFFLE:
                    GrantPowerUp(PowerUpType.Shuffle, reward.Quantity, trackP, source);
                    break;
                case GameRewardType.WAND:
                    GrantPowerUp(PowerUpType.Wand, reward.Quantity, trackP, source);
                    break;
                default:
                    Debug.LogError("Invalid reward type passed");
                    break;
            }
        }

        private void GrantPowerUp(PowerUpType powerUpType, int quantity, string trackP, string source)
        {
            _inventoryDataManager.TryGrantPowerUp(powerUpType, quantity, trackP, source);
        }

        public Sprite GetSpriteForReward(GameRewardType rewardType)
        {
            return _rewardSpriteProvider.GetSpriteForReward(rewardType);
        }

        public void Dispose()
        {
            _rewardSpriteProvider.Dispose();
        }
    }
}
