/*
 * Loads the leaderboard sprite atlas asynchronously when constructed and returns medal and gift
 * box sprites from it by rank. For example, rank 2 yields "sp_Leaderboard_medal_2" and
 * "sp_Leaderboard_giftbox_2". _leaderboardAtlas stays null until the load completes. Dispose
 * releases the atlas through the same asset provider.
 */
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.U2D;

namespace TripleRoyale.Leaderboard
{
    public class LeaderboardSpriteProvider 
    {
        private const string LEADERBOARD_MEDAL = "sp_Leaderboard_medal_{0}";
        private const string LEADERBOARD_GIFTBOX = "sp_Leaderboard_giftbox_{0}";

        private SpriteAtlas _leaderboardAtlas;
        private readonly IAssetProvider _assetProvider ;

        public LeaderboardSpriteProvider()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            LoadSpriteAtlas();
        }

        private async void LoadSpriteAtlas()
        {
            // Async void, so the constructor returns before the atlas is assigned.
            _leaderboardAtlas = await _assetProvider.LoadAssetAsync<SpriteAtlas>("sa_Leaderboard_Atlas");
        }
        public Sprite GetMedalSprite(int rank)
        {
            return _leaderboardAtlas.GetSprite(string.Format(LEADERBOARD_MEDAL, rank));
        }

        public Sprite GetGiftBoxSprite(int rank)
        {
            return _leaderboardAtlas.GetSprite(string.Format(LEADERBOARD_GIFTBOX, rank));
        }
        /// <summary>
        /// Called from LeaderboardManager.Dispose to release the atlas held by this provider.
        /// </summary>
        public void Dispose()
        {
            _assetProvider.ReleaseAsset(_leaderboardAtlas);
        }
    }
}
