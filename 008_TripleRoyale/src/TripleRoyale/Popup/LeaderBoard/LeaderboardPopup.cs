/*
 * Leaderboard popup that shows either the running event, with a countdown and player list, or the
 * final result, with the player's medal and prize. It grants the prize when the final view is
 * reached online. Initialize fetches the managers, subscribes to leaderboard completion and
 * connectivity changes, builds the view in SetupVisuals and pauses the countdown timer through the
 * signal bus; CheckHide undoes the subscriptions and resumes the timer. The player list is built
 * once, either right away or through the name entry popup when no name is saved yet. Prize
 * granting is a coroutine chained to reward panel callbacks, and every button reports through
 * GetBaseTracking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using common_infra.Unity.UI;
using common_infra.Unity.UI.ScreenManager.Engine;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using DG.Tweening;
using Managers;
using ObsaRio.DependencyManagement;
using WellaLor;
using WELREREN;
using static Signals.LevelOutroSignal;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard;
using TripleRoyale.Leaderboard.ActiveLeaderboard;
using TripleRoyale.Reward;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TripleRoyale.Popup.LeaderBoard
{
    public class LeaderboardPopup : PopupScreen
    {
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;

        [SerializeField] private ParticlePlayer particlePlayer;
        [SerializeField] private DoTweenAnimationSequencer clockAnimation;
        [SerializeField] private LevelOutro.RewardPanel rewardPanel;
        [SerializeField] private GiftBox giftBox;
        [SerializeField] private CountDownTimer countDownTimer;
        
        [SerializeField] private GameObject completedTextHolder;
        [SerializeField] private GameObject noInternetViewHolder;
        [SerializeField] private WELRERENText bottomPanelHeader;
        [SerializeField] private GameObject allPlayerHolder;

        [SerializeField] private GameObject finalViewHolder;
        [SerializeField] private WELRERENText playerRankText;
        [SerializeField] private WELRERENImage playerRankImage;
        [SerializeField] private WELRERENImage rewardSprite;
        [SerializeField] private WELRERENText noRewardText;

        [SerializeField] private PlayerInfoScrollAdapter playerInfoScrollAdapter;
        [SerializeField] private ImageTextButtonController button;

        private const string BOTTOM_PANEL_HEADER_EVENT_LIVE = "Play new levels and collect <sprite name=\"SpriteAsset_7\"> to \n get to the top of leaderboard.";
        private const string BOTTOM_PANEL_REWARD_TEXT = "Congratulations! You’ve won an amazing reward.";
        private const string BOTTOM_PANEL_LOSE_TEXT = "The event has ended. Try again next time.";
        
        /// <summary>
        /// The slot is filled with the latest normal-challenge level, so 12 gives "Continue to
        /// Level 12".
        /// </summary>
        private const string BUTTON_LABEL_PLAY = "Continue to Level {0}";
        private const string BUTTON_PLAY_KEY = "Play";
        private const string BUTTON_LABEL_CLOSE = "Close";
        
        /// <summary>
        /// Ranks 1 up to this value count as winning; a rank of 0 or less never does.
        /// </summary>
        private const int RANK_CAP_FOR_REWARD = 3;
        
        private SignalBus.SignalBus _signalBus;
        private LiveLeaderboardManager _liveLeaderboardManager;
        private LeaderboardProgressionBlobManager _leaderboardProgressionBlobManager;
        private LeaderboardManager _leaderboardManager;
        private GameRewardsManager _gameRewardsManager;
        private LevelManager _levelManager;

        /// <summary>
        /// Taken from the first Initialize parameter and sent as the G field of every tracking
        /// event; it stays null when no parameter is passed.
        /// </summary>
        private string _trackG;

        private bool _isLeaderboardCompletedOrClaimed;
        /// <summary>
        /// Makes SpawnPlayerData build the list only once per popup instance, even when
        /// SetupVisuals runs again.
        /// </summary>
        private bool _scrollInitialised;

        public override BaseScreen Initialize(params object[] parameters)
        {
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            if (parameters.Length > 0)
            {
                _trackG = parameters[0].ToString();
            }

            // The managers must be fetched before events are registered and visuals are built,
            // because both steps dereference them.
            GetDependencies();

            RegisterToEvents();
            
            SetupVisuals();
            
            // Computed after SetupVisuals, so it reflects the state as it stands once that has
            // run; it only selects the tracking origin.
            _isLeaderboardCompletedOrClaimed = _liveLeaderboardManager != null && (_liveLeaderboardManager.GetLeaderboardState() == LeaderboardState.Completed || _liveLeaderboardManager.GetLeaderboardState() == LeaderboardState.Claimed);
            // Pauses the shared countdown timer while the popup is open; CheckHide fires the
            // matching resume.
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));
            
            return base.Initialize(parameters);
        }

        private void RegisterToEvents()
        {
            _leaderboardManager.OnLeaderboardComplete += OnLeaderboardComplete;
            // This is a static event, so the handler must be removed in UnregisterEvents or it
            // keeps referencing and calling into this popup after it closes.
            ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChanged;
        }

        private void OnInternetConnectivityChanged(bool obj)
        {
            HandleInternetVisuals();
        }

        private void GetDependencies()
        {
            _leaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
            _liveLeaderboardManager = _leaderboardManager.GetLiveLeaderboardManager();
            _leaderboardProgressionBlobManager =
                DependencyProvider.GetInstanceAsSingle<LeaderboardProgressionBlobManager>();
            _gameRewardsManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
        }

        private void SetupVisuals()
        {
            var eligibleForFinalView = _leaderboardManager.IsLeaderBoardFinalViewEligible();
            var any = _leaderboardManager.IsAnyLeaderboardLive();
            // Uses the live rank when there is a live leaderboard and falls back to the manager's
            // stored rank otherwise.
            var rank = _liveLeaderboardManager != null ? _liveLeaderboardManager.CurrentRank : _leaderboardManager.GetLeaderboardRank();
            // Rank 2 wins; rank 4 or an unranked 0 does not.
            var hasWon = rank <= RANK_CAP_FOR_REWARD && rank > 0;
            // Three cases: live and finished (final view), live and running (countdown), or
            // nothing live (result view from the stored rank).
            if (any)
            {
                if (eligibleForFinalView)
                {
                    // Offline, the prize view stays hidden, and HandleInternetVisuals below shows
                    // the no-internet holder.
                    if(ConnectionWrapper.IsInternetConnected())
                    {
                        SetupRewardCollectedView(hasWon, rank);
                        finalViewHolder.SetActive(true);
                    }
                    bottomPanelHeader.text = hasWon? BOTTOM_PANEL_REWARD_TEXT : BOTTOM_PANEL_LOSE_TEXT;
                    
                    completedTextHolder.SetActive(true);
                    countDownTimer.gameObject.SetActive(false);
                    HandleClockAnimation(false);
                }
                else
                {
                    finalViewHolder.SetActive(false);
                    bottomPanelHeader.SetText(BOTTOM_PANEL_HEADER_EVENT_LIVE, true);
                    
                    completedTextHolder.SetActive(false);
                    // Counts down to the live event's end while the clock animation plays.
                    countDownTimer.StartCountDown(_liveLeaderboardManager.GetEventEndTime(), "", "", true);
                    countDownTimer.gameObject.SetActive(true);
                    HandleClockAnimation(true);
                }
            }
            else
            {
                HandleClockAnimation(false);
                completedTextHolder.SetActive(true);
                countDownTimer.gameObject.SetActive(false);
                // Unlike the live-and-finished case, the result view is shown here whether or not
                // the device is online.
                SetupRewardCollectedView(hasWon, rank);
                finalViewHolder.SetActive(true);
                
                bottomPanelHeader.text = hasWon? BOTTOM_PANEL_REWARD_TEXT : BOTTOM_PANEL_LOSE_TEXT;
            }

            HandleInternetVisuals();
            HandleButtonVisuals();
            
            // Players without a saved name get their list later, through the name entry popup
            // opened in OnShowComplete.
            if (!IsNameEntryEligible())
            {
                SpawnPlayerData(false);
            }
            particlePlayer.PlayParticles();
            
            // Runs on every SetupVisuals call, including the rerun when the leaderboard completes
            // while the popup is open.
            TryRewardGrantFlow();
        }

        /// <summary>
        /// Checks IsPlaying first, so repeated SetupVisuals calls neither restart the clock nor
        /// stop it twice.
        /// </summary>
        private void HandleClockAnimation(bool play)
        {
            if (!play)
            {
                if (clockAnimation.IsPlaying())
                {
                    clockAnimation.Stop();
                }
            }
            else
            {
                if (!clockAnimation.IsPlaying())
                {
                    clockAnimation.Play();   
                }
            }
        }

        /// <summary>
        /// Winners see the gift box and medal sprites for their rank; everyone else sees the
        /// numeric rank and the no-reward text.
        /// </summary>
        private void SetupRewardCollectedView(bool hasWon, int rank)
        {
            playerRankText.gameObject.SetActive(!hasWon);
            noRewardText.gameObject.SetActive(!hasWon);
            rewardSprite.gameObject.SetActive(hasWon);
            playerRankImage.gameObject.SetActive(hasWon);

            if (hasWon)
            {
                rewardSprite.sprite = _leaderboardManager.GetGiftBoxSprite(rank);
                playerRankImage.sprite = _leaderboardManager.GetMedalSprite(rank);
            }
            else
            {
                playerRankText.SetText(rank.ToString(), true);
            }
        }

        private void HandleButtonVisuals()
        {
            // Shows Close when no tweened screen is on top or gameplay is on top; otherwise the
            // label invites the player to continue to the next level.
            var tweenedScreen = PSScreenManager.GetTopMostTweenedScreen();
            if (tweenedScreen == null || tweenedScreen is GameplayScreen)
            {
                button.SetButtonState(ButtonState.Active, BUTTON_LABEL_CLOSE);
                return;
            }
            button.SetButtonState(ButtonState.Active, BUTTON_PLAY_KEY);
            button.SetButtonLabel(string.Format(BUTTON_LABEL_PLAY, _levelManager.GetLatestLevelForNormalChallenge()));
        }

        public void OnPlayButtonClicked()
        {
            Track.TrackCounter(GetBaseTracking(Constants.TRACK_CONTINUE));
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            // Selects the latest level before opening gameplay from home in normal mode.
            levelManager.SetSelectedLevelIndex(levelManager.GetLatestLevel());

            PSScreenManager.ShowScreenWithTransition<GameplayScreen>
            ("home", GameplayModes.NormalGamePlay);
        }

        public void OnCloseCtaClicked()
        {
            Track.TrackCounter(GetBaseTracking("close_cta"));
            CheckHide();
        }

        private void TryRewardGrantFlow()
        {
            // Grants only when the final view is due and the device is online; offline nothing is
            // marked claimed, so a later call can still grant.
            if (_leaderboardManager.IsLeaderBoardFinalViewEligible() && ConnectionWrapper.IsInternetConnected())
            {
                var rank = _liveLeaderboardManager.CurrentRank;
                StartCoroutine(StartRewardGrantIfEligible(rank));
                 // Marked claimed as soon as the grant coroutine starts, before the player
                 // collects the prize in the panel.
                 _leaderboardManager.MarkLeaderBoardFinalViewClaimed();
                 
                // The finish event carries the event id, bucket id, score and rank.
                Track.TrackCounter("leaderboard", 
                    _liveLeaderboardManager.GetLeaderboardEventId(),
                    _leaderboardProgressionBlobManager.GetLeaderboardBuckedId(_liveLeaderboardManager.GetLeaderboardEventId())
                        .ToString(), "finish",
                    _liveLeaderboardManager.GetLeaderboardScore().ToString(),
                    "", _liveLeaderboardManager.CurrentRank.ToString());
            }
        }

        private IEnumerator StartRewardGrantIfEligible(int rank)
        {
            // Ranks are 1-based and rewards 0-based, so rank 2 takes entry 1; rank 0, or a rank
            // past the end of the reward list, grants nothing and leaves the button visible.
            var rankIndex = rank - 1;
            var allRewards = _liveLeaderboardManager.GetAllLeaderboardRewards();
            if (rankIndex >= allRewards.Count || rankIndex < 0)
            {
                yield break;
            }

            // Stays hidden until OnRewardGrantAnimationComplete shows it again.
            button.gameObject.SetActive(false);
            var gameReward = allRewards[rankIndex];

            giftBox.Initialize();
            // Rewards are granted before any animation, so the grant does not depend on the player
            // finishing the panel.
            GrantRewardsInBackend(gameReward);
            rewardPanel.PlayRewardPanelIn();
            // Waits as many seconds as the gift box jump reports.
            yield return  new WaitForSeconds(giftBox.PlayGiftBoxJumpIn());
            rewardPanel.Initialize(gameReward, "leaderboard", 
                _liveLeaderboardManager.CurrentRank.ToString(), OnRewardCollected);
            giftBox.GiftBoxFadeIn();
            
            // The chest opens one frame after the fade-in starts.
            yield return new WaitForEndOfFrame();
            giftBox.PlayChestBoxOpen();
            
            yield return  new WaitForSeconds(.2f);
            rewardPanel.InitializeReward(null);
        }

        

        private void GrantRewardsInBackend(List<GameReward> gameReward)
        {
            // Each reward in the rank's list is granted separately, with source earn and origin
            // leaderboard.
            foreach (var reward in gameReward)
            {
                _gameRewardsManager.GrantReward(reward, "earn",
                    "leaderboard");
            }
        }

        private void OnRewardCollected()
        {
            // A collect tap leads here, then to the grant animation, then to
            // OnRewardGrantAnimationComplete, which closes the panel.
            rewardPanel.ShowGrantRewardAnimation(OnRewardGrantAnimationComplete);
        }

        private void OnRewardGrantAnimationComplete()
        {
            rewardPanel.CloseRewardPanel();
            button.gameObject.SetActive(true);
            Track.TrackCounter("dialog", 
                Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), Constants.TRACK_REWARD_GRANT,
                "close", "leaderboard", _liveLeaderboardManager.CurrentRank.ToString());
        }

        private void SpawnPlayerData(bool isFirstView)
        {
            // Does nothing without a live leaderboard, and runs at most once per popup.
            if(_liveLeaderboardManager == null)
                return;
            if (_scrollInitialised)
                return;
            _scrollInitialised = true;
            
            var playerData = GetPlayerListIncludingClientPlayer(isFirstView);
            var clientPlayerData = GetClientPlayerData();
            // On first view the client sits at the end of an unsorted list, so its saved rank is
            // the list size (49 others plus the client gives 50); later views store the live rank.
            if (isFirstView)
            {
                _leaderboardProgressionBlobManager.SetLastSavedRank(playerData.Count);
            }
            else
            {
                _leaderboardProgressionBlobManager.SetLastSavedRank(_liveLeaderboardManager.CurrentRank);
            }
            playerInfoScrollAdapter.Initialise(playerData.ToList(), 
                clientPlayerData, _liveLeaderboardManager.GetAllLeaderboardRewards(), isFirstView, this);
            // Marks the name as entered, so later openings build the list directly from
            // SetupVisuals.
            _leaderboardProgressionBlobManager.SetLeaderboardNameEntered();
        }

        private List<LeaderboardPlayerData> GetPlayerListIncludingClientPlayer(bool isFirstView)
        {
            // Copies the manager's list so that adding the client leaves the manager's list
            // unchanged.
            var data = new List<LeaderboardPlayerData>(_liveLeaderboardManager.GetAllPlayerData());
            
            var clientPlayerData = GetClientPlayerData();
            data.Add(clientPlayerData);
            if (isFirstView)
            {
                return data;
            }
            // Sorting uses the element type's default ordering, and SortedSet keeps only one of
            // any entries that compare equal.
            return new SortedSet<LeaderboardPlayerData>(data).ToList();
        }

        /// <summary>
        /// A new object is built on each call, so the entry handed to the scroll adapter is a
        /// different instance from the one inside the list.
        /// </summary>
        private LeaderboardPlayerData GetClientPlayerData()
        {
            var persistedGamestate = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            return  new LeaderboardPlayerData
            {
                PlayerName = persistedGamestate.GetPlayerName(),
                PlayerScore = _liveLeaderboardManager.GetLeaderboardScore(),
                PlayerId = persistedGamestate.GetPlayerId()
            };
        }

        /// <summary>
        /// Offline, only the no-internet holder shows; online, the header and the player list show.
        /// This also reruns on every connectivity change.
        /// </summary>
        private void HandleInternetVisuals()
        {
            var connected = ConnectionWrapper.IsInternetConnected();
            noInternetViewHolder.SetActive(!connected);
            bottomPanelHeader.gameObject.SetActive(connected);
            allPlayerHolder.SetActive(connected);
        }

        private void OnLeaderboardComplete()
        {
            SetupVisuals();
        }

        public override void OnShowComplete()
        {
            base.OnShowComplete();
            HandleNameEntry();
        }

        /// <summary>
        /// A player without a saved name gets the name entry popup with SpawnPlayerData passed as
        /// an Action&lt;bool&gt;; a player who already has a name marks the leaderboard active
        /// instead.
        /// </summary>
        private void HandleNameEntry()
        {
            if (IsNameEntryEligible())
            {
                PSScreenManager.ShowPopup<LeaderboardNameEntryPopup>(new Action<bool>(SpawnPlayerData));
                return;
            }
            _leaderboardManager.MarkLeaderBoardActive();
            
        }

        private bool IsNameEntryEligible()
        {
            return !_leaderboardProgressionBlobManager.IsLeaderboardNameEntered();
        }

        public void OnHeaderImageClick()
        {
            Track.TrackCounter(GetBaseTracking("carousel"));
        }

        public void ClosePopup()
        {
            Track.TrackCounter(GetBaseTracking("cross"));
            CheckHide();
        }

        public override bool CheckHide()
        {
            // Resumes the countdown paused in Initialize and unsubscribes before the base hide
            // goes ahead.
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(false));
            Dispose();
            return base.CheckHide();
        }

        public void OpenHowToPlay()
        {
            Track.TrackCounter(GetBaseTracking("info"));
            PSScreenManager.ShowPopup<LeaderboardHowToPlayPopup>();
        }
        
        public override void IntroAnimation()
        {
            // Order: the popup comes in, then the button's in sequence plays, then the base intro
            // runs.
            popupIn.onComplete.AddListener(() =>
            {
                button.PlayTweenSequence("Button_In", () =>
                {
                    base.IntroAnimation();
                });
            });
            popupIn.Play();
        }
       
        public override void OutroAnimation(Action outroCallback)
        {
            // The button leaves at the same time as the popup, and only the popup's out sequence
            // gates the base outro.
            button.PlayTweenSequence("Button_Out", null);
            popupOut.onComplete.AddListener(() =>
            {
                base.OutroAnimation(outroCallback);
            });
            popupOut.Play();
        }

        private void Dispose()
        {
            giftBox.Dispose();
            UnregisterEvents();
        }

        private void UnregisterEvents()
        {
            _leaderboardManager.OnLeaderboardComplete -= OnLeaderboardComplete;
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChanged;
        }

        public override void SetViewTracking()
        {
            // The lambda builds the tracking only when it is invoked, so rank and score are read
            // at that moment.
            ViewDelegate = () => GetBaseTracking("view");
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () => GetBaseTracking("close");
        }

        public Tracking GetBaseTracking(string trackF)
        {
            // S joins rank, score and top score, for example "4_120_300", and stays empty without
            // a live leaderboard; O records whether the event had ended when the popup opened.
            return new Tracking()
            {
                K = "dialog",
                P = Core.TrackingUtils.GetPackId(),
                C = Core.TrackingUtils.GetPuzzleId(),
                O = _isLeaderboardCompletedOrClaimed? "leaderboard_end" : "leaderboard",
                F = trackF,
                G = _trackG,
                S = _liveLeaderboardManager != null ? _liveLeaderboardManager.CurrentRank + "_" + _liveLeaderboardManager.GetLeaderboardScore() + "_" + _liveLeaderboardManager.GetTopPlayerScore() : ""
            };
        }
    }
}
