/*
 * Fills a locked sticker page. Weeks past the daily challenge group total show "Coming Soon!".
 * Earlier weeks show a countdown. Initialize must run first, because it fetches the LevelManager
 * that UpdatePageData reads.
 */
using Managers;
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using TripleRoyale.Common_UI;
using UnityEngine;

namespace TripleRoyale.DailyChallenge.StickerPage
{
    public class LockedStickerPageHandler : BaseStickerTypePageHandler
    {
        [SerializeField] private CountDownTimer countDownTimer;
        [SerializeField] private WELRERENText lockedText;

        private const string COMING_SOON_LABEL = "Coming Soon!";
        
        private int _latestLevel;
        private LevelManager _levelManager;

        public override void Initialize(int latestWeek, int latestLevel)
        {
            _latestLevel = latestLevel;
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
        }

        public override void ResetData(int latestWeek, int latestLevel)
        {
            _latestLevel = latestLevel;
        }

        public override void UpdatePageData(int currentWeek)
        {
            // The return skips the countdown, so such weeks show only the label.
            if (currentWeek > _levelManager.GetTotalGroupsForDailyChallenge())
            {
                lockedText.text = COMING_SOON_LABEL;
                return;
            }
            // The target is the end of today plus (7 - latest level) days. For example, latest
            // level 3 gives the end of today plus 4 days.
            countDownTimer.StartCountDown(PSUtil.GetEODTimestamp() + (7 - _latestLevel) * PSUtil.DAY_IN_SECONDS, "{0}", "", true);
        }

        public override void Dispose()
        {
            // The serialized reference may be unset, so it is checked before disposing.
            if (countDownTimer != null)
            {
                countDownTimer.Dispose();
            }
        }

        public override void RefreshPageUI()
        {
            // Not using.
        }
    }
}
