/*
 * Works out background and polaroid sprite names from the current game mode and a chapter index,
 * and loads sprites for them through LoadAsset. Initialise must run before the other members,
 * because it creates the dictionary and fetches the asset provider, game mode manager and level
 * manager that they use. A polaroid sprite passed to LoadPolaroidBackground's callback is cached,
 * and AssignPolaroidBackgroundToImage then reuses it instead of loading again. Dispose releases
 * each object held in _backgroundsLoaded and drops the asset provider reference.
 */
using System;
using System.Collections.Generic;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using WELREREN;
using Managers;
using TripleRoyale.GameBoard;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TripleRoyale.Common
{
    public partial class BackgroundImageAssetProvider : IDisposable
    {
        private const string GAME_BACKGROUND_BONUS_LEVEL = "sp_GB_GameBgBonusLevels";
        private const string POLAROID_BONUS_LEVEL = "sp_GB_PolaroidBgBonusLevels";
        private const string GAME_BACKGROUND_DC = "sp_GB_GameBgDC";
        private const string SAGAMAP_BACKGROUND_FORMAT_OLD = "sp_GB_GameBg{0}";
        private const string SAGAMAP_BACKGROUND_FORMAT_NEW = "sp_GB_GameBg{0}_Variant2";

        private const string POLAROID_BACKGROUND_FORMAT_OLD = "sp_GB_PolaroidBg{0}";
        private const string POLAROID_BACKGROUND_FORMAT_NEW = "sp_GB_PolaroidBg{0}_Variant2";

        private IAssetProvider _assetProvider;
        private Dictionary<string, Object> _backgroundsLoaded;
        /// <summary>
        /// Set to 2 in Initialise; only the value 2 selects the _Variant2 names for nonzero
        /// chapters.
        /// </summary>
        private int _bgTintVariant;
        /// <summary>
        /// Stays null until LoadPolaroidBackground's callback assigns it; once set, it wins over
        /// any chapter index passed to AssignPolaroidBackgroundToImage.
        /// </summary>
        private Sprite _respectivePolaroidSprite;
        private GameModeManager _gameModeManager;
        private int _chapterIndex;
        private LevelManager _levelManager;


        public void Initialise()
        {
            _backgroundsLoaded = new Dictionary<string, Object>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _bgTintVariant = 2;
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
        }


        public int GetBGTintVarient()
        {
            return _bgTintVariant;
        }

        /// <summary>
        /// Daily Challenge ignores both arguments, and Bonus Level ignores the index. For the other
        /// modes, with tint variant 2, index 3 gives "sp_GB_GameBg3_Variant2" or
        /// "sp_GB_PolaroidBg3_Variant2", while index 0 falls back to the plain "sp_GB_GameBg0"
        /// form.
        /// </summary>
        public string GetBackgroundNameAssetName(int index, bool getPolaroidBgAssetName)
        {
            var gameMode = _gameModeManager.GetGameMode();
            string retVal;
            switch (gameMode)
            {
                case GameplayModes.DailyChallenge:
                    retVal = GAME_BACKGROUND_DC;
                    break;

                case GameplayModes.BonusLevel:
                    retVal = getPolaroidBgAssetName ? POLAROID_BONUS_LEVEL : GAME_BACKGROUND_BONUS_LEVEL;
                    break;

                default:
                {
                    retVal = index == 0 || _bgTintVariant != 2
                        ? string.Format(getPolaroidBgAssetName ? POLAROID_BACKGROUND_FORMAT_OLD : SAGAMAP_BACKGROUND_FORMAT_OLD, index.ToString())
                        : string.Format(getPolaroidBgAssetName ? POLAROID_BACKGROUND_FORMAT_NEW : SAGAMAP_BACKGROUND_FORMAT_NEW, index.ToString());

                    break;
                }
            }
            Debug.Log("Background for index " + index + " polaroid :" + getPolaroidBgAssetName + " Asset name :" + retVal);

            return retVal;
        }

        public void LoadPolaroidBackground(string assetName)
        {
            LoadAsset<Sprite>(
                assetName,
                sprite => _respectivePolaroidSprite = sprite
            );
        }

        public void AssignPolaroidBackgroundToImage(int overrideIndex, WELRERENImage imageToSet)
        {
            if (_respectivePolaroidSprite != null)
            {
                imageToSet.sprite = _respectivePolaroidSprite;
                return;
            }

            // An override of -1 means use the current normal-challenge group from the level
            // manager; the result is also kept in _chapterIndex.
            _chapterIndex = overrideIndex == -1
                ? _levelManager.GetCurrentGroupForNormalChallenge()
                : overrideIndex;
            var assetName = GetBackgroundNameAssetName(_chapterIndex, true);
            LoadAsset<Sprite>(
                assetName,
                sprite => { imageToSet.sprite = sprite; }
            );
        }

        public void LoadPolaroidImage(int chapterIndex, WELRERENImage imageToSet)
        {
            var assetName = GetBackgroundNameAssetName(chapterIndex, true);
            if (!string.IsNullOrEmpty(assetName))
            {
                LoadAsset<Sprite>(
                    assetName,
                    sprite => { imageToSet.sprite = sprite; }
                );
            }
        }

        private void UnloadAssets()
        {
            // The null check lets Dispose run safely when Initialise was never called.
            if (_backgroundsLoaded != null)
            {
                foreach (var (_, obj) in _backgroundsLoaded)
                {
                    _assetProvider.ReleaseAsset(obj);
                }
            }
        }

        public void Dispose()
        {
            UnloadAssets();
            _assetProvider = null;
        }
    }
}
