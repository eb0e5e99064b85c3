/*
 * Shows a sticker-collected title for a given day, fading its canvas group in or out over half a
 * second.
 */
using DG.Tweening;
using UnityEngine;
using WELREREN;

namespace TripleRoyale.DailyChallenge.RewardPanel
{
    public class RewardTitleViewHandler : MonoBehaviour
    {
        private const string DescriptionTemplate = "Day {0} - Sticker Collected.";
        [SerializeField] private WELRERENText description;
        [SerializeField] private CanvasGroup canvasGroup;

        public void UpdateDescription(int day)
        {
            // For example, day 3 gives "Day 3 - Sticker Collected.".
            description.text = string.Format(DescriptionTemplate, day);
        }

        public void ShowRewardTitle()
        {
            canvasGroup.DOFade(1, 0.5F);
        }

        public void HideRewardTitle()
        {
            canvasGroup.DOFade(0, 0.5F);
        }
    }
}
