/*
 * Drives one sticker on the daily challenge page: its play button label, its shader highlight and
 * reveal values, and what a tap does. Initialize wires the dependencies and the click handler, and
 * must run before any tap. A tap is routed by week, level index and won state to playing the
 * level, an ad-gated replay, a locked popup, or a zoomed view in the reward panel. Zooming
 * reparents the sticker to the reward panel's midpoint and back again. Tween completions then
 * raise state machine transitions on the daily challenge screen.
 */
using Ads;
using DG.Tweening;
using Extensions.UnityEventExtensions;
using Managers;
using ObsaRio.DependencyManagement;
using WELREREN;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.DailyChallenge.Popups;
using TripleRoyale.DailyChallenge.RewardPanel;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Core;

namespace TripleRoyale.DailyChallenge.StickerPage.Sticker
{
    public class StickerController : MonoBehaviour
    {
        /// <summary>
        /// Cached shader property IDs, so SetColor and SetFloat skip a string lookup on each call.
        /// </summary>
        private static readonly int OutlineColor = Shader.PropertyToID("_OutlineColor");
        private static readonly int SilhouetteColor = Shader.PropertyToID("_SilhouetteColor");
        private static readonly int EffectSlider = Shader.PropertyToID("_EffectSlider");
        
        /// <summary>
        /// Formatted with the current group, e.g. group 3 gives "W3PatternParticles".
        /// </summary>
        private const string PatternParticleAssetID = "W{0}PatternParticles";
        /// <summary>
        /// {0} takes one of the sprite tags below, so an icon appears before "PLAY".
        /// </summary>
        private const string PLAY_BUTTON_LABEL = "{0} PLAY";
        private const string ADS_AVAILABLE_SPRITE = "<sprite name=SpriteAsset_6>";
        private const string NO_ADS_AVAILABLE_SPRITE = "<sprite name=SpriteAsset_3>";
        private const string NO_INTERNET_SPRITE = "<sprite name=SpriteAsset_1>";
        
        [SerializeField] private ImageTextButtonController buttonController;
        [SerializeField] private Common_UI.WELRERENButton stickerButton;
        [SerializeField] private Transform sticker;
        /// <summary>
        /// Three outline and silhouette colour pairs. They are for the active, normal and lapsed
        /// looks that the highlight methods apply.
        /// </summary>
        [SerializeField] private Color32 activeOutlineColor;
        [SerializeField] private Color32 normalOutlineColor;
        [SerializeField] private Color32 lapserOutlineColor;
        [SerializeField] private Color32 activeSilhouetteColor;
        [SerializeField] private Color32 normalSilhouetteColor;
        [SerializeField] private Color32 lapserSilhouetteColor;
        [SerializeField] private Transform stickerHolder;
        [SerializeField] private DoTweenAnimationSequencer zoomInTween;
        [SerializeField] private DoTweenAnimationSequencer zoomOutMoveTween;
        [SerializeField] private DoTweenAnimationSequencer zoomOutScaleTween;
        [SerializeField] private DoTweenAnimationSequencer floatingTween;
        
        private WELRERENImage _stickerImage;
        private Material _material;
        private int _levelNum;
        private int _latestWeek;
        private int _latestLevelNum;
        private LevelManager _levelManager;
        private ActiveStickerPageHandler _activeStickerPageViewHandler;
        private GameAdsManager _gameAdsManager;
        private DailyChallengeRewardPanelViewHandler _rewardPanel;
        private Transform _midPoint;
        private DailyChallengeAssetProvider _dailyChallengeAssetProvider;
        private DailyChallengeScreen _dailyChallengeScreen;
        private ParticleSystem _patternParticle;
        private ParticleSystem _trailParticle;
        private bool _isInteractable;
        private bool _isZoomed;
        /// <summary>
        /// Set on each EnterZoomedMode. HideRewardPanel reads it to choose between ending the grant
        /// flow and closing the panel.
        /// </summary>
        private bool _isRevealSticker;
        private Tween _tween;

        /// <summary>
        /// _material is assigned here, so the highlight and reveal methods work only after Start
        /// has run.
        /// </summary>
        private void Start()
        {
            _stickerImage = stickerButton.gameObject.GetComponent<WELRERENImage>();
            // Gives this image its own copy of the material. Colour and effect changes through
            // _material then affect only this sticker.
            _stickerImage.material = new Material(stickerButton.gameObject.GetComponent<WELRERENImage>().material);
            _material = stickerButton.gameObject.GetComponent<WELRERENImage>().material;
        }

        public void SetInteraction(bool isInteractable)
        {
            _isInteractable = isInteractable;
        }

        public void SetZoomed(bool isZoomed)
        {
            _isZoomed = isZoomed;
            // Keeps the screen's zoom flag in step with this sticker's flag.
            _dailyChallengeScreen.SetZoomed(isZoomed);
        }

        /// <summary>
        /// The steps run in order: mark zoomed, raise RevealSticker, move the sticker last among
        /// its siblings so it draws on top, reparent it to the midpoint, then zoom. The particles
        /// and the floating motion start only for completed stickers, once the zoom-in ends.
        /// </summary>
        public void EnterZoomedMode(bool isCompleted = false, bool isReveal = false)
        {
            _isRevealSticker = isReveal;
            SetZoomed(true);
            _dailyChallengeScreen.RaiseStateMachineEvent(Transitions.RevealSticker);
            transform.SetAsLastSibling();
            sticker.SetParent(_midPoint);
            zoomInTween.onComplete.AddListenerOnce(() =>
            {
                if (isCompleted)
                {
                    PlayParticle();
                    floatingTween.Play();
                }
            });
            zoomInTween.Play();
        }

        /// <summary>
        /// Returns early while a particle instance is held. Otherwise it loads one under the
        /// midpoint. Sibling index 0 draws it behind the midpoint's other children, including the
        /// sticker.
        /// </summary>
        private async void PlayParticle()
        {
            if (_patternParticle != null)
            {
                return;
            }
            _patternParticle = await _dailyChallengeAssetProvider.GetPrefab<ParticleSystem>(string.Format(PatternParticleAssetID, _levelManager.GetCurrentGroup()), _midPoint);
            _patternParticle.transform.SetSiblingIndex(0);
            _patternParticle.Play();
        }
        
        /// <summary>
        /// The floating tween and the particle are stopped only when a particle was loaded. The
        /// move and scale tweens play together. When the scale tween completes, a reveal continues
        /// with the sparkle trail, and otherwise CloseRevealedSticker is raised.
        /// </summary>
        public void ExitZoomedMode(bool isReveal = false)
        {
            SetZoomed(false);
            if (_patternParticle != null)
            {
                floatingTween.Stop();
                _patternParticle.Stop(true);
                _dailyChallengeAssetProvider.ReleaseAssetInstance(_patternParticle.gameObject);
            }
            sticker.SetParent(stickerHolder);
            zoomOutScaleTween.onComplete.AddListenerOnce(() =>
            {
                if (isReveal)
                {
                    ParticleGratification();
                }
                else
                {
                    _dailyChallengeScreen.RaiseStateMachineEvent(Transitions.CloseRevealedSticker);
                }
            });

            zoomOutMoveTween.Play();
            zoomOutScaleTween.Play();
        }

        /// <summary>
        /// Loads the sparkle trail under the sticker and moves it to the current slot progress
        /// position over 1 s. On arrival, CheckForRewardGrant is raised at once.
        /// </summary>
        private async void ParticleGratification()
        {
            _trailParticle = await _dailyChallengeAssetProvider.GetPrefab<ParticleSystem>("SparkleTrail", sticker);
            _trailParticle.Play();
            var target = _dailyChallengeScreen.GetCurrentSlotProgress().position;
            _tween = _trailParticle.transform.DOMove(target, 1f).SetEase(Ease.InSine).OnComplete(() =>
            {
                // The release is delayed by 0.3 s, so the trail stays at the target briefly while
                // the next transition is already raised.
                Invoke(nameof(ReturnTrailParticle), 0.3f);
                _dailyChallengeScreen.RaiseStateMachineEvent(Transitions.CheckForRewardGrant);
            });
        }

        private void ReturnTrailParticle()
        {
            _dailyChallengeAssetProvider.ReleaseAssetInstance(_trailParticle.gameObject);
        }

        /// <summary>
        /// indexNum is this sticker's level index within the week. The reward panel's midpoint is
        /// read last and becomes the zoom parent.
        /// </summary>
        public void Initialize(int indexNum, int latestWeek, int latestLevelNum, ActiveStickerPageHandler activeStickerPageHandler)
        {
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameAdsManager = DependencyProvider.GetInstanceAsSingle<GameAdsManager>();
            _rewardPanel = DependencyProvider.GetInstanceAsSingle<DailyChallengeRewardPanelViewHandler>();
            _dailyChallengeScreen = DependencyProvider.GetInstanceAsSingle<DailyChallengeScreen>();
            _dailyChallengeAssetProvider = DependencyProvider.GetInstanceAsSingle<DailyChallengeAssetProvider>();
            _dailyChallengeAssetProvider.Initialize();
            _levelNum = indexNum;
            _latestWeek = latestWeek;
            _latestLevelNum = latestLevelNum;
            _activeStickerPageViewHandler = activeStickerPageHandler;
            // Clearing the listeners first keeps repeated Initialize calls from stacking click
            // handlers.
            stickerButton.onClick.RemoveAllListeners();
            stickerButton.onClick.AddListener(OnStickerClick);
            RefreshButtonUI();
            _midPoint = _rewardPanel.GetMidPosHolder();
        }

        public void ResetData(int latestWeek, int latestLevel)
        {
            _latestWeek = latestWeek;
            _latestLevelNum = latestLevel;
        }

        /// <summary>
        /// The label is cleared first. If a rewarded ad is eligible, the button uses "Play_Active"
        /// with the ad icon. Otherwise it uses "Play_Deactivated" with the no-internet icon when
        /// offline, or the no-ads icon when online. The state stays Active in every branch, and
        /// only the sprite key differs.
        /// </summary>
        public void RefreshButtonUI()
        {
            buttonController.SetButtonLabel("");
            if (_gameAdsManager.IsRewardedAdEligible())
            {
                buttonController.SetButtonState(ButtonState.Active, "Play_Active");
                buttonController.SetButtonLabel(string.Format(PLAY_BUTTON_LABEL, ADS_AVAILABLE_SPRITE));
            }
            else
            {
                buttonController.SetButtonState(ButtonState.Active, "Play_Deactivated");
                if (!ConnectionWrapper.IsInternetConnected(false))
                {
                    buttonController.SetButtonLabel(string.Format(PLAY_BUTTON_LABEL, NO_INTERNET_SPRITE));
                }
                else
                {
                    buttonController.SetButtonLabel(string.Format(PLAY_BUTTON_LABEL, NO_ADS_AVAILABLE_SPRITE));
                }
            }
        }
        
        /// <summary>
        /// During a reveal, it hands off to PostStickerGrantCompleted and leaves the zoom state
        /// alone. Otherwise it exits zoom and hides the panel. Once the hide completes, it disposes
        /// the reveal view and deactivates the panel.
        /// </summary>
        private void HideRewardPanel()
        {
            if (_isRevealSticker)
            {
                _dailyChallengeScreen.PostStickerGrantCompleted();
                return;
            }
            ExitZoomedMode();
            _rewardPanel.HideRewardPanel(() =>
            {
                _rewardPanel.DisposeStickerRevealView();
                _rewardPanel.gameObject.SetActive(false);
            });
        }

        private void OnStickerClick()
        {
            // A tap while zoomed always closes, even when interaction is off.
            if (_isZoomed)
            {
                var tracking = GetBaseTracking();
                tracking.G = "collected";
                tracking.F = "close";
                Track.TrackCounter(tracking, "");
                HideRewardPanel();
                return;
            }
            if (!_isInteractable)
            {
                return;
            }
            int week = _activeStickerPageViewHandler.GetCurrentWeek();
            bool isTodaysDailyChallengeCompleted = _levelManager.GetIsTodaysDailyChallengeCompleted();
            // The group and the selected level are set before any branch, so PlayLevel and the ad
            // flow use this sticker's level.
            _levelManager.SetCurrentGroup(week);
            _levelManager.SetSelectedLevelIndex(_levelNum);
            if (_levelManager.IsLevelWon(week, _levelNum))
            {
                Track.TrackCounter(GetTracking("sticker", "collected", Core.TrackingUtils.GetPackPuzzleId()), "");
                ShowZoomedMode(true, "collected");
                return;
            }

            // In the latest week, the current level plays directly if today is not yet completed.
            // Earlier unwon levels are lapsed, e.g. latest level 4 and a tap on level 2. Later
            // levels are locked.
            if (week == _latestWeek)
            {
                if (!isTodaysDailyChallengeCompleted && _levelNum == _latestLevelNum)
                {
                    PlayLevel();
                    Track.TrackCounter(GetTracking("sticker", "active", Core.TrackingUtils.GetPackPuzzleId()), "");
                }
                else if (_levelNum < _latestLevelNum  && !_levelManager.IsLevelWon(week, _levelNum))
                {
                    Track.TrackCounter(GetTracking("sticker", "lapsed", Core.TrackingUtils.GetPackPuzzleId()), "");
                    // Once today is completed, a lapsed tap starts the ad straight away. Otherwise
                    // it shows the zoomed view, whose play button starts the ad.
                    if (isTodaysDailyChallengeCompleted)
                    {
                        StartWatchVideoSequence();
                    }
                    else
                    {
                        ShowZoomedMode(false, "lapsed", StartWatchVideoSequence);
                    }
                }
                else if (_levelNum > _latestLevelNum)
                {
                    PSScreenManager.ShowPopup<DailyChallengeIntroPopup>(new object[] {IntroType.NextStickerOnLockedStickerClick, "next_sticker", "daily_challenge", false, null});
                    Track.TrackCounter(GetTracking("sticker", "locked", Core.TrackingUtils.GetPackPuzzleId()), "");
                    // Punches the sticker 10 degrees around z for 0.5 s as locked feedback.
                    _stickerImage.gameObject.transform.DOPunchRotation(Vector3.forward * 10f, 0.5f, 10, 1);
                }
            }
            else
            {
                // In past weeks, only unwon stickers respond. Won ones were already handled above.
                if (!_levelManager.IsLevelWon(week, _levelNum))
                {
                    Track.TrackCounter(GetTracking("sticker", "lapsed", Core.TrackingUtils.GetPackPuzzleId()), "");
                    ShowZoomedMode(false, "lapsed", StartWatchVideoSequence);
                }
            }
        }

        /// <summary>
        /// Sets the same group and level as a tap does, then always takes the lapsed ad path. No
        /// won or locked checks are made.
        /// </summary>
        public void OnPlayButtonClicked()
        {
            int week = _activeStickerPageViewHandler.GetCurrentWeek();
            
            _levelManager.SetCurrentGroup(week);
            _levelManager.SetSelectedLevelIndex(_levelNum);
            Track.TrackCounter(GetTracking("sticker", "lapsed", Core.TrackingUtils.GetPackPuzzleId()), "");
            StartWatchVideoSequence();
        }

        /// <summary>
        /// If no ad is eligible, failure is recorded on both counters and nothing is shown. A
        /// successful ad plays the level, while a failed ad records only the watch-to-earn failure.
        /// </summary>
        private void StartWatchVideoSequence()
        {
            if (_gameAdsManager.IsRewardedAdEligible())
            {
                _gameAdsManager.TrySurfaceRewardedAds(WatchAdToPlaySuccess, AdWatchFailure);
            }
            else
            {
                SendPuzzleAdWatchTracking("fail");
                SendWatchToEarnTracking("fail");
            }
        }

        /// <summary>
        /// All closures share one tracking object, and each action overwrites F before sending. A
        /// null onClickPlay means a collected sticker: the panel is set up without a play action
        /// and a tap anywhere closes it. The panel is shown before the zoom starts.
        /// </summary>
        private void ShowZoomedMode(bool isCompleted, string trackG, System.Action onClickPlay = null)
        {
            var tracking = GetBaseTracking();
            tracking.G = trackG;
            _rewardPanel.gameObject.SetActive(true);
            _rewardPanel.ShowRewardPanel(null);
            _rewardPanel.InitializeStickerRevealView(onClickPlay == null);
            tracking.F = "view";
            Track.TrackCounter(tracking, "");
            _rewardPanel.OnClickCloseUpdate(() =>
            {
                tracking.F = "close";
                Track.TrackCounter(tracking, "");
                HideRewardPanel();
            });
            if (onClickPlay != null)
            {
                _rewardPanel.OnClickPlayCallback(() =>
                {
                    tracking.F = "play";
                    Track.TrackCounter(tracking, "");
                    onClickPlay();
                });
            }
            else
            {
                _rewardPanel.OnClickAnywhere(() =>
                {
                    tracking.F = "close";
                    Track.TrackCounter(tracking, "");
                    HideRewardPanel();
                });
            }
            EnterZoomedMode(isCompleted);
        }

        private Tracking GetBaseTracking()
        {
            // Dialog-level tracking whose S is the pack puzzle id. GetTracking below uses the
            // daily_challenge key, and its S is the latest week and level.
            return new Tracking { K = "dialog", P = Core.TrackingUtils.GetPackId(), C = Core.TrackingUtils.GetPuzzleId(), O = "sticker", S = Core.TrackingUtils.GetPackPuzzleId()};
        }

        private void WatchAdToPlaySuccess()
        {
            SendPuzzleAdWatchTracking("success");
            SendWatchToEarnTracking("success");
            PlayLevel();
        }

        private void AdWatchFailure()
        {
            SendWatchToEarnTracking("fail");
        }

        private void SendPuzzleAdWatchTracking(string trackF)
        {
            Track.TrackCounter("puzzle", "", "", "puzzle", trackF,"", "", "", "", "");
        }

        private void SendWatchToEarnTracking(string trackF)
        {
            Track.TrackCounter("dialog", "", "", "w2e", trackF, "puzzle",Core.TrackingUtils.GetAdType(),"","","");
        }

        /// <summary>
        /// Uses the group and level set by the tap or the play button.
        /// </summary>
        private void PlayLevel()
        {
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("", GameplayModes.DailyChallenge);
        }

        public void EnableStickerActiveHighlight()
        {
            _material.SetColor(OutlineColor, activeOutlineColor);
            _material.SetColor(SilhouetteColor, activeSilhouetteColor);
        }
        public void EnableStickerAdHighlight()
        {
            _material.SetColor(OutlineColor, lapserOutlineColor);
            _material.SetColor(SilhouetteColor, lapserSilhouetteColor);
        }
        public void DisableStickerHighlight()
        {
            _material.SetColor(OutlineColor, normalOutlineColor);
            _material.SetColor(SilhouetteColor, normalSilhouetteColor);
        }

        public void HideSticker()
        {
            // 0 and 1 are the two ends of the shader effect. RevealSticker sets the other end.
            _material.SetFloat(EffectSlider, 0);
        }

        public void RevealSticker()
        {
            _material.SetFloat(EffectSlider, 1);
        }

        public void EnableButtonImage()
        {
            buttonController.gameObject.SetActive(true);
        }

        public void DisableButtonImage()
        {
            buttonController.gameObject.SetActive(false);
        }
        
        private Tracking GetTracking(string trackO, string trackF, string trackG)
        {
            return new Tracking { K = "daily_challenge", P = Core.TrackingUtils.GetPackId(), C = Core.TrackingUtils.GetPuzzleId(), O = trackO, F = trackF, G = trackG, S = Core.TrackingUtils.GetLatestWeekAndLevelForDailyChallenge()};
        }

        /// <summary>
        /// Kills only the sparkle trail tween. The zoom and floating tweens are not touched here.
        /// </summary>
        public void Dispose()
        {
            if (_tween != null)
            {
                _tween.Kill();
            }
        }
    }
}
