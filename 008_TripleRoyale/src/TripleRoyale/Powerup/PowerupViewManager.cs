/*
 * Drives the three power-up buttons (Undo, Shuffle, Wand) on the gameplay screen. Initialise
 * starts each button, resolves shared services, and subscribes to connectivity changes and
 * rewarded-ad loads; either event makes every button rebuild its view, and Dispose removes both
 * subscriptions. A PowerUpType-to-button map serves lookups for a button's transform or sprite, a
 * punch-scale effect and interactability changes. Highlighting gives the listed buttons their own
 * sorting canvas so they draw above popups, and unhighlighting turns that sorting back off. Call
 * Initialise before any other method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ads;
using ObsaRio.DependencyManagement;
using ObsaRio.AssetManagement;
using TripleRoyale.GameBoard;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Powerup
{
    public class PowerupViewManager : MonoBehaviour, IDisposable
    {
        [SerializeField] private TripleRoyale.Powerup.Undo.Undo undoButton;
        [SerializeField] private TripleRoyale.Powerup.Shuffle.Shuffle shuffleButton;
        [SerializeField] private TripleRoyale.Powerup.Wand.Wand     wandButton;

        [SerializeField] private Transform bodyPanel;
        private GameObject _unlockPanel;
        private ObsaRio.AssetManagement.IAssetProvider _assetProvider;

        private Ads.GameAdsManager      _gameAdsManager;
        private TripleRoyale.GameBoard.GameplayScreen  _gameplayScreen;
        private Managers.LevelManager   _levelManager;
        private PowerUpManager          _powerUpManager;

        /// <summary>
        /// Built in Initialise with one entry per serialized button, so every lookup below fails if
        /// called before Initialise; types outside these three are logged and get null or no
        /// action.
        /// </summary>
        private Dictionary<PowerUpType, PowerUpViewBase> _buttonMapping;

        #region Public Methods

        /// <summary>
        /// The buttons are initialised before the events are subscribed and the services resolved.
        /// Dispose undoes both subscriptions, so each Initialise call needs a matching Dispose.
        /// </summary>
        public void Initialise(TripleRoyale.GameBoard.GameplayScreen gameplayScreen)
        {
            _gameplayScreen = gameplayScreen;

            undoButton.Initialise();
            shuffleButton.Initialise();
            wandButton.Initialise();
            
            ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChange;
            _gameAdsManager = DependencyProvider.GetInstanceAsSingle<Ads.GameAdsManager>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<ObsaRio.AssetManagement.IAssetProvider>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            _powerUpManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
            _gameAdsManager.RegisterForRewardedVideoAdLoaded(OnAdsLoaded);

            _buttonMapping = new Dictionary<PowerUpType, PowerUpViewBase>
            {
                { PowerUpType.Undo, undoButton },
                { PowerUpType.Shuffle, shuffleButton },
                { PowerUpType.Wand, wandButton }
            };
        }

        private void OnAdsLoaded()
        {
            RefreshPowerUpsUI();
        }

        private void OnInternetConnectivityChange(bool obj)
        {
            RefreshPowerUpsUI();
        }

        /// <summary>
        /// Both the connectivity and the ad-loaded events land here, since either can move a button
        /// between its ads, no-internet and loading states; RefreshPowerUpView makes the same three
        /// calls for outside callers.
        /// </summary>
        private void RefreshPowerUpsUI()
        {
            undoButton.SetupView();
            shuffleButton.SetupView();
            wandButton.SetupView();
        }

        /// <summary>
        /// After logging, returns null for a type with no button; ShowPowerUpUnlock uses the
        /// returned position as the target the unlock icon flies to.
        /// </summary>
        public Transform GetPowerUpTransform(PowerUpType powerUpType)
        {
            if (!_buttonMapping.ContainsKey(powerUpType))
            {
                Debug.LogError("Power-up type is not found" + powerUpType.ToString());
                return null;
            }

            return _buttonMapping[powerUpType].transform;
        }

        /// <summary>
        /// Loads the unlock panel asynchronously and polls the task each frame with WaitUntil. It
        /// then plays the intro, waits for its duration plus one extra second, flies the icon to
        /// the matching button and fades the footer back in. Finally it waits for the unlock
        /// animation, releases the panel instance and invokes onComplete.
        /// </summary>
        IEnumerator ShowPowerUpUnlock(PowerUpType powerUpType, Action onComplete)
        {
            var t = GetPowerUpUnlockPanel();
            yield return new WaitUntil(() => t.IsCompleted);

            if (_unlockPanel == null)
            {
                Debug.LogError("Power up unlock Panel is not loaded.");
            }

            var unlockView = _unlockPanel.GetComponent<PowerUpUnlockViewHandler>();
            
            unlockView.Initialize(new List<PowerUpType>{ powerUpType },_powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Wand), "");

            unlockView.PlayPowerUpIn();
            yield return new WaitForSeconds(unlockView.GetPlayPowerUpInDuration()+1f);
            
            var target = GetPowerUpTransform(powerUpType).position;
            unlockView.MoveIconTo(target);
            unlockView.PlayPowerUpUnlock();
            _gameplayScreen.FadeInFooter();
            yield return new WaitForSeconds(unlockView.GetPowerUpUnlockDuration());
            _assetProvider.ReleaseInstance(_unlockPanel);
            onComplete?.Invoke();
        }

        /// <summary>
        /// Stores the instance in _unlockPanel instead of returning it, so callers must wait for
        /// the task before reading the field; the prefab is parented under bodyPanel.
        /// </summary>
        async Task GetPowerUpUnlockPanel()
        {
            _unlockPanel = await _assetProvider.InstantiateAsync("PowerUpUnlock", bodyPanel, false); 
        }
        
        public void Dispose()
        {
            undoButton.Dispose();
            wandButton.Dispose();
            shuffleButton.Dispose();
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChange;
            _gameAdsManager.UnregisterForRewardedVideoAdLoaded(OnAdsLoaded);
        }

        /// <summary>
        /// Completes at once by invoking onComplete, without running an unlock sequence for
        /// currentLevel.
        /// </summary>
        public void CheckForPowerUpUnlock(int currentLevel, Action onComplete)
        {
            onComplete?.Invoke();
        }

        public void PlayPunchScaleOnPowerUp(PowerUpType powerUpType)
        {
            if (!_buttonMapping.ContainsKey(powerUpType))
            {
                Debug.LogError("Power-up type is not found" + powerUpType.ToString());
                return;
            }

            _buttonMapping[powerUpType].PlayPunchScale();
        }

        public Sprite GetPowerUpSprite(PowerUpType powerUpType)
        {
            if (!_buttonMapping.ContainsKey(powerUpType))
            {
                Debug.LogError("Power-up type is not found" + powerUpType.ToString());
                return null;
            }

            return _buttonMapping[powerUpType].GetPowerUpSprite();
        }
        public void RefreshPowerUpView()
        {
            undoButton.SetupView();
            shuffleButton.SetupView();
            wandButton.SetupView();
        }
        #endregion

        #region Changes

        /// <summary>
        /// Forwards the id and flag to the matching button's own HandlePowerUpInteractibility;
        /// unknown types are logged and ignored.
        /// </summary>
        public void HandlePowerUpInteractibility(string id, bool interactable, PowerUpType powerUpType)
        {
            if (_buttonMapping.ContainsKey(powerUpType)==false)
            {
                Debug.LogError("Power-up type is not found" + powerUpType.ToString());
                return;
            }
            
            _buttonMapping[powerUpType].HandlePowerUpInteractibility(id, interactable);
        }

        /// <summary>
        /// Lets button views reach the gameplay screen's state machine through this manager.
        /// </summary>
        public void RaiseGamePlayScreenTransition(Transitions transition)
        {
            _gameplayScreen.RaiseStateMachineTransition(transition);
        }
        #endregion
        

        #region Sorting Powerups
        /// <summary>
        /// Highlights each listed type in turn; a type with no button is logged and skipped without
        /// stopping the loop.
        /// </summary>
        public void HighlightPowerUpsOnPopups(List<PowerUpType> powerUpTypes)
        {
            foreach (PowerUpType powerUp in powerUpTypes)
            {
                HighlightPowerUp(powerUp);
            }
        }

        private void HighlightPowerUp(PowerUpType powerUp)
        {
            if (!_buttonMapping.ContainsKey(powerUp))
            {
                Debug.LogError("Power-up type is not found" + powerUp.ToString());
                return;
            }

            AddCanvasToPowerUpGameObject(_buttonMapping[powerUp].gameObject);
        }

        /// <summary>
        /// Reuses an existing Canvas or adds one, then turns on override sorting at the highlight
        /// order so the button draws above popups. The GraphicRaycaster lets the nested canvas keep
        /// receiving clicks.
        /// </summary>
        private void AddCanvasToPowerUpGameObject(GameObject gameObjectToHighlight)
        {
            Canvas tempCanvas = gameObjectToHighlight.GetComponent<Canvas>();
            if (tempCanvas == null)
            {
                tempCanvas = gameObjectToHighlight.AddComponent<Canvas>();
            }
            
            gameObjectToHighlight.AddComponent<GraphicRaycaster>();
            tempCanvas.overrideSorting = true;
            tempCanvas.sortingOrder = SortingLayerOrder.PowerUpHighlightCanvas;
        }
        #endregion

        #region Unsorting Powerups

        public void UnHighlightPowerUpsOnPopups(List<PowerUpType> powerUpTypes)
        {
            foreach (PowerUpType powerUp in powerUpTypes)
            {
                UnHighlightPowerUp(powerUp);
            }
        }

        private void UnHighlightPowerUp(PowerUpType powerUp)
        {
            if (!_buttonMapping.ContainsKey(powerUp))
            {
                Debug.LogError("Power-up type is not found" + powerUp.ToString());
                return;
            }

            DisableOverrideSortingInCanvas(_buttonMapping[powerUp].gameObject);
        }


        /// <summary>
        /// Only switches override sorting off, so the button falls back to its parent canvas order
        /// while the Canvas and raycaster stay on the object; objects without a Canvas are left
        /// untouched.
        /// </summary>
        private void DisableOverrideSortingInCanvas(GameObject gameObjectToUnHighlight)
        {
            Canvas tempCanvas = gameObjectToUnHighlight.GetComponent<Canvas>();
            if (tempCanvas != null)
            {
                tempCanvas.overrideSorting = false;
            }
        }

        #endregion
    }
}
