/*
 * Draws one day slot of the daily login progress bar in one of three looks. Collected shows the
 * tick and a full fill. The current day gets the selected gradient and white day text. Not
 * collected shows dark day text. The progress bar passes itself in through Initialize and later
 * drives the fill and, for the gift box slot, the box opening. The slot then calls back into the
 * bar to spawn bonus rewards and hide the popup.
 */
using DG.Tweening;
using WELREREN;
using TripleRoyale.Common_UI;
using System;
using System.Collections;
using TripleRoyale.Popup;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace TripleRoyale.DailyLoginReward.Popup
{
	[Serializable]
	public class DailyLoginProgressSlotViewHandler : MonoBehaviour
	{
		/// <summary>
		/// Day number that the bar compares with its current day. Slots are matched by this value,
		/// not by list position.
		/// </summary>
		public int slotIndex;
		[SerializeField]
		private GameObject slotDayText;
		[SerializeField]
		private GameObject slotTickIcon;
		[SerializeField]
		private Gradient2 slotBackground;
		[SerializeField]
		private WELRERENImage slotFillBackground;
		[SerializeField] private bool isGiftBoxSlot;
		[SerializeField] private GiftBox giftBox;
		
		[SerializeField]
		private Gradient slotSelectedColor;
		[SerializeField]
		private Gradient slotNonSelectedColor;
		
		[SerializeField] private DoTweenAnimationSequencer slotFillSequence;

		private static Color notCollectedTextColor = new Color(0.039f,0.286f,0.588f);
		private static Color collectedTextColor = new Color(1,1,1);
		private DailyLoginRewardProgressBar _dailyLoginRewardProgressBar;

		public void Initialize(DailyLoginRewardProgressBar dailyLoginRewardProgressBar)
		{
			_dailyLoginRewardProgressBar = dailyLoginRewardProgressBar;
			// Every slot starts in the not-collected look, and the bar sets the real state right
			// after this call.
			SetSlotNotCollected();
			if (isGiftBoxSlot)
			{
				giftBox.Initialize();
			}
		}

		public void SetSlotCollected()
		{
			slotDayText.SetActive(false);
			
			slotTickIcon.SetActive(true);
			slotTickIcon.transform.localScale = Vector3.one;

			slotBackground.EffectGradient = slotNonSelectedColor;
			
			// Collected days show a full fill at once, with no animation.
			slotFillBackground.fillAmount = 1;
		}
		
		public void SetSlotCurrentSlot()
		{
			slotDayText.SetActive(true);
			slotDayText.GetComponent<WELRERENText>().color = collectedTextColor;
			
			slotTickIcon.SetActive(false);
			slotTickIcon.transform.localScale = Vector3.zero;
			
			slotBackground.EffectGradient = slotSelectedColor;
		}
		
		public void SetSlotNotCollected()
		{
			slotDayText.SetActive(true);
			slotDayText.GetComponent<WELRERENText>().color = notCollectedTextColor;
			
			slotTickIcon.SetActive(false);
			slotTickIcon.transform.localScale = Vector3.zero;
			
			slotBackground.EffectGradient = slotNonSelectedColor;
		}

		public IEnumerator PlaySlotFill()
		{
			// The tick is activated before the fill runs.
			slotTickIcon.SetActive(true);
			yield return slotFillBackground.DOFillAmount(1, 0.3f);
			yield return slotFillSequence.Play();
		}

		public IEnumerator CheckAndPlayFinalGiftBoxCollection()
		{
			// Only the gift box slot opens its box and spawns the bonus. Every slot then waits 0.3
			// s and has the bar hide the popup, which ends the popup's flow.
			if (isGiftBoxSlot)
			{
				// PlayGiftBoxJumpIn returns the wait used here.
				yield return new WaitForSeconds(giftBox.PlayGiftBoxJumpIn());
				giftBox.PlayChestBoxOpen();
				yield return new WaitForSeconds(0.4f);
				yield return StartCoroutine(_dailyLoginRewardProgressBar.SpawnFinalGiftBoxRewards(giftBox));
			}
			yield return new WaitForSeconds(0.3f);
			yield return StartCoroutine(_dailyLoginRewardProgressBar.HidePopup());
		}
	}
}
