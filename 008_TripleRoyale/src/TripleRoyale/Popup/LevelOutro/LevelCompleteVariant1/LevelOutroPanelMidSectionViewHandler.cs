/*
 * Drives the middle section of the regular level outro panel, passing calls through to a single
 * polaroid view handler. Initialize sets up the polaroid, stores the popup and then decides
 * whether the polaroid is visible. On a loss, that depends on whether the popup shows the golden
 * tile board or the leaderboard star.
 */
using System;
using System.Threading.Tasks;
using Core;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1
{
    internal class LevelOutroPanelMidSectionViewHandler : MonoBehaviour, IDisposable
    {
        [SerializeField] private LevelOutroPolaroidViewHandler _levelOutroPolaroidViewHandler;
        private LevelCompletePopup.LevelCompletePopup _levelCompletePopup;

        /// <summary>
        /// The polaroid is initialized before SetupView, and the popup is assigned first because
        /// SetupView queries it; outroModes is accepted but not read.
        /// </summary>
        public void Initialize(LevelCompletePopup.LevelCompletePopup levelCompletePopup,
            bool levelWon, int currentLevel, OutroModes outroModes, GameplayModes gameplayModes)
        {
            _levelOutroPolaroidViewHandler.Initialize(currentLevel, gameplayModes);
            _levelCompletePopup = levelCompletePopup;
            SetupView(levelWon);
        }

        /// <summary>
        /// A win always shows the polaroid. A loss hides it if the golden tile board can be shown
        /// with at least one golden tile collected, or if the leaderboard star can be shown.
        /// Otherwise its current active state is left unchanged. Example: a loss with 0 golden
        /// tiles and no star keeps it as it was.
        /// </summary>
        private void SetupView(bool levelWon)
        {
            if (!levelWon)
            {
                if (_levelCompletePopup.CanShowGoldenTileBoard())
                {
                    int goldenTilesCollected = DependencyProvider.GetInstanceAsSingle<GoldenTileEvent.GoldenTileEventManager>().GetCurrentLevelGoldenTileCollectedTempWallet();
                    if (goldenTilesCollected > 0)
                    {
                        _levelOutroPolaroidViewHandler.gameObject.SetActive(false);
                    }
                }

                if (_levelCompletePopup.CanShowLeaderboardStar())
                {
                    _levelOutroPolaroidViewHandler.gameObject.SetActive(false);
                }
            }
            else
            {
                _levelOutroPolaroidViewHandler.gameObject.SetActive(true);
            }
        }

        public async Task UpdateSlider(int value)
        {
            await _levelOutroPolaroidViewHandler.UpdateSlider(value);
        }

        public void GiftBoxSetup(bool isChapterRewardCollected)
        {
            _levelOutroPolaroidViewHandler.SetupGiftBox(isChapterRewardCollected);
        }
        
        public float PlayGiftBoxJumpIn()
        {
            return _levelOutroPolaroidViewHandler.PlayGiftBoxJumpIn();
        }
        
        /// <summary>
        /// The float the polaroid handler returns is discarded here.
        /// </summary>
        public void PlayGiftBoxOpen()
        {
            _levelOutroPolaroidViewHandler.PlayGiftBoxOpen();
        }

        public void Dispose()
        {
            _levelOutroPolaroidViewHandler.Dispose();
        }
    }
}
