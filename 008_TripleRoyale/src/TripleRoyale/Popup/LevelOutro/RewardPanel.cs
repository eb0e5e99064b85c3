/*
 * MonoBehaviour that shows the rewards earned after a level and lets the player collect them.
 * Initialize must run first: it preloads the "game_rewards" GameObject and AudioClip assets,
 * activates the collect button and sends a view event. InitializeReward then spawns one icon per
 * reward and animates the icons and the button in. OnClickCollect fires the caller's callback
 * once. ShowGrantRewardAnimation hands the icons to a CollectablesPopup that flies them to the
 * button. CloseRewardPanel plays the outro and hides the panel, and Dispose releases the preload
 * handles only if Initialize ran.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ObsaRio;
using ObsaRio.AssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.Popup.RewardView;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.Popup.LevelOutro.LevelComplete;
using TripleRoyale.Reward;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Popup.LevelOutro
{
    public class RewardPanel : MonoBehaviour
    {
        /// <summary>
        /// Asset key used for both preloads in PreloadAssets: one for GameObjects and one for
        /// AudioClips.
        /// </summary>
        private const string REWARD_POPUP_ASSET = "game_rewards";

        [SerializeField] private ImageTextButtonController collectButton;
        [SerializeField] private Transform rewardIconHolder;
        [SerializeField] private Transform spawnPos;
        [SerializeField] private GameObject rewardPanelHolder;
        [SerializeField] private HorizontalLayoutGroup rewardHolderLayoutGroup;
        [SerializeField] private DoTweenAnimationSequencer[] introAnimations;
        [SerializeField] private DoTweenAnimationSequencer[] outroAnimations;
        private const string COLLECT_CTA_TEXT = "Collect";

        private List<GameReward> _rewards;
        private Action _collectCallback;

        private IAudioPlayerFacade _audioPlayerFacade;
        private IAssetProvider _assetProvider;
        /// <summary>
        /// Filled in by the preload callbacks when loading finishes, and passed back to
        /// ReleasePreloadedAssets in Dispose.
        /// </summary>
        private int _releaseAudioClipHandle;
        private int _releaseGameObjectHandle;

        private List<RewardItem> _rewardItems;
        /// <summary>
        /// Guards Dispose so preload handles are released only after Initialize has run.
        /// </summary>
        private bool _isInitialized = false;
        private ButtonTapMode _collectButtonTapMode;
        /// <summary>
        /// Makes collection one-shot: OnClickCollect ignores taps after the first until Initialize
        /// resets this flag.
        /// </summary>
        private bool _isRewardCollected;
        private string _trackG;
        private string _trackS;

        /// <summary>
        /// source becomes the tracking G field and trackS the S field for both the view and collect
        /// events. The view event is sent at the end, after assets start preloading.
        /// </summary>
        public void Initialize(List<GameReward> rewards, string source, string trackS = "",
            Action callBack = null)
        {
            _rewardItems = new List<RewardItem>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            _rewards = rewards;
            PreloadAssets();
            SetupCollectButton();
            _collectCallback = callBack;
            _isRewardCollected = false;
            _trackG = source;
            _trackS = trackS;
            Track.TrackCounter(GetTracking("view"));
            _isInitialized = true;
        }

        private void SetupCollectButton()
        {
            collectButton.SetButtonActivated(true);
            collectButton.SetButtonState(ButtonState.Active, "Collect_Control");
        }

        public void SetButtonName(string value)
        {
            collectButton.SetButtonLabel(value);
        }

        public void PlayRewardPanelIn()
        {
            rewardPanelHolder.SetActive(true);
            foreach (var introAnimation in introAnimations)
            {
                introAnimation.Play();
            }
        }

        public void OnClickCollect()
        {
            if (_isRewardCollected)
                return;

            // The flag is set before the callback runs, so a tap re-entering from the callback is
            // ignored.
            _isRewardCollected = true;
            SendCollectClickTracking();
            _collectCallback?.Invoke();
        }

        private void SendCollectClickTracking()
        {
            Track.TrackCounter(GetTracking("collect"));
        }

        private void PreloadAssets()
        {
            // Both preloads are fire-and-forget. Their handles are stored when they complete, and
            // any failure is only logged through Debug.LogException.
            _assetProvider.PreloadAssetsAsync<GameObject>(REWARD_POPUP_ASSET, delegate(int i) { _releaseGameObjectHandle = i; }, Debug.LogException);
            _assetProvider.PreloadAssetsAsync<AudioClip>(REWARD_POPUP_ASSET, delegate(int i) { _releaseAudioClipHandle = i; }, Debug.LogException);
        }
        
        public void InitializeReward(Action callBack = null)
        {
            StartCoroutine(InitializeRewardView(callBack));
        }

        /// <summary>
        /// Timing after start: 0.3 s, then 0.1 s before each loaded icon, then 0.3 s before the
        /// button plays "In" followed by "Ripple". With three icons already loaded, they animate at
        /// about 0.4, 0.5 and 0.6 s and the button at about 0.9 s.
        /// </summary>
        private IEnumerator InitializeRewardView(Action callBack = null)
        {
            // Not awaited: icons load async, so the loop below animates items as they are added
            // during its waits; icons arriving after the loop ends are not animated.
            InstantiateRewardIcons();
            yield return new WaitForSeconds(0.3f);
            _audioPlayerFacade.PlayOneShot("reward_grant", AudioMixerType.SFX);
            for (int i = 0; i < _rewardItems.Count; i++)
            {
                yield return new WaitForSeconds(0.1f);
                // Each icon animates from the spawn point's local position to the origin.
                _rewardItems[i].RewardsIn(spawnPos.localPosition, Vector3.zero);
            }

            yield return new WaitForSeconds(0.3f);
            collectButton.PlayTweenSequence("In", () =>
            {
                collectButton.PlayTweenSequence("Ripple");
            });
            // Disabling the layout group freezes the icons where they are; it no longer rearranges
            // its children.
            rewardHolderLayoutGroup.enabled = false;
            callBack?.Invoke();
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// Builds one entry per loaded icon, targeting the button's mid holder. Each arrival
        /// punches the button's scale and then resets it to exactly one, so overlapping punches
        /// cannot leave the button resized.
        /// </summary>
        public void ShowGrantRewardAnimation(Action onRewardGrantAnimationComplete)
        {
            List<CollectableRewardData> collectableRewardData = new List<CollectableRewardData>();
            for (int i = 0; i < _rewardItems.Count; i++)
            {
                collectableRewardData.Add(new CollectableRewardData(_rewardItems[i].transform,
                    collectButton.GetMidHolder, 0.5f, Vector3.one * 0.5f,
                    () => collectButton.transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 10, 1).OnComplete(() =>
                    {
                        collectButton.transform.localScale = Vector3.one;
                    })));
            }

            PSScreenManager.ShowPopup<CollectablesPopup>(collectableRewardData, onRewardGrantAnimationComplete);
        }

        public void CloseRewardPanel()
        {
            var i = 0;
            // Only the last outro animation gets the hide listener, so the panel hides when that
            // one completes. The others play alongside it.
            foreach (var outroAnimation in outroAnimations)
            {
                i++;
                if (i == outroAnimations.Length)
                {
                    outroAnimation.onComplete.AddListener(HideRewardPanel);
                }
                outroAnimation.Play();
            }

            // With no outro animations, no listener exists, so the panel is hidden at once.
            if (outroAnimations.Length == 0)
                rewardPanelHolder.gameObject.SetActive(false);

            return;

            void HideRewardPanel()
            {
                rewardPanelHolder.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Icons are instantiated one at a time, so _rewardItems fills in reward order while
        /// InitializeRewardView is already iterating it.
        /// </summary>
        async private void InstantiateRewardIcons()
        {
            foreach (var reward in _rewards)
            {
                var iconGameObject = await _assetProvider.InstantiateAsync("RewardIcon", rewardIconHolder);
                RewardItem rewardItem = iconGameObject.GetComponent<RewardItem>();
                rewardItem.Initialize(reward);
                _rewardItems.Add(rewardItem);
            }
        }
        
        /// <summary>
        /// Shared by the view and collect events; only F differs between them.
        /// </summary>
        private Tracking GetTracking(string trackF)
        {
            return new Tracking
            {
                K = "dialog",
                P = Core.TrackingUtils.GetPackId(),
                C = Core.TrackingUtils.GetPuzzleId(),
                O = Constants.TRACK_REWARD_GRANT,
                F = trackF,
                G = _trackG,
                S = _trackS
            };
        }

        public void Dispose()
        {
            if (_isInitialized)
            {
                _assetProvider.ReleasePreloadedAssets(_releaseAudioClipHandle);
                _assetProvider.ReleasePreloadedAssets(_releaseGameObjectHandle);
            }
            
            // The button is disposed even when Initialize never ran.
            collectButton.Dispose();
        }
    }
}
