/*
 * Runs the gift box reward step of the daily challenge. Initialize gathers services, sets up the
 * banner and the collect button, starts preloading the "game_rewards" assets, and records the
 * current group and the week's cleared level count. SpawnRewards asks the level manager for the
 * rewards for that group and count, creates one icon per reward asynchronously, and animates each
 * icon in once it exists; it then shows the reward text and the collect button. OnClickCollect
 * grants the rewards, tracks the collect and calls back. Dispose releases icons, preloads and
 * button state, but only after Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.Popup.LevelOutro.LevelComplete;
using TripleRoyale.Popup.RewardView;
using TripleRoyale.Reward;
using UnityEngine;
using UnityEngine.UI;
using ButtonState = TripleRoyale.Common_UI.ButtonController.ButtonState;

namespace TripleRoyale.DailyChallenge.RewardPanel
{
    public class GiftBoxRewardViewHandler : MonoBehaviour
    {
        private const string REWARD_POPUP_ASSET = "game_rewards";

        [SerializeField] private LevelCompleteBannerViewHandler levelCompleteBannerView;
        [SerializeField] private ImageTextButtonController collectButton;
        [SerializeField] private Transform rewardIconHolder;
        [SerializeField] private WELREREN.WELRERENText bannerText;
        [SerializeField] private GameObject rewardText;

        private Action _collectCallback;
        private DailyChallengeUtilities _dailyChallengeUtilities;
        private DailyChallengeScreen _dailyChallengeScreen;
        private IAssetProvider _assetProvider;
        private Managers.LevelManager _levelManager;
        private List<GameReward> _rewards;
        private List<RewardItem> _rewardItems;
        /// <summary>
        /// Release handles filled in by the two preload callbacks and passed back in Dispose.
        /// </summary>
        private int _releaseAudioClipHandle;
        private int _releaseGameObjectHandle;
        private bool _isInitialized;
        private int _currentGroup;
        private int _totalCleared;

        public void Initialize(Action onClickCollect)
        {
            _dailyChallengeScreen=DependencyProvider.GetInstanceAsSingle<DailyChallengeScreen>();
            _dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            _rewardItems = new List<RewardItem>();
            levelCompleteBannerView.Initialize(true);
            
            PreloadAssets();
            SetupCollectButton();

            _collectCallback = onClickCollect;
            // Group and cleared count are captured here, so the rewards shown and the tracking
            // label reflect the state when the panel opened.
            _currentGroup = _levelManager.GetCurrentGroup();
            _totalCleared = _dailyChallengeUtilities.GetTotalLevelsClearedForWeek(_levelManager.GetCurrentGroup());
            FireRewardTracking("view");
            _isInitialized = true;
        }

        private void PreloadAssets()
        {
            // The same key is preloaded twice, once for GameObjects and once for AudioClips, and
            // each preload keeps its own release handle.
            _assetProvider.PreloadAssetsAsync<GameObject>(REWARD_POPUP_ASSET, i => _releaseGameObjectHandle = i, Debug.LogException, null);
            _assetProvider.PreloadAssetsAsync<AudioClip>(REWARD_POPUP_ASSET, i => _releaseAudioClipHandle = i, Debug.LogException, null);
        }

        public void ShowBanner()
        {
            levelCompleteBannerView.PlayBannerInAnimation(true);
        }

        public void HideBanner()
        {
            levelCompleteBannerView.PlayBannerOutAnimation(true);
        }

        private void SetupCollectButton()
        {
            collectButton.SetButtonState(ButtonState.Active, "Collect");
        }

        public void OnClickCollect()
        {
            // The cleared count is read again at click time, while the group comes from the value
            // captured in Initialize.
            int totalLevelCleared = _dailyChallengeUtilities.GetTotalLevelsClearedForWeek(_levelManager.GetCurrentGroup());
            _levelManager.TryGrantRewardOnLevelComplete(_currentGroup, totalLevelCleared);
            FireRewardTracking("collect");
            _collectCallback?.Invoke();
        }

        public void SpawnRewards(Transform rewardSpawnPos)
        {
            StartCoroutine(AnimateRewardsIn(rewardSpawnPos));
        }

        private IEnumerator AnimateRewardsIn(Transform rewardSpawnPos)
        {
            _rewards = _levelManager.GetRewardsOnLevelCompletion(_currentGroup, _totalCleared);
            // Not awaited: icons appear over later frames, so the loop below waits for each index
            // to exist before animating that icon.
            InstantiateRewardIcons();

            yield return new WaitForSeconds(0.3F);
            for (int i = 0; i < _rewards.Count; i++)
            {
                int index = i;
                // With 3 rewards, each icon starts moving at least 0.1 s after the one before it,
                // and only once the icon at that index has been added.
                yield return new WaitUntil(() => _rewardItems.Count > index);
                yield return new WaitForSeconds(0.1f);
                _rewardItems[index].RewardsIn(rewardSpawnPos.localPosition, Vector3.zero);
            }

            yield return new WaitForSeconds(0.3F);
            rewardText.SetActive(true);
            // The Ripple sequence starts in the completion callback of ButtonIn, so it plays after
            // the button has come in.
            collectButton.PlayTweenSequence("ButtonIn", () =>
            {
                collectButton.PlayTweenSequence("Ripple", null);
            });
        }

        public void AnimateBannerText()
        {
            StartCoroutine(AnimateBannerTextCoroutine());
        }

        private IEnumerator AnimateBannerTextCoroutine()
        {
            // Each character fades in and punches its scale, with starts 0.03 s apart in character
            // order; for example, 20 characters take about 0.6 s to all start.
            DOTweenTMPAnimator tmpAnimator = new DOTweenTMPAnimator(bannerText);

            for (int i = 0; i < tmpAnimator.textInfo.characterCount; i++)
            {
                Sequence sequence = DOTween.Sequence();
                sequence.Append(tmpAnimator.DOFadeChar(i, 1, 0.2f));
                sequence.Join(tmpAnimator.DOPunchCharScale(i, 2f, 0.4f, 1, 2f));
                sequence.Play();

                yield return new WaitForSeconds(0.03f);
            }
        }

        private async void InstantiateRewardIcons()
        {
            // Each creation is awaited in turn, so _rewardItems grows in the same order as
            // _rewards.
            foreach (GameReward reward in _rewards)
            {
                RewardItem rewardItem = (await _assetProvider
                        .InstantiateAsync("RewardIcon", rewardIconHolder, false))
                    .GetComponent<RewardItem>();
                rewardItem.Initialize(reward);
                _rewardItems.Add(rewardItem);
            }
        }

        private void FireRewardTracking(string trackF)
        {
            // The label is group_cleared; for example, group 2 with 5 levels cleared gives "2_5".
            Track.TrackCounter("dialog", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(),
                Constants.TRACK_REWARD_GRANT, trackF, "daily_challenge",
                $"{_currentGroup}_{_totalCleared}", "", "", "");
        }

        public void Dispose()
        {
            // The guard avoids using the asset provider and the icon list before Initialize has
            // set them.
            if (_isInitialized)
            {
                foreach (RewardItem rewardItem in _rewardItems)
                {
                    _assetProvider.ReleaseInstance(rewardItem.gameObject);
                }

                rewardText.SetActive(false);
                _assetProvider.ReleasePreloadedAssets(_releaseAudioClipHandle);
                _assetProvider.ReleasePreloadedAssets(_releaseGameObjectHandle);
                collectButton.StopTweenSequence("Ripple");
                collectButton.Dispose();
            }
        }
    }
}
