/*
 * Shows how far a week's daily challenge content has downloaded on a sticker page. Initialize
 * fetches the shared downloader. UpdatePageData remembers the week and registers progress and
 * state callbacks for it. Dispose unregisters with the same arguments and resets the week, so a
 * second Dispose does nothing. Each progress callback turns a fraction into a percentage for the
 * slider and the label.
 */
using Data.Download;
using Data.Download.ObsaRio;
using DS.CommonUI;
using Managers;
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using UnityEngine;
using ObsaRio.AssetManagement;
using TripleRoyale.DailyChallenge.Utilities;

namespace TripleRoyale.DailyChallenge.StickerPage
{
    public class DownloadingStickerPageHandler : BaseStickerTypePageHandler
    {
        [SerializeField] private CommonSlider commonSlider;
        [SerializeField] private WELRERENText progressText;
      
        private DailyChallengeContentDownloader _dailyChallengeContentDownloader;
        /// <summary>
        /// -1 means no week is registered, which Dispose checks before unregistering.
        /// </summary>
        private int _currentWeek = -1;
        private int _latestWeek;

        public override void Initialize(int latestWeek, int latestLevelNum)
        {
            _dailyChallengeContentDownloader = DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
            _latestWeek = latestWeek;
        }

        public override void ResetData(int latestWeek, int latestLevelNum)
        {
            _latestWeek = latestWeek;
        }

        public override void UpdatePageData(int currentWeek)
        {
            _currentWeek = currentWeek;
            _dailyChallengeContentDownloader.RegisterForWeekContentDownload(_currentWeek, null, null,OnDownloadProgressChanged, OnDownloadStateChange);
        }

        public override void Dispose()
        {
            if (_currentWeek != -1)
            {
                // Mirrors the registration in UpdatePageData with the same week and callbacks.
                _dailyChallengeContentDownloader.UnregisterForWeekContentDownload(_currentWeek, null, null,OnDownloadProgressChanged, OnDownloadStateChange);
                _currentWeek = -1;
            }
        }

        public override void RefreshPageUI()
        {
        }

        private void OnDownloadProgressChanged(object key, float progress)
        {
            // Turns the fraction into a percent, e.g. 0.425 becomes 42.5. Only the slider value is
            // clamped to 0..100, so the label shows "42.5%" as computed.
            progress *= 100;
            commonSlider.SetProgress(Mathf.Clamp(progress, 0,100));
            progressText.SetText(string.Format("{0}%", progress), true);
        }

        private void OnDownloadStateChange(object key, DownloadState downloadState)
        {
        }
    }
}
