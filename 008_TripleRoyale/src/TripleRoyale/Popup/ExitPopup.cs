/*
 * Shows one of three confirm-exit dialogs chosen by an ExitPopupEnum: quitting the app, leaving a
 * daily challenge, or skipping a bonus level. Initialize reads the type and a tracking source,
 * then looks up that type's texts and button profiles in a fixed table and applies them. Each
 * variant has its own click handlers, and the type also decides which tracking builder feeds the
 * view and close delegates. Handlers either hide the popup, first unpausing a GameplayScreen
 * parent where the variant calls for it, or move to another screen or quit.
 */
using System.Collections.Generic;
using Core;
using Managers;
using ObsaRio.DependencyManagement;
using DG.Tweening;
using WELREREN;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.GameBoard;
using UnityEngine;
using UnityEngine.Events;

namespace TripleRoyale.Popup
{
    public class ExitPopup : common_infra.Unity.UI.ScreenManager.Engine.PopupScreen
    {
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private ImageTextButtonController quitButton;
        [SerializeField] private ImageTextButtonController playButton;
        [SerializeField] private WELRERENButton closeButton;
        [SerializeField] private WELRERENText title;
        [SerializeField] private WELRERENText desc;
        /// <summary>
        /// These are per-type display settings keyed by string. Initialize reads all five keys, so
        /// any new ExitPopupEnum value needs a full entry here or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ExitPopupEnum, Dictionary<string,object> > _popupInfo = new Dictionary<ExitPopupEnum, Dictionary<string, object>>()
        {
            {ExitPopupEnum.GameQuit, new Dictionary<string, object>()
                {
                    {"title" , "Exit"},
                    {"desc" , "Are you sure\n You want to exit the game?"},
                    {"buttonProfileQuit", "Quit"},
                    {"buttonProfilePlay", "Play"},
                    {"showCloseButton", true},
                }
            },
            {ExitPopupEnum.DailyChallengeQuit, new Dictionary<string, object>()
                {
                    {"title" , "ARE YOU SURE?"},
                    {"desc" , "You'll lose all your current progress. Do you really want to exit?"},
                    {"buttonProfileQuit", "DCQuit"},
                    {"buttonProfilePlay", "DCPlay"},
                    {"showCloseButton", true},
                }
            },
            {ExitPopupEnum.BonusLevelQuit, new Dictionary<string, object>()
                {
                    {"title", "SKIPPING LEVEL?"},
                    {"desc", "Are you sure you want to \n skip the Bonus Level?"},
                    {"buttonProfileQuit", "BonusLevelSkip"},
                    {"buttonProfilePlay", "BonusLevelPlayOn"},
                    {"showCloseButton", true},
                }

            }
        };
        
        private string _trackSource = "";
        private ExitPopupEnum _popupType;
        public override WellaLor.BaseScreen Initialize(params object[] parameters)
        {
            // parameters[0] must be an ExitPopupEnum and parameters[1] a string; fewer arguments
            // or other types make these casts throw.
            _popupType = (ExitPopupEnum)parameters[0];
            _trackSource = (string)parameters[1];
            var popupInfo = _popupInfo[ _popupType ];
            quitButton.SetButtonState(ButtonState.Active,popupInfo["buttonProfileQuit"].ToString());
            playButton.SetButtonState(ButtonState.Active,popupInfo["buttonProfilePlay"].ToString());
            title.SetText(popupInfo["title"].ToString());
            desc.SetText(popupInfo["desc"].ToString());
            // Every table entry sets this flag to true, so with the current table this branch
            // never runs and the close button keeps its prefab state.
            if(!(bool)popupInfo["showCloseButton"])
                closeButton.gameObject.SetActive(false);
            return base.Initialize(parameters);
        }

        public override void IntroAnimation()
        {
            // base.IntroAnimation is deferred to the sequencer's completion listener, so it runs
            // after the in-animation finishes rather than when Play starts.
            popupIn.isOnCompleteEvent = true;
            popupIn.onComplete.AddListener(() =>
            {
                base.IntroAnimation();
            });
            popupIn.Play();
        }
        
        public override void OutroAnimation(System.Action outroCallback)
        {
            // The outro uses the same deferral: the caller's outroCallback reaches
            // base.OutroAnimation only after the out-animation completes.
            popupOut.isOnCompleteEvent = true;
            popupOut.onComplete.AddListener(()=>
            {
                base.OutroAnimation(outroCallback);   
            });
            popupOut.Play();
        }
        
        
        
        public void OnClickQuit()
        {
            SendButtonClickTracking(Constants.TRACK_QUIT);
            // The app quits without hiding the popup. The click is recorded first so the event is
            // issued before the application exits.
            Application.Quit();
        }

        public void OnClickPlay()
        {
            SendButtonClickTracking("play");
            CheckHide();
        }
        public void OnDCClickQuit()
        {
            Track.TrackCounter(GetDCBaseTracking(Constants.TRACK_QUIT));
            // Leaves the challenge by showing the "dp" screen; unlike the other handlers, it
            // neither unpauses nor hides this popup itself.
            PSScreenManager.ShowLLPScreen("dp");
        }

        public void OnDCClickPlay()
        {
            Track.TrackCounter(GetDCBaseTracking(Constants.TRACK_CONTINUE));
            if (ParentScreen is GameplayScreen)
            {
                ( (GameplayScreen) ParentScreen).RaiseStateMachineTransition(Transitions.GameUnPause);
            }
            CheckHide();
        }
        
        public void OnBonusLevelSkip()
        {
            SendClickTrackingBonusLevel("skip");
            // Sends a second, flat counter event for the skip alongside the bonus-level dialog
            // event above.
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(),"skip",
                "puzzle", "", "", "", "", "");
            var gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            // The mode and the selected level are both set before the transition starts, so they
            // are already in place when the GameplayScreen is shown.
            gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            levelManager.SetSelectedLevelIndex(levelManager.GetLatestLevel());
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("bonus_skip", GameplayModes.NormalGamePlay);
        }
        
        
        public void OnBonusLevelPlayOn()
        {
            SendClickTrackingBonusLevel("play_on");
            // Unpausing also requires the bonus-level type, so if this handler were wired to
            // another variant it would hide the popup without unpausing.
            if (ParentScreen is GameplayScreen && _popupType == ExitPopupEnum.BonusLevelQuit)
            {
                RaiseUnPauseTransitionInGamePlay();
            }
            CheckHide();
        }
        
        public void OnClickClose()
        {
            // The plain quit dialog does not unpause on close; only the daily-challenge and
            // bonus-level variants send GameUnPause to a GameplayScreen parent.
            if (_popupType == ExitPopupEnum.DailyChallengeQuit || _popupType == ExitPopupEnum.BonusLevelQuit)
            {
                RaiseUnPauseTransitionInGamePlay();
            }
            CheckHide();
        }

        private void RaiseUnPauseTransitionInGamePlay()
        {
            if (ParentScreen is GameplayScreen)
            {
                ((GameplayScreen) ParentScreen).RaiseStateMachineTransition(Transitions.GameUnPause);
            }
        }

        public override void SetViewTracking()
        {
            // GetBaseTracking is the default builder, and the checks below replace it for the
            // daily-challenge and bonus-level variants. These checks read _popupType, so they pick
            // the intended builder only after Initialize has set it.
            ViewDelegate = GetBaseTracking;
            if (_popupType == ExitPopupEnum.DailyChallengeQuit)
            {
                ViewDelegate = () => GetDCBaseTracking("view");
            }
            if (_popupType == ExitPopupEnum.BonusLevelQuit)
            {
                ViewDelegate = GetBonusLevelBaseTracking;
            }
        }

        public override void SetCloseTracking()
        {
            // Mirrors SetViewTracking, with "close" as the daily-challenge action.
            CloseDelegate = GetBaseTracking;
            if (_popupType == ExitPopupEnum.DailyChallengeQuit)
            {
                CloseDelegate = () =>GetDCBaseTracking("close");
            }
            if (_popupType == ExitPopupEnum.BonusLevelQuit)
            {
                CloseDelegate = GetBonusLevelBaseTracking;
            }
        }

        private void SendButtonClickTracking(string trackF)
        {
            var trackingData = GetBaseTracking();
            // The base builder leaves F unset, and each click fills it with its own action name.
            trackingData.F = trackF;
            Track.TrackCounter(trackingData);
        }
        
        private Tracking GetBaseTracking()
        {
            // Builds a dialog event for the current pack and puzzle, tagged in G with the source
            // string passed to Initialize.
            return new Tracking
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = Constants.TRACK_QUIT_POPUP,
                G = _trackSource
            };
        }

        private Tracking GetDCBaseTracking(string trackF)
        {
            // Daily-challenge events use the pack-puzzle and seed/attempt identifiers instead,
            // leave G and S empty, and ignore _trackSource.
            return new Tracking
            {
                K = "dialog",
                P = TrackingUtils.GetPackPuzzleId(),
                C = TrackingUtils.GetSeedIdAttemptNumber(),
                O = "dp_quit",
                F = trackF,
                G = "",
                S = ""
            };
        }
        
        private Tracking GetBonusLevelBaseTracking()
        {
            // S holds the number of tiles left in the level at the moment the event is built; F is
            // left for SendClickTrackingBonusLevel to fill.
            return new Tracking
            {
                K = "dialog",
                P = TrackingUtils.GetPackPuzzleId(),
                C = TrackingUtils.GetSeedIdAttemptNumber(),
                O = "bonus_level_skip",
                S = TrackingUtils.GetNumberOfTileLeftInLevel()
            };
        }
        
        private void SendClickTrackingBonusLevel(string trackF)
        {
            var trackingData = GetBonusLevelBaseTracking();
            trackingData.F = trackF;
            Track.TrackCounter(trackingData);
        }
    }
}
