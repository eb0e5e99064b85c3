/*
 * A daily challenge popup with three variants, chosen by the IntroType passed to Initialize: a
 * first intro, a locked-sticker notice that points back to the normal level, and a next-sticker
 * outro. Initialize reads five positional parameters and resolves singleton services.
 * IntroAnimation then asynchronously loads the variant's prefab into the view holder, sets the
 * description, button label and close colour, and decides whether to show the cross before it
 * plays the in-sequence. Button handlers send tracking whose G and S fields depend on the variant,
 * and the outro releases the loaded assets after the out-sequence completes.
 */
using System;
using System.Threading.Tasks;
using DG.Tweening;
using Extensions.UnityEventExtensions;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using Core;
using WellaLor;
using WELREREN;
using UnityEngine;
using TripleRoyale.DailyChallenge.Utilities;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.DailyChallenge.StickerPage.Sticker;
using TripleRoyale.GameBoard;
using Managers;
using UnityEngine.UI;

namespace TripleRoyale.DailyChallenge.Popups
{
    public class DailyChallengeIntroPopup : common_infra.Unity.UI.ScreenManager.Engine.PopupScreen
    {
        private const string DAILY_CHALLENGE_INTRO_DESCRIPTION = "Unlocked now! Come play!";
        
        /// <summary>
        /// Shown only for the NextStickerOnLockedStickerClick variant.
        /// </summary>
        private string DAILY_CHALLENGE_STICKER_DESCRIPTION_ON_LOCKED_STICKER_CLICK = "Come back tomorrow for the next sticker";
        
        private const string DAILY_CHALLENGE_STICKER_DESCRIPTION_ON_OUTRO = "A new sticker is available now.\n Let's go!";

        private const string PLAY_CTA_LABEL = "PLAY";
        private const string LETS_GO_CTA_LABEL = "Let's go!";
        /// <summary>
        /// Filled with the latest normal-challenge level; for example, level 42 gives "CONTINUE TO
        /// LVL 42".
        /// </summary>
        private const string CONTINUE_CTA_LABEL = "CONTINUE TO LVL {0}";

        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private Transform viewHolder;
        [SerializeField] private WELRERENButton closeButton;
        [SerializeField] private WELRERENText descriptionText;
        [SerializeField] private ImageTextButtonController playCTA;
        [SerializeField] private WELRERENImage closeButtonImage;
        [SerializeField] private Color32 closeButtonIntroColor;
        [SerializeField] private Color32 closeButtonStickerColor;
        
        
        private DailyChallengeAssetProvider _dailyChallengeAssetProvider;
        private DailyChallengeStickerIntroViewHandler _dailyChallengeStickerIntroView;
        private GameModeManager _gameModeManager;
        
        private IntroType _introType;
        private DailyChallengeUtilities _dailyChallengeUtilities;
        private LevelManager _levelManager;
        private string _popupTrack;
        private string _screenTrack;
        private bool _checkToShowCrossButton;
        private Action _callBackOnClose;
        private GameObject _stickerView;
        private bool _isDailyChallengeAssetProviderAlreadyBinded;
       
        public override BaseScreen Initialize(params object[] parameters)
        {
            // Parameter order is IntroType, popup tracking name, screen tracking name, cross-check
            // flag, close callback. A first entry that is not an IntroType falls back to Intro.
            // Fewer than four entries throws an index error, and a null in entries 1 to 3 throws
            // on ToString or the bool cast.
            _introType = parameters[0] as IntroType? ?? IntroType.Intro;
            _popupTrack = parameters[1].ToString();
            _screenTrack = parameters[2].ToString();
            _checkToShowCrossButton = (bool)parameters[3];
            _callBackOnClose = parameters[4] as Action;
            _dailyChallengeAssetProvider = new DailyChallengeAssetProvider();
            _dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            // Each popup creates and initialises its own asset provider; Dispose releases it and
            // sets it to null.
            _dailyChallengeAssetProvider.Initialize();
            return base.Initialize();
        }
        private void HandleCrossButton()
        {
            // The cross is hidden only when the flag from Initialize is set and the utilities
            // return 0. In every other case it is shown.
            if (_checkToShowCrossButton &&
                _dailyChallengeUtilities.GetShouldShowCrossButtonOnIntroPopup(false) == 0)
            {
                closeButton.gameObject.SetActive(false);
            }
            else
            {
                closeButton.gameObject.SetActive(true);
            }
        }

        public override void IntroAnimation()
        {
            // The base intro and the in-sequence run only as the callback, after the prefab has
            // loaded and the view is filled.
            InitializePopupView(() => { popupIn.Play(); base.IntroAnimation(); });
        }

        public override void OutroAnimation(System.Action outroCallback)
        {
            // Dispose runs after the base outro inside the completion callback, so the loaded
            // assets stay alive until the out-sequence has finished.
            popupOut.onComplete.AddListenerOnce(() =>
            {
                base.OutroAnimation(outroCallback);
                Dispose();
            });
            popupOut.Play();
        }


        public void OnPlayButtonClicked()
        {
            // Hides the popup first, then opens the challenge flow with the source "intro_popup".
            // Tracking is sent after both steps.
            CheckHide();
            _dailyChallengeUtilities.OpenDailyChallengeDirectFlow("intro_popup");
            var tracking = GetBaseTracking();
            tracking.F = "play";
            Track.TrackCounter(tracking, "");
        }
        private void OnCloseButtonClicked()
        {
            // The caller's close callback runs before the cross tracking and the hide.
            _callBackOnClose?.Invoke();
            var tracking = GetBaseTracking();
            tracking.F = "cross";
            Track.TrackCounter(tracking, "");
            CheckHide();
        }

        public override bool CheckHide()
        {
            // The close delegate is set before the base hide, so the close event carries this
            // variant's G and S values.
            SetCloseTracking();
            return base.CheckHide();
        }
        /// <summary>
        /// Because this method is async void, callers cannot await it; the callback is the only
        /// sign that it finished. The close listener is added each time the intro animation runs.
        /// </summary>
        private async void InitializePopupView(Action callBack = null)
        {
            closeButton.onClick.AddListener(OnCloseButtonClicked);
            switch (_introType)
            {
                case IntroType.Intro:
                    // The text, button state and colour are set only after the awaited prefab has
                    // loaded.
                    await LoadIntroView();
                    descriptionText.text = DAILY_CHALLENGE_INTRO_DESCRIPTION;
                    playCTA.SetButtonState(ButtonState.Active, "DCIntro");
                    playCTA.SetButtonLabel(PLAY_CTA_LABEL);
                    closeButtonImage.color = closeButtonIntroColor;
                    break;
                case IntroType.NextStickerOnLockedStickerClick:
                    await LoadStickerView();
                    descriptionText.text = DAILY_CHALLENGE_STICKER_DESCRIPTION_ON_LOCKED_STICKER_CLICK;
                    playCTA.SetButtonState(ButtonState.Active, "DCReturnToLevel");
                    playCTA.SetButtonLabel(string.Format(CONTINUE_CTA_LABEL, _levelManager.GetLatestLevelForNormalChallenge()));
                    closeButtonImage.color = closeButtonStickerColor;
                    break;
                case IntroType.NextStickerOnOutro:
                    await LoadStickerView();
                    descriptionText.text = DAILY_CHALLENGE_STICKER_DESCRIPTION_ON_OUTRO;
                    playCTA.SetButtonState(ButtonState.Active, "DCLetsGo");
                    playCTA.SetButtonLabel(LETS_GO_CTA_LABEL);
                    closeButtonImage.color = closeButtonStickerColor;
                    break;
                default:
                    // An unhandled type only logs an error. The method still sets the cross button
                    // and invokes the callback, so the popup opens with no prefab loaded into the
                    // view holder.
                    Debug.LogError("Intro type not handled");
                    break;
            }
            HandleCrossButton();
            callBack?.Invoke();
        }

        private async Task LoadStickerView()
        {
            // Kept in a field so Dispose can release this instance.
            _stickerView = await _dailyChallengeAssetProvider.GetPrefab("StickerUnlockBackground", viewHolder);
        }

        public void OnLetsGoButtonClicked()
        {
            CheckHide();
            // Same path as the play button, but the flow source is "sticker".
            _dailyChallengeUtilities.OpenDailyChallengeDirectFlow("sticker");
            var tracking = GetBaseTracking();
            tracking.F = "play";
            Track.TrackCounter(tracking, "");

        }

        /// <summary>
        /// Switches to normal gameplay, selects the latest normal level and opens the gameplay
        /// screen with a transition. This path does not call CheckHide.
        /// </summary>
        public void OnContinueToLevelClick()
        {
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevelForNormalChallenge());
            
            var tracking = GetBaseTracking();
            tracking.F = "play";
            Track.TrackCounter(tracking, "");
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("sticker", GameplayModes.NormalGamePlay);
        }

        private async Task LoadIntroView()
        {
            _dailyChallengeStickerIntroView =
                await _dailyChallengeAssetProvider.GetPrefab<DailyChallengeStickerIntroViewHandler>("IntroBackground",
                    viewHolder);
            // The loaded handler is initialised here; Dispose calls its Dispose only for the Intro
            // variant.
            _dailyChallengeStickerIntroView.Initialize();
        }

        public override void SetViewTracking()
        {
            ViewDelegate = (() =>
            {
                var tracking = GetBaseTracking();
                tracking.F = "view";
                return tracking;
            });
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = (() =>
            {
                var tracking = GetBaseTracking();
                tracking.F = "close";
                return tracking;
            });
        }

        public override void HardwareBackButtonPressed()
        {
            // The hardware back button goes through the full close path (callback, cross tracking,
            // hide) before the base handling.
            OnCloseButtonClicked();
            base.HardwareBackButtonPressed();
        }

        private Tracking GetBaseTracking()
        {
            // For the two sticker variants, G is the current week and level and S is the latest
            // week and level. For Intro, G is empty and S is the screen track from Initialize.
            var g  = _introType==IntroType.NextStickerOnLockedStickerClick || _introType==IntroType.NextStickerOnOutro  ?TrackingUtils.GetCurrentWeekAndLevelForDailyChallenge():"";
            var s = _introType==IntroType.NextStickerOnLockedStickerClick || _introType==IntroType.NextStickerOnOutro  ?TrackingUtils.GetLatestWeekAndLevelForDailyChallenge():_screenTrack;
            
            return new Tracking
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = _popupTrack,
                G = g,
                S = s,
            };
        }

        private void Dispose()
        {
            // Only the Intro variant loads the intro view. In that variant _stickerView is never
            // assigned, so it is still null when it is passed for release below.
            if (_introType == IntroType.Intro)
            {
                _dailyChallengeStickerIntroView.Dispose();
            }

            _dailyChallengeAssetProvider.ReleaseAssetInstance(_stickerView);
            PSScreenManager.GetTopMostTweenedScreen();
            _dailyChallengeAssetProvider.Dispose();
            // Set to null after disposal so this popup does not reuse the provider.
            _dailyChallengeAssetProvider = null;
        }
    }
}
