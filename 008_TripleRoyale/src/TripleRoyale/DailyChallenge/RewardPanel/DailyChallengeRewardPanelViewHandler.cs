/*
 * Fronts the daily challenge reward panel and its three child views: a gift box reward, a sticker
 * grant view and a sticker reveal view. For each view, an initialize step activates its object and
 * a dispose step deactivates it, and callers drive the sequence by calling these in turn. A
 * full-screen tint button catches taps anywhere: OnClickAnywhere shows the tap prompt and adds a
 * listener, and the dispose steps remove all of its listeners. Initialize must run before
 * InitializeStickerGrantView, which reads the two fetched services for tracking.
 */
using System;
using DG.Tweening;
using Extensions.UnityEventExtensions;
using ObsaRio.DependencyManagement;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyChallenge.StickerPage.Sticker;
using TripleRoyale.DailyChallenge.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.DailyChallenge.RewardPanel
{
    public class DailyChallengeRewardPanelViewHandler : MonoBehaviour, IDisposable
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private WELRERENButton tintButton;

        [SerializeField] private GiftBoxRewardViewHandler giftBoxRewardViewHandler;
        [SerializeField] private StickerGrantViewHandler stickerGrantViewHandler;
        [SerializeField] private StickerRevealViewHandler stickerRevealViewHandler;

        [SerializeField] private Transform bottomPosHolder;
        [SerializeField] private Transform midPosHolder;
        [SerializeField] private GameObject tapToContinueTextObj;
        private DailyChallengeUtilities _dailyChallengeUtilities;
        private Managers.LevelManager _levelManager;
        private bool _isInitialized;

        public void Initialize()
        {
            _dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
        }

        public void ShowRewardPanel(Action callBack = null)
        {
            // The fade is started but not awaited, so the callback runs right away, before the
            // fade ends; HideRewardPanel behaves the same way.
            canvasGroup.DOFade(1, 0.2f);
            callBack?.Invoke();
        }

        public void HideRewardPanel(Action callBack = null)
        {
            canvasGroup.DOFade(0, 0.3f);
            callBack?.Invoke();
        }

        public void InitializeGiftBoxReward(Action onClickCollect)
        {
            giftBoxRewardViewHandler.gameObject.SetActive(true);
            giftBoxRewardViewHandler.Initialize(onClickCollect);
        }

        public void ShowBanner()
        {
            giftBoxRewardViewHandler.ShowBanner();
        }

        public void HideBanner()
        {
            giftBoxRewardViewHandler.gameObject.SetActive(false);
            giftBoxRewardViewHandler.HideBanner();
        }

        public void SpawnRewards()
        {
            // Rewards are animated in from the local position of bottomPosHolder.
            giftBoxRewardViewHandler.SpawnRewards(bottomPosHolder);
        }

        public void AnimateBannerText()
        {
            giftBoxRewardViewHandler.AnimateBannerText();
        }

        public void DisposeGiftBoxRewards()
        {
            giftBoxRewardViewHandler.Dispose();
            giftBoxRewardViewHandler.gameObject.SetActive(false);
        }

        public void InitializeStickerGrantView()
        {
            stickerGrantViewHandler.gameObject.SetActive(true);
            // Records a sticker grant tracking counter with pack, puzzle, current and latest
            // week/level, and the week's sticker count as a string.
            Track.TrackCounter("daily_challenge", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(),
                Constants.TRACK_STICKER_GRANT, Core.TrackingUtils.GetCurrentWeekAndLevelForDailyChallenge(),
                _dailyChallengeUtilities.GetTotalSticketsCollectedForWeek(_levelManager.GetCurrentGroup())+"",
                Core.TrackingUtils.GetLatestWeekAndLevelForDailyChallenge(), "", "", "");
                
        }

        public void UpdateStickerGrantDescription(int levelNumber)
        {
            stickerGrantViewHandler.UpdateStickerGrantDescription(levelNumber);
        }

        public void ShowStickerCollectionTitle()
        {
            stickerGrantViewHandler.ShowStickerCollectionTitle();
        }

        public void HideStickerCollectionTitle()
        {
            stickerGrantViewHandler.HideStickerCollectionTitle();
        }

        public void DisposeStickerGrantView()
        {
            tapToContinueTextObj.SetActive(false);
            // Removes the listeners added by OnClickAnywhere, so a later tap doesn't run an old
            // close callback.
            tintButton.onClick.RemoveAllListeners();
            stickerGrantViewHandler.gameObject.SetActive(false);
        }

        public void InitializeStickerRevealView(bool isLevelComplete = false)
        {
            stickerRevealViewHandler.Initialize(isLevelComplete);
            stickerRevealViewHandler.gameObject.SetActive(true);
        }

        public void OnClickCloseUpdate(Action onClickClose)
        {
            stickerRevealViewHandler.OnClickCloseUpdate(onClickClose);
        }

        public void OnClickPlayCallback(Action onClickPlay)
        {
            stickerRevealViewHandler.SetPlayButtonAction((onClickPlay));
        }

        public void DisposeStickerRevealView()
        {
            tapToContinueTextObj.SetActive(false);
            tintButton.onClick.RemoveAllListeners();
            stickerRevealViewHandler.Dispose();
            stickerRevealViewHandler.gameObject.SetActive(false);
        }

        public void OnClickAnywhere(Action onClickClose)
        {
            // Pairs with DisposeStickerGrantView and DisposeStickerRevealView, which hide the
            // prompt again and remove all tint listeners.
            tapToContinueTextObj.SetActive(true);
            tintButton.onClick.AddListenerOnce(() => { onClickClose?.Invoke(); });
        }

        public void OnHardwareBackClickedInZoomedView()
        {
            // Acts as a tap on the tint, so the back key runs whatever close callback
            // OnClickAnywhere registered.
            tintButton.onClick.Invoke();
        }

        public Transform GetMidPosHolder()
        {
            return midPosHolder;
        }

        public void Dispose()
        {
        }
    }
}
