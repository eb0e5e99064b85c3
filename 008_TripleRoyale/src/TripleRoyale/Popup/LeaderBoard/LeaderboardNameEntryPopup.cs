/*
 * Lets the player choose a leaderboard display name, validating it as they edit and saving it when
 * they confirm. Initialize takes the result callback from the parameters, records the background's
 * resting height, resolves the game-state and leaderboard managers, and then fills the field.
 * While the field is being edited, the background slides up, and it slides back when the player
 * confirms. OnNameEditComplete only shows or clears a warning. ChangeName is the only path that
 * saves the name, marks the leaderboard active and reports true. The outro stops all slide tweens
 * and blocks new ones before the popup animates out.
 */
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using common_infra.Unity.UI.ScreenManager.Engine;
using Core;
using DG.Tweening;
using Extensions;
using WellaLor;
using TripleRoyale.Common_UI.ButtonController;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using UnityEngine;
using Utils;
using TripleRoyale.Leaderboard;

namespace TripleRoyale.Popup.LeaderBoard
{
    public class LeaderboardNameEntryPopup : PopupScreen
    {
        [SerializeField] private TweenAnimation warningMessageIn;
        [SerializeField] private TweenAnimation warningMessageOut;
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private AdvancedInputField inputField;
        [SerializeField] private WELRERENText warningMessage;
        [SerializeField] private Color normalBorderColor, warningBorderColor;
        [SerializeField] private WELRERENImage border;
        [SerializeField] private ImageTextButtonController doneButton;
        [SerializeField] private GameObject background;

        /// <summary>
        /// Both length bounds are passed to PlayerNameChecker.IsNameCorrect. With them, a
        /// 2-character name gives NameTooShort and a 16-character name gives NameTooLong.
        /// </summary>
        private const int MIN_LENGTH = 3;
        private const int MAX_LENGTH = 15;
        /// <summary>
        /// This is the background's local y at open time; the slide-down tween returns to it.
        /// </summary>
        private float _currentBackgroundYPos;
        private Tween _nameEntryPopupAnimUp;
        private Tween _nameEntryPopupAnimDown;
        /// <summary>
        /// Cleared by Dispose so that no slide tween starts during or after the outro.
        /// </summary>
        private bool _isPopupActive;

        /// <summary>
        /// Each message is shown under the field when its error code comes back from the checker.
        /// </summary>
        private readonly Dictionary<PlayerNameErrorCode, string> _warningMessageMapping =
            new()
            {
                { PlayerNameErrorCode.NameTooShort, "Not enough characters." },
                { PlayerNameErrorCode.NameTooLong, "Character limit exceeded." },
                { PlayerNameErrorCode.ProfaneName, "Invalid name. Please avoid offensive words in your name." },
                { PlayerNameErrorCode.NameSpecialCharacter, "Please use only Alpha-numerics." }
            };

        private GameStateManager _gameStateManager;
        private LeaderboardManager _leaderboardManager;
        private System.Action<bool> _onNameEntered;
        
        /// <summary>
        /// The order matters. SetupVisuals reads _gameStateManager, so the dependencies must be
        /// resolved first, and the resting height must be read before any slide can start.
        /// </summary>
        public override BaseScreen Initialize(params object[] parameters)
        {
            InitialiseParameters(parameters);
            GetDependencies();
            SetupVisuals();
            return base.Initialize(parameters);
        }
        
        private void InitialiseParameters(params object[] parameters)
        {
            _onNameEntered = (System.Action<bool>)parameters[0];
            _currentBackgroundYPos = background.transform.localPosition.y;
            _isPopupActive = true;
        }

        private void SetupVisuals()
        {
            // The current name, passed through Truncate with MAX_LENGTH, becomes the placeholder.
            // An empty field falls back to this placeholder, so pressing Done without typing keeps
            // the existing name.
            inputField.PlaceHolderText = _gameStateManager.GetPlayerName().Truncate(MAX_LENGTH);
            doneButton.SetButtonState(ButtonState.Active, "Done");
            // Plays the out tween so no warning from an earlier session is visible on open.
            warningMessageOut.PlayTween();
            ChangeBorderColor(normalBorderColor);
        }
        
        private void GetDependencies()
        {
            _gameStateManager =
                DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _leaderboardManager = 
                DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
        }

        private void OnInputFieldSelected(bool selection)
        {
            // The raised position is 20% of the screen height in pixels, used as a local y. For
            // example, a screen 1920 pixels high gives 0.4 * 1920 / 2 = 384.
            var gameResolution = 0.4f * Screen.height / 2;
            if (_isPopupActive)
            {
                if (selection)
                {
                    // Both slide tweens are stored so Dispose can kill whichever one is still
                    // running. Each slide lasts 0.5 seconds.
                    _nameEntryPopupAnimUp = background.transform.DOLocalMoveY(gameResolution, 0.5f);
                }
                else
                {
                    _nameEntryPopupAnimDown = background.transform.DOLocalMoveY(_currentBackgroundYPos, 0.5f);
                }
            }
        }
        
        public void OnBeginEdit()
        {
            OnInputFieldSelected(true);
        }
        
        /// <summary>
        /// Gives live feedback only and never saves. Unlike ChangeName, the text is not trimmed
        /// here, and the field is left untouched.
        /// </summary>
        public void OnNameEditComplete()
        {
            var newName = inputField.Text;
            if (string.IsNullOrEmpty(newName))
            {
                newName = inputField.PlaceHolderText;
            }

            var errorCode = PlayerNameChecker.IsNameCorrect(newName, MIN_LENGTH, MAX_LENGTH);
            // Every error code other than Success must have an entry in _warningMessageMapping,
            // otherwise the lookup throws.
            if (errorCode == PlayerNameErrorCode.Success)
            {
                ChangeBorderColor(normalBorderColor);
                // A valid name hides any earlier warning and restores the normal border.
                warningMessageOut.PlayTween();
            }
            else
            {
                ChangeBorderColor(warningBorderColor);
                ShowWarningMessage(_warningMessageMapping[errorCode]);
            }
        }
        
        public void ChangeName()
        {
            // The background slides back down before validation, whatever the outcome.
            OnInputFieldSelected(false);
            // Surrounding whitespace is removed before the check. A field of only spaces therefore
            // counts as empty and falls back to the placeholder.
            var newName = inputField.Text.Trim();
            if (string.IsNullOrEmpty(newName))
            {
                newName = inputField.PlaceHolderText;
            }

            var errorCode = PlayerNameChecker.IsNameCorrect(newName, MIN_LENGTH, MAX_LENGTH);
            if (errorCode == PlayerNameErrorCode.Success)
            {
                // The old name goes in G and is read before SetPlayerName overwrites it. The new
                // name goes in S.
                Track.TrackCounter(GetBaseTracking("okay", _gameStateManager.GetPlayerName(), newName), "");
                _gameStateManager.SetPlayerName(newName);
                // The name is saved and the leaderboard is marked active before the callback runs,
                // so the caller already sees both changes when it receives true.
                _leaderboardManager.MarkLeaderBoardActive();
                _onNameEntered?.Invoke(true);
                CheckHide();
            }
            else
            {
                // Writes the trimmed text back so the field shows exactly the value that failed
                // the check.
                inputField.Text = newName;
                ChangeBorderColor(warningBorderColor);
                ShowWarningMessage(_warningMessageMapping[errorCode]);
            }
        }
        
        private void ShowWarningMessage(string message)
        {
            warningMessage.text = message;
            warningMessageIn.PlayTween();
        }

        /// <summary>
        /// Color values arrive here as Color32, so each channel is held at 8-bit precision.
        /// </summary>
        private void ChangeBorderColor(Color32 color)
        {
            border.color = color;
        }

        /// <summary>
        /// The empty override stops the back button from closing the popup, so the player can leave
        /// only by submitting a valid name.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            //disable
        }

        public override void IntroAnimation()
        {
            popupIn.onComplete.AddListener(() =>
            {
                base.IntroAnimation();
            });
            popupIn.Play();
        }

        public override void OutroAnimation(System.Action outroCallback)
        {
            // Dispose runs before the exit sequence so that a pending slide cannot move the
            // background while it animates out.
            Dispose();
            popupOut.onComplete.AddListener(() =>
            {
                base.OutroAnimation(outroCallback);
            });
            popupOut.Play();

        }

        private void Dispose()
        {
            _isPopupActive = false;
            _nameEntryPopupAnimUp?.Kill();
            _nameEntryPopupAnimDown?.Kill();
        }
        
        public override void SetViewTracking()
        {
            ViewDelegate = () => GetBaseTracking("view");
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () => GetBaseTracking("close");
        }

        /// <summary>
        /// G and S default to empty strings, and only the "okay" event fills them with the old and
        /// new names.
        /// </summary>
        private Tracking GetBaseTracking(string trackF, string trackG = "", string trackS = "")
        {
            return new()
            {
                K = "dialog",
                P = TrackingUtils.GetPackPuzzleId(),
                C = TrackingUtils.GetSeedIdAttemptNumber(),
                O = "name_change",
                F = trackF,
                G = trackG,
                S = trackS
            };
        }
    }
}
