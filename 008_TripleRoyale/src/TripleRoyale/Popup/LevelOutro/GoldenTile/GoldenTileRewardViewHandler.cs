/*
 * Fills a fixed set of serialized reward slots from a list of rewards and fades the whole view in
 * or out. SetupRewardView hides every slot, shows the first reward's quantity as "x" plus the
 * number, places and scales the first slot according to whether there is one reward or several,
 * and then enables and initializes one slot per reward. The reward list must hold at least one
 * entry and no more entries than there are slots; otherwise the indexing throws.
 */
using System.Collections.Generic;
using WELREREN;
using TripleRoyale.Popup.RewardView;
using TMPro;
using TripleRoyale.Reward;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.GoldenTile
{
    public class GoldenTileRewardViewHandler : MonoBehaviour
    {
        private const string REWARD_QUANTITY_TEXT = "x{0}";
        private const float SCALE_MULTIPLIER = 1.4f;

        [SerializeField] private WELRERENText rewardCountText;
        [SerializeField] private List<RewardItem> rewardItems;
        [SerializeField] private TweenAnimation fadeIn;
        [SerializeField] private TweenAnimation fadeOut;
        
        /// <summary>
        /// Used when there are several rewards, so the first slot shifts to make room for the
        /// others at normal scale.
        /// </summary>
        private readonly Vector3 _multipleRewardPosition = new Vector3(-10.3f, -1.7f, 0f);
        /// <summary>
        /// Used when there is exactly one reward, together with a scale of 1.4.
        /// </summary>
        private readonly Vector3 _singleRewardPosition = new Vector3(13.5f, 0f, 0f);

        private List<GameReward> _gameRewards;
        
        public void SetupRewardView(List<GameReward> gameRewards)
        {
            // Every slot is hidden first so that slots enabled by an earlier, longer list do not
            // stay visible.
            foreach (var rewardItem in rewardItems)
                rewardItem.gameObject.SetActive(false);
            
            _gameRewards = gameRewards;
            // Only the first reward's quantity is shown. For example, a quantity of 5 displays
            // "x5", even when more rewards follow.
            rewardCountText.SetText(string.Format(REWARD_QUANTITY_TEXT, _gameRewards[0].Quantity), true);
            rewardItems[0].transform.localPosition = _gameRewards.Count == 1 ? _singleRewardPosition : _multipleRewardPosition;
            rewardItems[0].transform.localScale = _gameRewards.Count == 1 ? Vector3.one * SCALE_MULTIPLIER : Vector3.one;

            // Reward i always goes to slot i, so the order of the list decides which slot shows
            // which reward.
            for (int i = 0; i < _gameRewards.Count; i++)
            {
                rewardItems[i].gameObject.SetActive(true);
                rewardItems[i].Initialize(_gameRewards[i]);
            }
        }

        public void FadeInRewardView()
        {
            fadeIn.PlayTween();
        }

        public void FadeOutRewardView()
        {
            fadeOut.PlayTween();
        }
    }
}
