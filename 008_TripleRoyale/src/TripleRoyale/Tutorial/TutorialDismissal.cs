/*
 * Decides when a tutorial step ends. SetupDismissal stores the step's callbacks and, depending on
 * the DismissalType, subscribes to a signal-bus event or to a one-second timer with
 * tap-to-continue. When the condition is met, it calls the started callback with the played tile
 * or null, then the completed callback. TearDownDismissal undoes whatever the stored type
 * registered, so it must run before SetupDismissal is called for another step; otherwise the old
 * handler stays registered. Initialise must run first to fetch the signal bus.
 */
using System;
using System.Collections;
using ObsaRio.DependencyManagement;
using WellaLor;
using Signals;
using SignalBus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TripleRoyale.Tutorial
{
    public class TutorialDismissal:MonoBehaviour,IPointerClickHandler
    {
        private SignalBus.SignalBus _signalBus;
        /// <summary>
        /// TearDownDismissal uses this to pick what to unregister. Handlers that check it ignore
        /// events meant for a different step type.
        /// </summary>
        private DismissalType       _ongoingDismissalType;
        private Action              _onDismissalCompleted;
        private Action _onTapAnywhere;
        private Action<Tile.Tile>   _onDismissalStarted;
        private UISystem _uiSystem;
        [SerializeField] private GameObject tapToContinueText;
        /// <summary>
        /// Seconds counted while a TapAnywhere step is active. The count is reset only in
        /// TearDownDismissal.
        /// </summary>
        private int _timeElapsed;
        /// <summary>
        /// After this many one-second ticks without a tap, the step dismisses itself: the sixth
        /// tick makes the count 6, which meets 6 &gt;= 6.
        /// </summary>
        private const int AUTOMATIC_TAP_TIME = 6;

        public void Initialise()
        {
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
        }

        public void SetupDismissal(DismissalType      tutorialInfoDismissalType,
                                    Action<Tile.Tile> onDismissalStarted,
                                    Action            onDismissalDone, UISystem uiSystem
                                  )
        {
            // Stored so TearDownDismissal can switch off the same popup-canvas raycaster that the
            // TapAnywhere case switches on.
            _uiSystem                = uiSystem;
            _ongoingDismissalType    = tutorialInfoDismissalType;
            _onDismissalStarted      = onDismissalStarted;
            _onDismissalCompleted    = onDismissalDone;

            switch (tutorialInfoDismissalType)
            {
                    case DismissalType.OnAnyTileTap:
                    _signalBus.Register<GameBoardSignals.SignalTilePlayed>(OnAnyTileTapped);
                    break;
                    case DismissalType.PlayTileDismissalType:
                    _signalBus.Register<GameBoardSignals.SignalTilePlayed>(OnSignalTilePlayed);
                    break;
                    case DismissalType.TapAnywhere:
                        TimeManager.Instance.RegisterForSecondComplete(OnSecondCompleteHandler);
                        tapToContinueText.SetActive(true);
                        uiSystem.popupCanvas.GetComponent<GraphicRaycaster>().enabled = true;
                        break;
                    case DismissalType.LevelEnd:
                        _signalBus.Register<GameBoardSignals.SignalGamePlayEnded>(OnSignalGameplayCompleted);
                        break;
                default:
                    Debug.LogError("This dismissal type is not present.");
                    break;
            }
        }

        private void OnSecondCompleteHandler()
        {
            if (_ongoingDismissalType == DismissalType.TapAnywhere)
            {
                _timeElapsed ++;
                if (_timeElapsed >= AUTOMATIC_TAP_TIME)
                {
                    DismissTapOnAnywhere();
                }
            }
        }

        private void OnSignalGameplayCompleted(GameBoardSignals.SignalGamePlayEnded obj)
        {
            if (_ongoingDismissalType == DismissalType.LevelEnd)
            {
                // There is no tile at level end, so the started callback receives null.
                _onDismissalStarted?.Invoke(null);
                _onDismissalCompleted?.Invoke();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_ongoingDismissalType == DismissalType.TapAnywhere)
            {
                DismissTapOnAnywhere();
            }
        }

        private void DismissTapOnAnywhere()
        {
            _onDismissalStarted?.Invoke(null);
            _onDismissalCompleted?.Invoke();
        }

        private void OnSignalTilePlayed(GameBoardSignals.SignalTilePlayed obj)
        {
            if (_ongoingDismissalType == DismissalType.PlayTileDismissalType)
            {
                _onDismissalStarted?.Invoke(obj.TilePlayed);
                // The coroutine delays the completed callback, so it arrives 0.3 seconds of scaled
                // time after the started one.
                StartCoroutine(OnTileReached());
            }
        }
        private void OnAnyTileTapped(GameBoardSignals.SignalTilePlayed obj)
        {
            // Unlike OnSignalTilePlayed, this does not check the stored type. It is registered
            // only for OnAnyTileTap steps.
            _onDismissalStarted?.Invoke(obj.TilePlayed);
            StartCoroutine(OnTileReached());
        }
        
        private IEnumerator OnTileReached()
        {
            //waiting for tile to reach tutorial highlight
            yield return new WaitForSeconds(0.3f);
            _onDismissalCompleted?.Invoke();
        }
    
        public void TearDownDismissal()
        {
            // Each case mirrors the matching case in SetupDismissal, using the same handler it
            // registered.
            switch (_ongoingDismissalType)
            {
                case DismissalType.OnAnyTileTap:
                    _signalBus.Unregister<GameBoardSignals.SignalTilePlayed>(OnAnyTileTapped);
                    break;
                case DismissalType.PlayTileDismissalType:
                    _signalBus.Unregister<GameBoardSignals.SignalTilePlayed>(OnSignalTilePlayed);
                    break;
                case DismissalType.TapAnywhere:
                    // Resetting here gives the next TapAnywhere step a fresh six-second count.
                    _timeElapsed = 0;
                    tapToContinueText.SetActive(false);
                    _uiSystem.popupCanvas.GetComponent<GraphicRaycaster>().enabled = false;
                    TimeManager.Instance.UnregisterFromSecondComplete(OnSecondCompleteHandler);
                    break;
                case DismissalType.LevelEnd:
                    _signalBus.Unregister<GameBoardSignals.SignalGamePlayEnded>(OnSignalGameplayCompleted);
                    break;
                default:
                    Debug.LogError("This dismissal type is not present.");
                    break;
            }
        }

        public void Dispose()
        {
            TearDownDismissal();
        }
    }
}
