/*
 * Loads the tutorial definitions and decides when one runs. The eligibility check combines a
 * once-only seen flag from persistence with a level trigger. Starting a tutorial instantiates a
 * tutorial camera, stacks it on the main URP camera, then shows OverlapStyleTutorialPopup.
 * Initialize must be awaited before any lookup, because lookups read the loaded TutorialInfos.
 * CheckAndFireTutorial will not start a tutorial while _isTutorialOngoing is set, and
 * RaiseTutorialCompleted, which the popup calls, clears it. The caller's callback gets true on
 * completion, and false when the key is unknown, the tutorial is not eligible, or camera setup
 * fails.
 */
using System;
using System.Threading.Tasks;
using Data.Persistence.PersistenceManagers;
using DG.Tweening;
using Managers;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using TripleRoyale;
using TripleRoyale.Tutorial;
using TripleRoyale.Tutorial.OverlayStylePopup;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;

namespace TripleRoyale.Tutorial
{
    public class TutorialManager : IDisposable
    {
        private TutorialInfos _tutorialInfo;
        private TutorialInfo _activeTutorialData;
        private bool _isTutorialOngoing;

        private TutorialPersistenceManager _tutorialPersistenceManager;
        private GameObject _tutorialCamera;
        private IAssetProvider _assetProvider;
        /// <summary>
        /// Only the latest caller's callback is kept, and each fire replaces it.
        /// </summary>
        private Action<bool> _onTutorialCompleted;
        private SignalBus.SignalBus _signalBus;

        public async Task Initialize()
        {
            _activeTutorialData = null;

            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            IAssetProvider asset = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            // Loads the TutorialInfo asset by address, and every key lookup later searches its
            // tutorialInfos list.
            _tutorialInfo = await asset.LoadAssetAsync<TutorialInfos>("TutorialInfo");
            _tutorialPersistenceManager = DependencyProvider.GetInstanceAsSingle<TutorialPersistenceManager>();
        }

        public bool IsTutorialEligible(TutorialKey tutorialKey)
        {
            // An unknown key logs two errors: one in GetTutorialInfoForKey and one here.
            TutorialInfo tutorialInfoForKey = GetTutorialInfoForKey(tutorialKey);
            if (tutorialInfoForKey == null)
            {
                Debug.LogError("No tutorial with this key present.");
                return false;
            }

            return CheckIfTutorialIsEligible(tutorialInfoForKey);
        }

        /// <summary>
        /// Being async void, this method cannot be awaited. The result reaches the caller only
        /// through onTutorialCompleted, and exceptions thrown after the await are not observed by
        /// the caller.
        /// </summary>
        public async void FireTutorialWithoutCheck(TutorialKey tutorialKey, string trackSource,
            Action<bool> onTutorialCompleted = null)
        {
            _onTutorialCompleted = onTutorialCompleted;
            TutorialInfo tutorialInfoForKey = GetTutorialInfoForKey(tutorialKey);
            if (tutorialInfoForKey == null)
            {
                Debug.LogError("No tutorial with this key present.");
                _onTutorialCompleted?.Invoke(false);
                return;
            }

            // The tutorial is marked ongoing before the camera await, so CheckAndFireTutorial
            // turns away other tutorials while the camera loads.
            _activeTutorialData = tutorialInfoForKey;
            _isTutorialOngoing = true;

            if (!await SetupTutorialCamera())
            {
                _isTutorialOngoing = false;
                _onTutorialCompleted?.Invoke(false);
                return;
            }

            // Seen criteria are set only after the camera succeeds, so a failed start registers no
            // level-won handler.
            SetupTutorialSeenCriteria();

            StartTutorialSequence(tutorialInfoForKey, trackSource);
        }

        public void CheckAndFireTutorial(TutorialKey tutorialKey, string trackSource,
            Action<bool> onTutorialCompleted = null, bool forceTrigger = false)
        {
            if (_isTutorialOngoing)
                return;

            // forceTrigger skips the seen and trigger checks but not the ongoing guard above. The
            // eligibility check still runs first, and it still logs for unknown keys.
            if (IsTutorialEligible(tutorialKey) || forceTrigger)
            {
                FireTutorialWithoutCheck(tutorialKey, trackSource, onTutorialCompleted: onTutorialCompleted);
            }
            else
            {
                onTutorialCompleted?.Invoke(false);
            }
        }

        private async Task<bool> SetupTutorialCamera()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            // A missing camera asset, main camera or URP camera data returns false, and
            // FireTutorialWithoutCheck then resets the ongoing flag.
            _tutorialCamera = await _assetProvider.InstantiateAsync("TutorialCamera", null, true);
            if (_tutorialCamera == null)
                return false;

            Camera mainCamera = Camera.main;
            if (mainCamera == null)
                return false;

            UniversalAdditionalCameraData mainCameraData = mainCamera.GetUniversalAdditionalCameraData();
            if (mainCameraData == null)
                return false;

            Camera tutorialCamera = _tutorialCamera.GetComponent<Camera>();
            // The tutorial camera takes the main camera's orthographic size and position, then
            // joins its URP camera stack so that both render.
            tutorialCamera.orthographicSize = mainCamera.orthographicSize;
            tutorialCamera.transform.position = mainCamera.transform.position;

            mainCameraData.cameraStack.Add(tutorialCamera);
            return true;
        }

        private void StartTutorialSequence(TutorialInfo tutorialInfo, string trackSource)
        {
            PSScreenManager.ShowPopup<OverlapStyleTutorialPopup>(tutorialInfo, trackSource);
        }

        public bool IsHintEligible()
        {
            if (_activeTutorialData != null)
            {
                // With no active tutorial data, hints are allowed. With active data but no top
                // tweened screen, hints are refused. Otherwise the current step's enableHints
                // decides, but only when a tutorial popup is found.
                var currentScreen = PSScreenManager.GetTopMostTweenedScreen();
                if (currentScreen == null)
                {
                    return false;
                }

                OverlapStyleTutorialPopup tutorialPopup = null;
                // Each pass overwrites tutorialPopup, so only the last entry in Popups counts.
                foreach (var popup in currentScreen.Popups)
                {
                    tutorialPopup = popup as OverlapStyleTutorialPopup;
                }

                if (tutorialPopup != null)
                {
                    int currentStepId = tutorialPopup.GetCurrentOngoingStep();
                    return _activeTutorialData.steps[currentStepId].enableHints;
                }
            }

            return true;
        }

        public bool IsAnyTutorialActive()
        {
            return _isTutorialOngoing;
        }


        public TutorialKey GetOngoingTutorial()
        {
            // When nothing is running, this logs an error and returns TutorialKey.None.
            if (_isTutorialOngoing)
            {
                return _activeTutorialData.tutorialKey;
            }

            Debug.LogError("No tutorial is active");
            return TutorialKey.None;
        }

        public void RaiseTutorialCompleted()
        {
            // Clears the ongoing flag and releases the instantiated camera. It records seen status
            // if the trigger is OnStepComplete, then invokes the callback with true.
            _isTutorialOngoing = false;
            _assetProvider.ReleaseInstance(_tutorialCamera);
            MarkTutorialSeen();
            _onTutorialCompleted?.Invoke(true);
        }

        private void SetupTutorialSeenCriteria()
        {
            // OnStepComplete needs no setup here because MarkTutorialSeen handles it at
            // completion. OnLevelComplete defers marking to the next SignalLevelWon.
            MarkTutorialSeenTrigger markTutorialSeenTrigger = _activeTutorialData.markTutorialSeenTrigger;
            switch (markTutorialSeenTrigger)
            {
                case MarkTutorialSeenTrigger.OnStepComplete: // Default nothing is setup
                    break;
                case MarkTutorialSeenTrigger.OnLevelComplete:
                    _signalBus.Register<SignalLevelWon>(OnWinLevel);
                    break;
                default:
                    Debug.LogError("Seen trigger not found : " + markTutorialSeenTrigger);
                    break;
            }
        }

        private void MarkTutorialSeen()
        {
            MarkTutorialSeenTrigger markTutorialSeenTrigger = _activeTutorialData.markTutorialSeenTrigger;
            switch (markTutorialSeenTrigger)
            {
                case MarkTutorialSeenTrigger.OnStepComplete:
                    MarkCurrentTutorialSeen();
                    break;
                case MarkTutorialSeenTrigger.OnLevelComplete:
                    break;
                default:
                    Debug.LogError("Seen trigger not found : " + markTutorialSeenTrigger);
                    break;
            }
        }

        /// <summary>
        /// Unregisters itself after the first win, so marking happens only once per registration.
        /// </summary>
        private void OnWinLevel(SignalLevelWon obj)
        {
            MarkCurrentTutorialSeen();
            _signalBus.Unregister<SignalLevelWon>(OnWinLevel);
        }

        private void MarkCurrentTutorialSeen()
        {
            _tutorialPersistenceManager.MarkTutorialCompleted(_activeTutorialData.tutorialKey);
        }

        private TutorialInfo GetTutorialInfoForKey(TutorialKey tutorialKey)
        {
            // Linear search that returns the first definition whose key matches, so later
            // duplicates are never reached.
            foreach (var tutInfo in _tutorialInfo.tutorialInfos)
            {
                if (tutInfo.tutorialKey.Equals(tutorialKey))
                {
                    return tutInfo;
                }
            }

            Debug.LogError("No info found for this key : " + tutorialKey);
            return null;
        }


        private bool CheckIfTutorialIsEligible(TutorialInfo info)
        {
            // A once-only tutorial that is already seen is rejected before the trigger is checked,
            // and both checks must pass.
            if (info.shouldHappenOnce && IsTutorialSeen(info.tutorialKey))
            {
                return false;
            }

            if (!CheckTriggerCondition(info.trigger))
            {
                return false;
            }

            return true;
        }

        private bool CheckTriggerCondition(Trigger trigger)
        {
            LevelManager levelController = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            // Compares the current level with triggerValue. Custom always passes and unknown
            // conditions fail. Example: LevelGreater with value 5 passes at level 6 but fails at
            // level 5.
            switch (trigger.triggerCondition)
            {
                case TriggerCondition.LevelEqual:
                    return (levelController.GetCurrentLevel() == trigger.triggerValue);
                case TriggerCondition.LevelGreater:
                    return (levelController.GetCurrentLevel() > trigger.triggerValue);
                case TriggerCondition.LevelLesser:
                    return (levelController.GetCurrentLevel() < trigger.triggerValue);
                case TriggerCondition.Custom:
                    return true;
                default:
                    return false;
            }
        }

        private bool IsTutorialSeen(TutorialKey tutorialKey)
        {
            return _tutorialPersistenceManager.CheckIfTutorialSeen(tutorialKey);
        }

        public void Dispose()
        {
        }
    }
}
