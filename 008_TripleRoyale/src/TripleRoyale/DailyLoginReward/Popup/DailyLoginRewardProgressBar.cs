/*
 * Holds the popup's day slots and maps the streak onto their looks. Slots with an index below
 * streak plus one show as collected, the equal one as the current day and higher ones as not
 * collected. It passes the popup's commands to the current day's slot and passes that slot's
 * callbacks back to the popup.
 */
using System.Collections;
using System.Collections.Generic;
using TripleRoyale.Common_UI;
using UnityEngine;

namespace TripleRoyale.DailyLoginReward.Popup
{
	public class DailyLoginRewardProgressBar : MonoBehaviour
	{
		[SerializeField] List<DailyLoginProgressSlotViewHandler> dailyLoginRewardProgressBarData;
		[SerializeField] private DailyLoginRewardPopup dailyLoginRewardPopup;

		private GiftBox _collectedGiftBox;
		private int _currentDay;

		private int _streak;

		public void Initialize(int progress)
		{
			_streak = progress;
			// For example, streak 2 makes 3 the current day, so slots with index 1 and 2 show as
			// collected.
			_currentDay = progress + 1;
			foreach (var slotData in dailyLoginRewardProgressBarData)
			{
				slotData.Initialize(this);
				if (slotData.slotIndex < _currentDay)
				{
					slotData.SetSlotCollected();
				}

				if (slotData.slotIndex == _currentDay)
				{
					slotData.SetSlotCurrentSlot();
				}

				if (slotData.slotIndex > _currentDay)
				{
					slotData.SetSlotNotCollected();
				}
			}
		}

		public void IncrementProgressValue()
		{
			foreach (var slotData in dailyLoginRewardProgressBarData)
			{
				if (slotData.slotIndex == _currentDay)
				{
					StartCoroutine(slotData.PlaySlotFill());
					// Fills only the first slot whose index matches the current day.
					return;
				}
			}
		}

		public void CheckAndPlayFinalGiftBoxCollection()
		{
			foreach (var slotData in dailyLoginRewardProgressBarData)
			{
				if (slotData.slotIndex == _currentDay)
				{
					// Unlike IncrementProgressValue, this does not stop at the first match, so a
					// duplicated index would run the sequence twice.
					StartCoroutine(slotData.CheckAndPlayFinalGiftBoxCollection());
				}
			}
		}

		public IEnumerator SpawnFinalGiftBoxRewards(GiftBox collectedGiftBox)
		{
			yield return StartCoroutine(dailyLoginRewardPopup.SpawnFinalGiftBoxRewards(collectedGiftBox));
		}

		public IEnumerator HidePopup()
		{
			yield return StartCoroutine(dailyLoginRewardPopup.HidePopup());
		}
	}
}
