/*
 * Drives the daily challenge progress bar's gift boxes on top of BaseSlottedProgressBar. Each
 * DailyChallengeProgressBarData ties a slot index to a GiftBox, and the fill and unfill hooks open
 * or close the boxes for a given progress count. An animated reward fill plays the gift box and
 * reward panel sequence and sets isRewardsGranted, which holds back completion until the panel's
 * collect callback runs. Otherwise PostProgressFillComplete reports completion straight to
 * DailyChallengeScreen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WellaLor;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyChallenge;
using TripleRoyale.DailyChallenge.RewardPanel;
using UnityEngine;

namespace TripleRoyale.DailyChallenge
{
    /// <summary>
    /// Serialized pair of a slot index, compared against the progress count, and the gift box shown
    /// at that slot.
    /// </summary>
    [Serializable]
    class DailyChallengeProgressBarData
    {
        public int index;
        public GiftBox giftBox;
    }
    public class DailyChallengeSlottedProgressBar : BaseSlottedProgressBar
    {
        [SerializeField] private List<DailyChallengeProgressBarData> progressData;

        private DailyChallengeRewardPanelViewHandler _rewardPanel;
        private GiftBox _collectedGiftBox;
        private DailyChallengeScreen _dailyChallengeScreen;
        /// <summary>
        /// True from an animated reward spawn until OnRewardsCollectedComplete; while it is set,
        /// PostProgressFillComplete leaves the completion call to the collect callback.
        /// </summary>
        private bool isRewardsGranted;

        /// <summary>
        /// Resolves DailyChallengeScreen from the dependency provider, so the screen must be bound
        /// first; each gift box is initialized before the base fills the bar.
        /// </summary>
        public override void Initialize(int progress)
        {
            isRewardsGranted = false;
            _rewardPanel = ObsaRio.DependencyManagement.DependencyProvider
                                     .GetInstanceAsSingle<DailyChallengeRewardPanelViewHandler>();
            _dailyChallengeScreen =
                ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<DailyChallengeScreen>();
            foreach (DailyChallengeProgressBarData data in progressData)
            {
                data.giftBox.Initialize();
            }

            currentCount = 0; // for changing weeks: reset counter to 0 before starting

            base.Initialize(progress);
        }

        /// <summary>
        /// Closes the boxes instead of initializing them again, and zeroes the count before the
        /// base refills to the new progress.
        /// </summary>
        public void ReInitializeProgress(int progress)
        {
            foreach (DailyChallengeProgressBarData data in progressData)
            {
                data.giftBox.SetGiftBoxClosed();
            }

            currentCount = 0; // for changing weeks: reset counter to 0 before starting

            base.Initialize(progress);
        }


        protected override IEnumerator PostRewardSlotFill(int progressCount, bool isAnimated)
        {
            if (isAnimated)
            {
                // Find takes only the first entry for this index, while the non-animated branch
                // opens every matching entry.
                var data = progressData.Find(x => x.index == progressCount);
                if (data != null && data.giftBox != null)
                {
                    _collectedGiftBox = data.giftBox;
                    _rewardPanel.gameObject.SetActive(true);
                    _rewardPanel.InitializeGiftBoxReward(OnRewardsCollectedComplete);
                    float timeToWait = data.giftBox.PlayGiftBoxJumpIn();
                    _rewardPanel.ShowRewardPanel();
                    // Waits for the duration returned by the jump-in animation before showing the
                    // banner and opening the chest.
                    yield return new WaitForSeconds(timeToWait);
                    _rewardPanel.ShowBanner();
                    _rewardPanel.AnimateBannerText();
                    data.giftBox.PlayChestBoxOpen();
                    yield return new WaitForSeconds(0.2f);
                    _rewardPanel.SpawnRewards();
                    isRewardsGranted = true;
                }
            }
            else
            {
                List<DailyChallengeProgressBarData> giftBoxData =
                    progressData.FindAll(x => x.index == progressCount).Where(entry => entry.giftBox != null)
                                .ToList();
                for (int i = 0; i < giftBoxData.Count; i++)
                {
                    giftBoxData[i].giftBox.SetGiftBoxOpen();
                }
            }
        }


        protected override IEnumerator PostSlotFill(int progressCount, bool isAnimated)
        {
            yield return null;
        }

        protected override IEnumerator PostRewardSlotUnFill(int progressCount, bool isAnimated)
        {
            foreach (DailyChallengeProgressBarData giftBoxData in progressData.FindAll(x => x.index == progressCount)
                         .Where(giftBoxData => giftBoxData.giftBox != null))
            {
                giftBoxData.giftBox.SetGiftBoxClosed();
            }

            yield return null;
        }

        protected override IEnumerator PostSlotUnFill(int progressCount, bool isAnimated)
        {
            yield return null;
        }

        protected override void PostProgressFillComplete()
        {
            if (!isRewardsGranted)
            {
                _dailyChallengeScreen.OnCheckForRewardGrantComplete();
            }
        }

        /// <summary>
        /// Runs as the reward panel's collect callback: opens the box that was animated, tears down
        /// the panel and its rewards, then clears the flag and signals the screen so the state
        /// machine can continue.
        /// </summary>
        private void OnRewardsCollectedComplete()
        {
            if (_collectedGiftBox == null)
            {
                Debug.LogError("Daily Challenge Gift box reference is not set before collecting rewards");
            }
            else
            {
                _collectedGiftBox.SetGiftBoxOpen();
                _collectedGiftBox = null;
            }

            _rewardPanel.HideBanner();
            _rewardPanel.DisposeGiftBoxRewards();
            _rewardPanel.HideRewardPanel(() => { _rewardPanel.gameObject.SetActive(false); });
            isRewardsGranted = false;
            _dailyChallengeScreen.OnCheckForRewardGrantComplete();
        }
    }
}
