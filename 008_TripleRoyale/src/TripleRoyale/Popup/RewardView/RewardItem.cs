/*
 * Shows one reward entry in a reward popup. Initialize stores the reward and fills in the icon and
 * the "x{quantity}" label. After that, RewardsIn slides the entry from a start position to an end
 * position and plays the in-sequence, or RewardsForceIn puts the background straight into its
 * final scale and opacity. RewardOut plays the exit sequence, and GetRewards and GetBackground
 * hand the stored reward and the background to callers.
 */
using DG.Tweening;
using WELREREN;
using TMPro;
using UnityEngine;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.Reward;

namespace TripleRoyale.Popup.RewardView
{
    public class RewardItem : MonoBehaviour
    {
        [SerializeField] private RectTransform rewardTransform;
        [SerializeField] private WELRERENImage rewardIcon;
        [SerializeField] private Transform bgTransform;
        [SerializeField] private WELRERENText rewardAmount;

        [SerializeField] private DoTweenAnimationSequencer rewardIn;
        [SerializeField] private DoTweenAnimationSequencer rewardOut;

        private GameReward _reward;
        /// <summary>
        /// Format for the amount label: a quantity of 3 shows as "x3".
        /// </summary>
        private const string REWARD_QUANTITY_TEXT = "x{0}";

        public Transform GetBackground()
        {
            return bgTransform;
        }

        public GameReward GetRewards()
        {
            return _reward;
        }
        
        public void Initialize(GameReward reward)
        {
            _reward = reward;

            GameRewardsManager gameRewardsManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();
            rewardIcon.sprite = gameRewardsManager.GetSpriteForReward(reward.RewardType);
            rewardAmount.text = string.Format(REWARD_QUANTITY_TEXT, reward.Quantity);
        }

        public void RewardsIn(Vector3 startPos, Vector3 finalPos)
        {
            rewardTransform.localPosition = startPos;
            // The fade-in is attached with OnStart, so it begins when the half-second move starts,
            // not when this method is called.
            rewardTransform.DOLocalMove(finalPos, 0.5f).OnStart(RewardFadeIn);
        }

        public void RewardsForceIn()
        {
            bgTransform.localScale = Vector3.one;
            // Needs a CanvasGroup on the background object; no tween runs, and the entry shows its
            // end state at once.
            bgTransform.GetComponent<CanvasGroup>().alpha = 1;
        }

        private void RewardFadeIn()
        {
            rewardIn.Play();
        }

        public void RewardOut()
        {
            rewardOut.Play();
        }
    }
}
