using System;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.U2D;

namespace TripleRoyale.Reward
{
    /// <summary>
    /// Provider class for Sprites associated with reward types
    /// </summary>
    public class GameRewardSpriteProvider : IDisposable
    {
        /// <summary>
        /// _rewardIconAtlas is the atlas containing the game reward icons
        /// </summary>
        private SpriteAtlas _rewardIconAtlas;
        /// <summary>
        /// _assetProvider used to request asynchronous asset loading of the atlas
        /// </summary>
        private IAssetProvider _assetProvider;

        /// <summary>
        /// Starts the atlas load at once; sprites can be looked up only after that load has
        /// completed.
        /// </summary>
        public GameRewardSpriteProvider()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            LoadSpriteAtlas();
        }

        /// <summary>
        /// Begins the async loading of the sprite atlas, and attaches a callback to set the
        /// reference after its done
        /// </summary>
        private async void LoadSpriteAtlas()
        {
            // The field stays null until this await resumes, so GetSpriteForReward has no atlas to
            // read before then.
            _rewardIconAtlas = await _assetProvider.LoadAssetAsync<SpriteAtlas>("sa_RewardAtlas");
        }

        /// <summary>
        /// Providing a Game Reward Type, returns the sprite associated with it. Future work could
        /// be made to make this more generic at the cost of performance, but for now it is targetted
        /// towards Game Rewards specifically
        /// </summary>
        /// <param name="rewardType">Type of reward that we need the sprite associated with</param>
        /// <returns>Sprite associated with the reward type provided</returns>
        public Sprite GetSpriteForReward(GameRewardType rewardType)
        {
            // Unmapped types yield an empty name, which returns a null sprite without touching the
            // atlas.
            string spriteName = GetSpriteNameForReward(rewardType);
            if (!string.IsNullOrEmpty(spriteName) && _rewardIconAtlas != null)
            {
                return _rewardIconAtlas.GetSprite(spriteName);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Given a game reward type, returns the name of the sprite associated with it. This is
        /// currently mapped statically in this function so may not scale well once additional reward
        /// types are added
        /// </summary>
        /// <param name="rewardType">Game Reward type for which we need the name of the Sprite</param>
        private string GetSpriteNameForReward(GameRewardType rewardType)
        {
            switch (rewardType)
            {
                case GameRewardType.UNDO:
                    return "sp_GP_Undo";
                case GameRewardType.WAND:
                    return "sp_GP_Wand";
                case GameRewardType.SHUFFLE:
                    return "sp_GP_Shuffle";
                // A new GameRewardType needs a case here, otherwise it logs an error and gets no
                // icon.
                default:
                    Debug.LogError("Unhandled reward type asking for reward icon sprite");
                    return string.Empty;
            }
        }

        public void Dispose()
        {
            // Releases the atlas through the same asset provider that loaded it.
            _assetProvider.ReleaseAsset(_rewardIconAtlas);
        }
    }
}
