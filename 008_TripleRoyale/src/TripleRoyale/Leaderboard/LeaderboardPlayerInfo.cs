/*
 * Displays one row of a leaderboard popup: name, score, rank and, for the top three, a medal and a
 * gift box. Clicking the gift box opens a toaster listing that rank's rewards. Initialise fills
 * the row and picks the colour set for the local player or for others. The toaster hides itself
 * after a delay, on a second click, or whenever any popup opens through PSScreenManager.
 */
using System.Collections.Generic;
using Coffee.UIEffects;
using ObsaRio.DependencyManagement;
using WellaLor;
using WELREREN;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard.ActiveLeaderboard;
using TripleRoyale.Popup.LeaderBoard;
using TripleRoyale.Reward;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Leaderboard
{
    public class LeaderboardPlayerInfo : MonoBehaviour
    {
        [SerializeField] private WELRERENImage giftBox;
        [SerializeField] private WELRERENImage playerRank;
        [SerializeField] private WELRERENText playerRankText;
        [SerializeField] private WELRERENText playerName;
        [SerializeField] private WELRERENText playerScore;
        [SerializeField] private UIGradient gradient;
        [SerializeField] private UIShadow shadow;

        /// <summary>
        /// Each gradient array is read at indices 0 and 1, so both need at least two colours.
        /// </summary>
        [SerializeField] private Color[] normalPlayerGradientColor;
        [SerializeField] private Color[] clientPlayerGradientColor;
        [SerializeField] private Color normalPlayerShadowColor;
        [SerializeField] private Color clientPlayerShadowColor;

        [SerializeField] private Transform toaster;
        [SerializeField] private RewardInfo rewardInfo;
        [SerializeField] private TweenAnimation showToaster;
        [SerializeField] private TweenAnimation hideToaster;

        private const float AUTO_HIDE_TOASTER_TIME = 2f;

        /// <summary>
        /// Tracks whether the toaster is shown, so a gift box click can toggle it.
        /// </summary>
        private bool _isToasterShown;
        private List<GameReward> _gameRewards;

        private LiveLeaderboardManager _liveLeaderboardManager;
        private long _playerRank;

        private LeaderboardPopup _leaderboardPopup;

        private bool _clientPlayer;

        private void Start()
        {
            // The static popup-opened subscription is made in Start and removed in OnDestroy, so a
            // destroyed row leaves no handler behind.
            PSScreenManager.OnScreenManagerPopupOpened += OnPopupOpened;
        }

        private void OnDestroy()
        {
            PSScreenManager.OnScreenManagerPopupOpened -= OnPopupOpened;
        }

        /// <summary>
        /// Must be called before any click handler: it stores the rewards used by the toaster and
        /// the popup used for tracking.
        /// </summary>
        public void Initialise(long rank, string playersName, long score, bool clientPlayer, List<GameReward> gameRewards, LeaderboardPopup leaderboardPopup)
        {
            _gameRewards = gameRewards;
            playerName.text = playersName;
            playerScore.text = score.ToString();
            _playerRank = rank;
            _clientPlayer = clientPlayer;

            // The local player's row uses clientPlayerGradientColor and clientPlayerShadowColor;
            // every other row uses the normal colours.
            gradient.color1 = clientPlayer ? clientPlayerGradientColor[0] : normalPlayerGradientColor[0];
            gradient.color2 = clientPlayer ? clientPlayerGradientColor[1] : normalPlayerGradientColor[1];
            shadow.effectColor = clientPlayer ? clientPlayerShadowColor : normalPlayerShadowColor;
            _liveLeaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>().GetLiveLeaderboardManager();
            _leaderboardPopup = leaderboardPopup;
            // Rank decides between the numeric text and the medal with gift box.
            ShowRank(rank);
        }

        private void OnPopupOpened(BaseScreen basescreen, object[] args)
        {
            HideToaster();
        }

        private void ShowRank(long rank)
        {
            // Example: rank 4 shows "4" as text and hides the medal and gift box; rank 2 hides the
            // text and shows medal 2, gift box 2 and the reward toaster.
            if (rank > 3)
            {
                playerRankText.text = rank.ToString();
                playerRank.gameObject.SetActive(false);
                playerRankText.gameObject.SetActive(true);
                giftBox.gameObject.SetActive(false);
            }
            else
            {
                playerRank.gameObject.SetActive(true);
                playerRankText.gameObject.SetActive(false);
                var leaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
                // Rank is cast to int to build the sprite names in LeaderboardSpriteProvider.
                playerRank.sprite = leaderboardManager.GetMedalSprite((int) rank);
                giftBox.sprite = leaderboardManager.GetGiftBoxSprite((int) rank);
                giftBox.gameObject.SetActive(true);
                PopulateToaster();
            }
        }

        private void PopulateToaster()
        {
            // Searches inactive children too, so rewards left from an earlier Initialise are
            // removed before new ones are added and the toaster never shows duplicates.
            var rewardToasters = toaster.transform.GetComponentsInChildren<RewardInfo>(true);
            foreach (var reward in rewardToasters)
            {
                if (reward.gameObject != null)
                {
                    Destroy(reward.gameObject);
                }
            }
            
            foreach (var obj in _gameRewards)
            {
                // One RewardInfo entry is instantiated under the toaster for each reward in the
                // list passed to Initialise.
                var game = Instantiate(rewardInfo, toaster);
                game.GetComponent<RewardInfo>().Initialise(obj);
            }
        }

        public void OnGiftBoxClick()
        {
            if (_isToasterShown)
            {
                // Cancels the pending auto-hide, so an old timer cannot hide a toaster that is
                // shown again shortly after.
                CancelInvoke(nameof(HideToaster));
                HideToaster();
            }
            else
            {
                ShowToaster();
            }
        }

        private void ShowToaster()
        {
            _isToasterShown = true;
            showToaster.PlayTween();
            // The toaster hides itself AUTO_HIDE_TOASTER_TIME seconds (2) after it is shown,
            // unless it is closed earlier by a second click.
            Invoke(nameof(HideToaster), AUTO_HIDE_TOASTER_TIME);
            // Sends the popup's base tracking for "reward_box" each time the toaster opens.
            Track.TrackCounter(_leaderboardPopup.GetBaseTracking("reward_box"));
        }

        private void HideToaster()
        {
            _isToasterShown = false;
            hideToaster.PlayTween();
        }

        public void OnPlayerProfileClick()
        {
            // Sends tracking as "player_profile" for the local player's row and "opp_profile" for
            // any other row.
            Track.TrackCounter(_leaderboardPopup.GetBaseTracking(_clientPlayer ? "player_profile" : "opp_profile"));
        }
    }
}
