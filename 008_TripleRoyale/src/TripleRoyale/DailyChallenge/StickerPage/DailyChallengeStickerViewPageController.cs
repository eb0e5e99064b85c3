/*
 * Shows the daily challenge sticker book one week at a time and lets the player page between weeks
 * by swipe or arrow buttons. PreloadAssets instantiates week pages through the asset provider and
 * keeps the previous, current and next week in a dictionary keyed by week number. Weeks whose
 * content is not yet downloaded get a downloading page, and the week just past the last reachable
 * week gets a locked page. Two view slots take turns: a swipe fills the hidden slot with the
 * target week, tweens both slots across, then swaps them so the visible one is always the active
 * slot. When a week's download finishes, its page is released and reloaded and the screen is
 * reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Data.Download;
using DG.Tweening;
using Managers;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyChallenge.RewardPanel;
using TripleRoyale.DailyChallenge.Utilities;
using Utils.GestureDetection;
using UnityEngine;
using DG.Tweening.Plugins.Options;
using UnityEngine.UI;

namespace TripleRoyale.DailyChallenge.StickerPage
{
    public class DailyChallengeStickerViewPageController : MonoBehaviour, ISwipeGesture, IDisposable
    {
        /// <summary>
        /// Length in seconds of the slide tween, also waited on before the slots swap.
        /// </summary>
        private const float TimeDuration = 0.3f;
        /// <summary>
        /// Tag under which this controller registers for swipe gestures.
        /// </summary>
        private const string TagName = "StickerPage";

        /// <summary>
        /// The slot holding the visible page; MovePages swaps it with _secondaryPage after each
        /// slide.
        /// </summary>
        private RectTransform _activePage;
        private RectTransform _secondaryPage;

        [SerializeField] private StickerPageViewHandler activePageViewHandler;
        [SerializeField] private StickerPageViewHandler secondaryPageViewHandler;
        [SerializeField] private DailyChallengeRewardPanelViewHandler rewardPanel;
        [SerializeField] private WELRERENButton nextButton;
        [SerializeField] private WELRERENButton previousButton;

        /**
         * Only require key of dictionary is int week number.
         * This dictionary is containing all not-downloaded & downloaded content.
         * not-downloaded data is for position purpose only so we can keep whole content size in view.
         * after every week content download i remove this item and change it to downloaded key and content.  
         */
        private Dictionary<int, BaseStickerTypePageHandler> _instantiatedStickerDictionary = new Dictionary<int, BaseStickerTypePageHandler>();
        /// <summary>
        /// Formatted with the week number, so week 3 loads the prefab named "Week3StickerPage".
        /// </summary>
        private string _weekPrefabName = "Week{0}StickerPage";
        private string _lockedPrefabName = "LockedPage";
        
        private ISwipeRegistrar _swipeRegistrar;
        
        private LevelManager _levelManager;
        private DailyChallengeContentDownloader _contentDownloader;

        /// <summary>
        /// Blocks new swipes until MovePages finishes.
        /// </summary>
        private bool _isAnimating;

        private int _currentWeek;
        private int _latestWeek;
        private int _latestLevelNum;
        private IAssetProvider  _assetProvider;
        private DailyChallengeScreen _dailyChallengeScreen;
        /// <summary>
        /// Swipes and arrows do nothing until this is true; it starts false and is set through
        /// SetStickerInteraction, including at the end of each slide.
        /// </summary>
        private bool _isInteractable;

        public void Initialize()
        {
            _isAnimating = false;
            _dailyChallengeScreen = DependencyProvider.GetInstanceAsSingle<DailyChallengeScreen>();
            
            _swipeRegistrar = new SwipeRegistrar();
            _swipeRegistrar.Register(this, TagName);
            DependencyProvider.BindInstanceAsSingle(rewardPanel);
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _contentDownloader = DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
            // Download completions come back through OnWeekContentDownloadComplete until Dispose
            // unregisters it.
            _contentDownloader.RegisterForContentUpdate(OnWeekContentDownloadComplete);
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            
            // Order matters: the latest week and day are read in ResetPageController before the
            // arrow buttons are set up from _currentWeek and _latestWeek.
            _currentWeek = _levelManager.GetCurrentGroup();
            ResetPageController();
            InitializeScrollView();
            rewardPanel.Initialize();
        }

        public void ResetPageController()
        {
            _latestWeek = _levelManager.GetLatestGroup();
            _latestLevelNum = _levelManager.GetLatestLevel();
            // Every page already instantiated is re-initialized with the new latest week and day.
            foreach (BaseStickerTypePageHandler stickerPageHandler in _instantiatedStickerDictionary.Values)
            {
                stickerPageHandler.Initialize(_latestWeek, _latestLevelNum);
            }
        }

        public void RemoveLatestStickerPage()
        {
            // Sorting the keys picks the highest week number held; an empty dictionary makes Last
            // throw.
            List<int> instantiatedStickerWeekNumbers = _instantiatedStickerDictionary.Keys.ToList();
            instantiatedStickerWeekNumbers.Sort();
            int latestInstantiatedStickerWeekNumber = instantiatedStickerWeekNumbers.Last();
            RemoveStickerPageOfWeek(latestInstantiatedStickerWeekNumber);
        }

        private void RemoveStickerPageOfWeek(int week)
        {
            if(_instantiatedStickerDictionary.ContainsKey(week))
            {
                // The page is disposed before its instance is released and its key removed, so a
                // later PreloadAssets call for that week creates a fresh page.
                _instantiatedStickerDictionary[week].Dispose();
                _assetProvider.ReleaseInstance(_instantiatedStickerDictionary[week].gameObject);
                _instantiatedStickerDictionary.Remove(week);
            }
        }

        public async void ReloadAssetsOnDemand()
        {
            // Reloads the pages around the current week, then puts the current week into the
            // visible slot.
            await PreloadAssets(_currentWeek);
            SetPageObject(activePageViewHandler, _currentWeek);
        }

        private void InitializeScrollView()
        {
            _activePage = activePageViewHandler.GetComponent<RectTransform>();
            _secondaryPage = secondaryPageViewHandler.GetComponent<RectTransform>();
            // Listeners are cleared first so a repeated setup does not stack handlers; the next
            // arrow acts as a left swipe (forward) and the previous arrow as a right swipe (back).
            nextButton.onClick.RemoveAllListeners();
            nextButton.onClick.AddListener(() =>
            {
                LeftSwipe("arrows");
            });
            previousButton.onClick.RemoveAllListeners();
            previousButton.onClick.AddListener(() =>
            {
                RightSwipe("arrows");
            });
            RefreshNavigateButtons();
        }

        public void LeftSwipe(string trackType)
        {
            if(!_isInteractable)
            {
                return;
            }
            // Forward paging stops one past the last reachable week: with latest week 3 of 10,
            // week 3 can move to the locked week 4, but week 4 cannot move on.
            if (_currentWeek > Math.Min(_latestWeek, _levelManager.GetTotalGroups()) || _isAnimating)
            {
                // Can't move into future.
                return;
            }

            _isAnimating = true;
            _secondaryPage.gameObject.SetActive(true);
            var anchoredPosition = _secondaryPage.anchoredPosition;
            var activePagePos = _activePage.anchoredPosition;

            // For a forward slide the hidden slot must start on the right, so a negative x is
            // mirrored.
            if (anchoredPosition.x < 0)
            {
                // Flip the position from left to right.
                anchoredPosition.x = -anchoredPosition.x;
                _secondaryPage.anchoredPosition = anchoredPosition;
            }

            // The week changes before tracking and loading, so both use the target week.
            ++_currentWeek;
            _dailyChallengeScreen.CheckForSlottedProgressBar(_currentWeek);
            Track.TrackCounter(GetTracking(trackType, "right", _currentWeek.ToString()));
            // Fills the hidden slot with the target week before it slides in.
            SetPageObject(secondaryPageViewHandler, _currentWeek);
            StartCoroutine(MovePages(anchoredPosition, activePagePos));
            RefreshNavigateButtons();
        }
        
        public void RightSwipe(string trackType)
        {
            if(!_isInteractable)
            {
                return;
            }
            {
                // Week 1 is the first page; nothing lies before it.
                if (_currentWeek <= 1 || _isAnimating)
                {
                    // Can't move into past.
                    return;
                }

                _isAnimating = true;
                _secondaryPage.gameObject.SetActive(true);
                var anchoredPosition = _secondaryPage.anchoredPosition;
                var activePagePos = _activePage.anchoredPosition;

                // For a backward slide the hidden slot must start on the left, so a positive x is
                // mirrored.
                if (anchoredPosition.x > 0)
                {
                    // Flip the position from right to left.
                    anchoredPosition.x = -anchoredPosition.x;
                    _secondaryPage.anchoredPosition = anchoredPosition;
                }

                --_currentWeek;
                _dailyChallengeScreen.CheckForSlottedProgressBar(_currentWeek);
                Track.TrackCounter(GetTracking(trackType, "left", _currentWeek.ToString()));
                SetPageObject(secondaryPageViewHandler, _currentWeek);
                StartCoroutine(MovePages(anchoredPosition, activePagePos));
                RefreshNavigateButtons();
            }
        }

        /// <summary>
        /// Hides the previous arrow on week 1 and the next arrow on the week after the latest; any
        /// other week shows both.
        /// </summary>
        private void RefreshNavigateButtons()
        {
            if (_currentWeek == 1)
            {
                previousButton.gameObject.SetActive(false);
                nextButton.gameObject.SetActive(true);
            }
            else if (_currentWeek == _latestWeek + 1)
            {
                previousButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(false);
            }
            else
            {
                previousButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Vertical swipes have no effect on this page.
        /// </summary>
        public void UpSwipe(string trackType)
        {
        }

        public void DownSwipe(string trackType)
        {
        }

        /// <summary>
        /// Hides the page the slot held, moves the week's page into the slot at its local origin,
        /// and refreshes it.
        /// </summary>
        private void SetPageObject(StickerPageViewHandler pageViewHandler, int currentWeek)
        {
            var activePageHandler = pageViewHandler.GetStickerPageHandler();
            if (activePageHandler != null)
            {
                activePageHandler.gameObject.SetActive(false);
            }

            if (_instantiatedStickerDictionary.ContainsKey(currentWeek))
            {
                var stickerController = _instantiatedStickerDictionary[currentWeek];
                var gameObject = stickerController;
                Transform transform = gameObject.transform;
                transform.SetParent(pageViewHandler.transform);
                transform.localPosition = new Vector3(0, 0, 0);
                gameObject.gameObject.SetActive(true);
            }

            // The week's page must already be in the dictionary; PreloadAssets loads the weeks
            // next to the current one.
            pageViewHandler.SetStickerPageHandler(_instantiatedStickerDictionary[currentWeek]);
            // The page is refreshed for _currentWeek rather than the week argument.
            UpdatePageData(pageViewHandler);
        }

        private void UpdatePageData(StickerPageViewHandler pageViewHandler)
        {
            if (pageViewHandler != null)
            {
                pageViewHandler.UpdatePageData(_currentWeek);
            }
        }

        private IEnumerator MovePages(Vector2 pos, Vector2 activePos)
        {
            // Mirroring the hidden slot's start gives the active slot's exit point: with the
            // hidden slot at x 800 and the active slot at 0, the active slot slides to -800 while
            // the hidden one slides to 0.
            pos.x = -pos.x;
            _activePage.DOAnchorPos(pos, TimeDuration);
            _secondaryPage.DOAnchorPos(activePos, TimeDuration);
            // Loading around the new week runs during the slide; the slot swap waits for both the
            // tween time and the load.
            Task preloadTask = PreloadAssets(_currentWeek);
            // Waits the tween duration and the preload, then swaps references so the visible page is always
            // _activePage.
            yield return new WaitForSeconds(TimeDuration);
            yield return new WaitUntil(() => preloadTask.IsCompleted);
            (_activePage, _secondaryPage) = (_secondaryPage, _activePage);

            (activePageViewHandler, secondaryPageViewHandler) = (secondaryPageViewHandler, activePageViewHandler);
            
            // The slot just moved out stays hidden until the next swipe shows it again.
            _secondaryPage.gameObject.SetActive(false);
            _isAnimating = false;
            // Re-enables paging and sticker taps on the newly visible page.
            SetStickerInteraction(true);
        }

        public void Dispose()
        {
            // Undoes the download callback, reward panel binding and swipe registration made in
            // Initialize, then disposes and releases every instantiated page.
            _contentDownloader.UnregisterFromContentUpdate(OnWeekContentDownloadComplete);
            DependencyProvider.UnbindInstanceAsSingle<DailyChallengeRewardPanelViewHandler>();
            _swipeRegistrar.Unregister(this);
            _swipeRegistrar.Dispose();

            activePageViewHandler.Dispose();
            secondaryPageViewHandler.Dispose();

            foreach (int i in _instantiatedStickerDictionary.Keys)
            {
                _instantiatedStickerDictionary[i].Dispose();
                _assetProvider.ReleaseInstance(_instantiatedStickerDictionary[i].gameObject);
            }
        }

        public async Task PreloadAssets(int weekNum, Action callback = null)
        {
            // maxWeek is the last week that gets a real page. The loop visits the weeks before and
            // after weekNum, capped at maxWeek + 1: for week 3 with maxWeek 3 it visits 2, 3 and
            // 4, and week 0 is skipped.
            int maxWeek = Math.Min(_levelManager.GetTotalGroups(), _latestWeek);
            Transform activePageTransform = activePageViewHandler.gameObject.transform;
            //Instantiation of previous, current and next week prefab of current week
            for (var i = weekNum - 1; i <= Math.Min(weekNum + 1, maxWeek + 1); i++)
            {
                // Weeks still needing a download get the DownloadingPage placeholder, which is
                // replaced after OnWeekContentDownloadComplete removes it.
                GameObject weekPrefab = null;
                if (i > 0 && i <= maxWeek && !_instantiatedStickerDictionary.ContainsKey(i))
                {
                    if (await _contentDownloader.DoesContentRequireDownload(i))
                    {
                        weekPrefab =await _assetProvider.InstantiateAsync("DownloadingPage", activePageTransform, false);
                    }
                    else
                    {
                        weekPrefab = await _assetProvider.InstantiateAsync(string.Format(_weekPrefabName, i), activePageTransform, false);
                    }
                }
                // Instantiate the locked week page
                else if(i > maxWeek && !_instantiatedStickerDictionary.ContainsKey(maxWeek + 1))
                {
                    // Only week maxWeek + 1 reaches this branch, so the locked page is stored
                    // under that key.
                    weekPrefab = await _assetProvider.InstantiateAsync(_lockedPrefabName, activePageTransform, false);
                }

                // If another call added this week during the awaits, the new instance is released
                // so each week keeps one page.
                if(weekPrefab != null && _instantiatedStickerDictionary.ContainsKey(i))
                {
                    _assetProvider.ReleaseInstance(weekPrefab);
                }
                else if(weekPrefab != null)
                {
                    // New pages start hidden and initialized with the latest week and day;
                    // SetPageObject shows them later.
                    weekPrefab.SetActive(false);
                    BaseStickerTypePageHandler stickerWeekHandler = weekPrefab.GetComponent<BaseStickerTypePageHandler>();
                    stickerWeekHandler.Initialize(_latestWeek, _latestLevelNum);
                    _instantiatedStickerDictionary.Add(i,stickerWeekHandler);
                }
            }
            // The callback runs after every week in the range has been handled.
            callback?.Invoke();
        }

        public void InitializeStickerPage(int currentWeek)
        {
            SetPageObject(activePageViewHandler, currentWeek);
        }

        /// <summary>
        /// The swipe methods pass the input source as trackO, the direction as trackF and the
        /// target week as trackG.
        /// </summary>
        private Tracking GetTracking(string trackO, string trackF, string trackG)
        {
            return new Tracking
            {
                K = "daily_challenge",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = trackO,
                F = trackF,
                G = trackG,
                S = TrackingUtils.GetLatestWeekAndLevelForDailyChallenge()
            };
        }

        public void ShowRewardPanel()
        {
            // Order: the sticker grant view is shown and filled for the current level, the panel
            // animates in, and any tap hands control to the screen's post-grant step.
            rewardPanel.gameObject.SetActive(true);
            rewardPanel.InitializeStickerGrantView();
            rewardPanel.UpdateStickerGrantDescription(_levelManager.GetCurrentLevel());
            rewardPanel.ShowRewardPanel();
            rewardPanel.OnClickAnywhere(_dailyChallengeScreen.PostStickerGrantCompleted);
            rewardPanel.ShowStickerCollectionTitle();
        }

        public void EnterZoomedModeSticker(int level, bool isReveal = false)
        {
            activePageViewHandler.EnterZoomedMode(level, isReveal);
        }
        
        public void ExitZoomedModeSticker(int level, bool isReveal = false)
        {
            activePageViewHandler.ExitZoomedMode(level, isReveal);
        }


        public void HideRewardPanel(Action callBack = null)
        {
            rewardPanel.HideStickerCollectionTitle();
            // Disposal and deactivation wait for the hide animation to finish, and the caller's
            // callback runs last.
            rewardPanel.HideRewardPanel(() =>
            {
                rewardPanel.DisposeStickerGrantView();
                rewardPanel.gameObject.SetActive(false);
                callBack?.Invoke();
            });
        }

        public void OnHardwareBackClickedInZoomedView()
        {
            rewardPanel.OnHardwareBackClickedInZoomedView();
        }

        /// <summary>
        /// Update sticker interaction
        /// </summary>
        /// <param name="isInteractable"></param>
        public void SetStickerInteraction(bool isInteractable)
        {
            // The flag gates swipes and arrows; only the visible slot's stickers get the change.
            _isInteractable = isInteractable;
            activePageViewHandler.SetStickerInteraction(isInteractable);
        }

        private void OnWeekContentDownloadComplete(object key)
        {
            try
            {
                // Keys that are not strings are ignored.
                string dataKey = key as string;
                if (dataKey == null)
                {
                    return;
                }
                
                // Removing the week drops its old page, such as the downloading placeholder, so
                // the reload creates the real week page; the current week is handled the same way.
                int week = _contentDownloader.GetWeekFromDownloadKey(dataKey);
                // current week can have download for progressive flow
                RemoveStickerPageOfWeek(week);
                ReloadAssetsOnDemand();
                _dailyChallengeScreen.ResetDailyChallengeScreen();
            }
            catch (Exception e)
            {
                // Failures are logged rather than thrown out of the download callback.
                Debug.LogException(e);
            }
        }
    }
}
