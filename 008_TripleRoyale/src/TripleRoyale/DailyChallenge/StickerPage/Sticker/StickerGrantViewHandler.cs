/*
 * Forwards sticker grant title calls to a RewardTitleViewHandler: a description update by level
 * number, and showing or hiding the title. It keeps no state of its own.
 */
using TripleRoyale.DailyChallenge.RewardPanel;
using UnityEngine;

namespace TripleRoyale.DailyChallenge.StickerPage.Sticker
{
    public class StickerGrantViewHandler : MonoBehaviour
    {
        [SerializeField] private RewardTitleViewHandler rewardTitleViewHandler;

        public void UpdateStickerGrantDescription(int levelNumber)
        {
            rewardTitleViewHandler.UpdateDescription(levelNumber);
        }
        
        public void ShowStickerCollectionTitle()
        {
            rewardTitleViewHandler.ShowRewardTitle();
        }

        public void HideStickerCollectionTitle()
        {
            rewardTitleViewHandler.HideRewardTitle();
        }
    }
}
