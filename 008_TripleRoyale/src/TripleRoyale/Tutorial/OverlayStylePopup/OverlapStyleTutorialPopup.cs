/*
 * Runs a step-by-step tutorial as a popup. Initialize takes a TutorialInfo and a tracking source,
 * resolves its helpers and starts at step 0. Each step turns the tint overlay on or off and
 * disables or restores the main camera and canvas raycasters. It then sets up dismissal and the
 * dialog box, and asks the optimal move finder which tile to highlight and mark. When dismissal
 * completes, the highlights are torn down and SetTutorialComplete either moves to the next step or
 * finishes, which notifies TutorialManager and hides the popup. The back button does nothing.
 */
using System;
using DG.Tweening;
using ObsaRio.DependencyManagement;
using WellaLor;
using WELREREN;
using static Signals.GameBoardSignals;
using TMPro;
using TripleRoyale.GameBoard;
using TripleRoyale.OptimalMoveFinder;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TripleRoyale.Tutorial.OverlayStylePopup
{
    public class OverlapStyleTutorialPopup : common_infra.Unity.UI.ScreenManager.Engine.PopupScreen
    {
        [SerializeField] private TutorialDialogBoxController tutorialDialogBoxController;

        private TutorialTargetHighlighter _tutorialTargetHighlighter;
        private TileMarker _tileMarker;

        [SerializeField] private TutorialDismissal tutorialDismissal;

        [SerializeField] private WELRERENImage tint;

        private TutorialInfo _tutorialInfo;
        private int _ongoingStep;
        private UISystem _uiSystem;
        private TutorialManager _tutorialManager;

        private string _trackSource;
        private IOptimalMoveFinder _optimalMoveFinder;
        private TileRegistry _tileRegistry;

        public override BaseScreen Initialize(params object[] parameters)
        {
            // Index 0 must be the TutorialInfo and index 1 the tracking source string. With fewer
            // parameters only an error is logged.
            if (parameters.Length > 1)
            {
                _tutorialInfo = (TutorialInfo)parameters[0];
                _trackSource = (string)parameters[1];
            }
            else
            {
                Debug.LogError("Pass the tutorial info to show");
            }

            _tutorialManager = DependencyProvider.GetInstanceAsSingle<TutorialManager>();
            // UISystem comes from a scene search rather than the dependency provider, so one must
            // exist in the scene. The raycast helpers toggle its two canvases.
            _uiSystem = GameObject.FindObjectOfType<UISystem>();
            _tutorialTargetHighlighter = new TutorialTargetHighlighter();
            _optimalMoveFinder = DependencyProvider.GetInstanceAsSingle<IOptimalMoveFinder>();
            _tileMarker = DependencyProvider.GetInstanceAsSingle<TileMarker>();
            // Dismissal and the highlighter are initialised before StartTutorialSequence because
            // step 0 uses both at once.
            tutorialDismissal.Initialise();
            _tutorialTargetHighlighter.Initialise();
            // The first step runs inside this call, before base.Initialize.
            StartTutorialSequence();
            return base.Initialize(parameters);
        }

        private void Update()
        {
            // Each left-button press, anywhere on screen, logs a tap counter with the pointer x
            // and y. They are formatted with invariant culture, so the decimal mark is a dot in
            // every locale.
            if (Input.GetMouseButtonDown(0))
                Track.TrackCounter("puzzle", Core.TrackingUtils.GetPackPuzzleId(),
                    Core.TrackingUtils.GetSeedIdAttemptNumber(), "tutorial_screen_tap", "",
                    Input.mousePosition.x.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Input.mousePosition.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public override void PostShow()
        {
            // After the popup is shown, this reports animations as not ongoing, then runs the base
            // post-show.
            DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>()
                .Fire(new SignalOnAnimationsStartComplete(isAnimationOnGoing: false));
            base.PostShow();
        }

        public override void IntroAnimation()
        {
            // Fades the tint to 0.58 alpha over 0.3 s, with no completion callback.
            AnimateTintFade(0.58f, 0.3f);
        }

        private void SetupClickFunctionality()
        {
            // Turns off the main camera's 2D physics raycaster and the graphic raycasters of the
            // tweened and popup canvases, so board objects and those canvases get no pointer
            // events. ResetRaycasts turns the same three back on.
            Camera mainCam = Camera.main;
            if (mainCam != null)
                mainCam.GetComponent<Physics2DRaycaster>().enabled = false;
            _uiSystem.unstrechedTweenedCanvas.GetComponent<GraphicRaycaster>().enabled = false;
            _uiSystem.popupCanvas.GetComponent<GraphicRaycaster>().enabled = false;
        }

        private void StartTutorialSequence()
        {
            _ongoingStep = 0;
            ExecuteStep();
        }

        private void ExecuteStep()
        {
            // There is no bounds check, so _ongoingStep must be a valid index into steps.
            // SetTutorialComplete keeps this true by advancing only when a next step exists.
            Step currentStep = _tutorialInfo.steps[_ongoingStep];
            SetupOverlayAndClicks(currentStep);
            tutorialDismissal.SetupDismissal(currentStep.dismissalType, OnStepDismissalStarted, OnStepDismissalCompleted,
                _uiSystem);
            tutorialDialogBoxController.Initialise(currentStep.dialogBox);

            // When the move finder returns no tile, the step stops after the overlay, dismissal
            // and dialog are set up. Nothing is highlighted or marked, and no step tracking fires.
            Tile.Tile tileToMove = _optimalMoveFinder.GetNextTileToMove();
            if (tileToMove == null)
                return;
            _tutorialTargetHighlighter.HighlightTarget(currentStep.targetInfo, tileToMove);
            _tileMarker.SetupMarker(currentStep.markerType, currentStep.markerPosition, tileToMove, currentStep);

            FireStepTracking();
        }

        private void SetupOverlayAndClicks(Step currentStep)
        {
            tint.enabled = currentStep.showOverlay;
            // Clicks are blocked only when the overlay shows and the step has a target element. In
            // every other case raycasts are restored, which also undoes blocking left by an
            // earlier step.
            if (currentStep.showOverlay && currentStep.targetInfo.targetElement != TargetElement.None)
            {
                SetupClickFunctionality();
            }
            else
            {
                ResetRaycasts();
            }
        }

        private void FireStepTracking()
        {
            // Tracked step numbers start at one. For example, step index 0 is sent as TRACK_STEP
            // followed by "_1".
            Track.TrackCounter(GetTracking(Constants.TRACK_STEP + "_" + (_ongoingStep + 1)), "");
        }

        private void OnStepDismissalStarted(Tile.Tile tilePlayed)
        {
            // A null tile skips the highlighter update, and the hand marker is destroyed in either
            // case.
            if (tilePlayed != null)
                _tutorialTargetHighlighter.MarkTilePlayed(tilePlayed);
            _tileMarker?.DestroyHandMarker();
        }

        private void OnStepDismissalCompleted()
        {
            PostFadeComplete();
        }

        private void PostFadeComplete()
        {
            tutorialDismissal.TearDownDismissal();
            // SetTutorialComplete is passed as the callback, so it runs only after the highlights
            // are torn down.
            _tutorialTargetHighlighter.TearDownAllHighlights(SetTutorialComplete);
        }

        private void SetTutorialComplete()
        {
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            // At least one match done in the level counts as the first match having happened.
            bool hasFirstTileMatchhappened = _tileRegistry.GetNumberOfMatchesDoneInLevel() > 0;
            // A step that finishes on a set match ends the whole tutorial once any match has been
            // made, even if more steps follow. Otherwise the next step runs, or the tutorial ends
            // after the last step. Example: with 3 steps, index 1 and no OnSetMatch, the index
            // becomes 2 and ExecuteStep runs; at index 2 the tutorial completes.
            if (_tutorialInfo.steps[_ongoingStep].finishTutorial == FinishTutorial.OnSetMatch &
                hasFirstTileMatchhappened)
            {
                StartTutorialCompletedSequence();
            }
            else
            {
                if (_ongoingStep + 1 < _tutorialInfo.steps.Count)
                {
                    _ongoingStep++;
                    ExecuteStep();
                }
                else
                {
                    StartTutorialCompletedSequence();
                }
            }
        }

        private void StartTutorialCompletedSequence()
        {
            // Input is restored first. Then TutorialManager releases its camera and invokes its
            // callback, and CheckHide disposes the helpers and hides the popup.
            ResetRaycasts();
            _tutorialManager.RaiseTutorialCompleted();
            CheckHide();
        }

        private void ResetRaycasts()
        {
            Camera mainCam = Camera.main;
            if (mainCam != null)
                mainCam.GetComponent<Physics2DRaycaster>().enabled = true;
            _uiSystem.unstrechedTweenedCanvas.GetComponent<GraphicRaycaster>().enabled = true;
            _uiSystem.popupCanvas.GetComponent<GraphicRaycaster>().enabled = true;
        }

        private void AnimateTintFade(float targetValue, float timeTaken, TweenCallback callBack = null)
        {
            // The tween starts at once, and any callback is attached after Play.
            Tween t = tint.DOFade(targetValue, timeTaken).Play();
            if (callBack != null)
            {
                t.OnComplete(callBack);
            }
        }

        /// <summary>
        /// TutorialManager reads this index to check whether hints are enabled for the current
        /// step.
        /// </summary>
        public int GetCurrentOngoingStep()
        {
            return _ongoingStep;
        }

        public override void HardwareBackButtonPressed()
        {
            // Overriding here to disable back button
        }

        /// <summary>
        /// Runs when the tutorial completes, and disposes the marker, dismissal and highlighter
        /// before the base hide logic.
        /// </summary>
        public override bool CheckHide()
        {
            _tileMarker.Dispose();
            tutorialDismissal.Dispose();
            _tutorialTargetHighlighter.Dispose();
            return base.CheckHide();
        }

        public override void SetViewTracking()
        {
            ViewDelegate = () => { return GetTracking("view"); };
        }

        /// <summary>
        /// Every tracking event from this popup is a dialog event carrying the pack and puzzle ids,
        /// the tutorial constant, the given F value and the source passed to Initialize.
        /// </summary>
        private Tracking GetTracking(string trackF)
        {
            return new Tracking
            {
                K = "dialog", P = Core.TrackingUtils.GetPackId(),
                C = Core.TrackingUtils.GetPuzzleId(), O = Constants.TRACK_TUTORIAL, F = trackF, G = _trackSource
            };
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () => { return GetTracking("close"); };
        }
    }
}
