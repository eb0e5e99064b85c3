/*
 * Serves tile sprites from the gameplay sprite atlas, which it loads asynchronously through the
 * asset provider when Unity calls Start. Every getter reads the same atlas field, so a call made
 * before the load has finished finds that field still unset. Tile symbols are looked up by a name
 * built from the tile type, overrides by their enum member name, and backgrounds by fixed sprite
 * names.
 */
using System;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using UnityEngine;
using UnityEngine.U2D;

namespace TripleRoyale.GameBoard
{
    public class GameBoardTileAssetProvider : MonoBehaviour, IDisposable
    {
        private const string TILE_SPRITE_ATLAS_FORMAT = "sa_TileSymbols_Variant{0}";
        private const string SPRITE_NAME = "sp_Tile_symbols_variant1_{0}";
        private const string OVERRIDE_SPRITE_NAME = "sp_Obs_{0}";
        private const string NORMAL_TILE_BG = "sp_GP_Tile_1";
        private const string EVENT_TILE_BG = "sp_GP_EventTile_1";
        private const string TILE_RACK_BG = "sp_GP_TileRack_1";
        private const string TILE_RACK_GLOW_BG = "sp_GP_TileRackShiny_1";

        private SpriteAtlas _gameplayAtlas;
        private IAssetProvider _assetProvider;

        public void Start()
        {
            Initialize();
            LoadSpriteSheet();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// This is async void, so Start returns before the atlas arrives, and nothing waits on the
        /// load or observes its result.
        /// </summary>
        private async void LoadSpriteSheet()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _gameplayAtlas = await _assetProvider.LoadAssetAsync<SpriteAtlas>("sa_GameplayAtlas");
        }

        public Sprite GetSpriteForTile(Tiletype tileType)
        {
            // Enum values are shifted down by one to match the sprite numbering. For example, a
            // tile type whose value is 3 looks up "sp_Tile_symbols_variant1_2".
            var tileId = (int)tileType - 1;
            return _gameplayAtlas.GetSprite(string.Format(SPRITE_NAME, tileId.ToString()));
        }

        public Sprite GetTileSpriteForOverride(OverrideType overrideType)
        {
            // Uses the enum member's name, not its number, so renaming an OverrideType member
            // changes which sprite is requested.
            return _gameplayAtlas.GetSprite(string.Format(OVERRIDE_SPRITE_NAME, overrideType.ToString()));
        }

        public Sprite GetNormalTileBg()
        {
            return _gameplayAtlas.GetSprite(NORMAL_TILE_BG);
        }

        public Sprite GetEventTileBg()
        {
            return _gameplayAtlas.GetSprite(EVENT_TILE_BG);
        }

        public Sprite GetTileRackBg()
        {
            return _gameplayAtlas.GetSprite(TILE_RACK_BG);
        }

        public Sprite GetTileRackGlowBg()
        {
            return _gameplayAtlas.GetSprite(TILE_RACK_GLOW_BG);
        }

        public void Dispose()
        {
        }
    }
}
