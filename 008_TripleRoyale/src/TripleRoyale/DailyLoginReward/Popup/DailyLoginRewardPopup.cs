/*
 * Shows the daily login reward. The player taps a gift box, the rewards passed in by
 * DailyLoginRewardManager are granted, and a chain of coroutines animates the opened box, the
 * spawned reward items and the progress slot fill. On bonus days it also animates the final gift
 * box before closing. Grants and streak changes happen in UpdateDataInBackEnd before any animation
 * starts. The progress bar and its slots call back into SpawnFinalGiftBoxRewards and HidePopup to
 * finish the sequence.
 */
using common_infra.Unity.lib;
using common_infra.Unity.UI.ScreenManager.Engine;
using DG.Tweening;
using Extensions.UnityEventExtensions;
using ObsaRio.DependencyManagement;
using WellaLor;
using WELREREN;
using TripleRoyale.Common_UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TripleRoyale.LLPScene;
using TripleRoyale.Popup;
using TripleRoyale.Popup.RewardView;
using TripleRoyale.Reward;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.DailyLoginReward.Popup
{
	public class DailyLoginRewardPopup : PopupScreen
	{
		private const string FINAL_REWARD_HEADER = "Bonus Reward";
		[SerializeField] private DoTweenAnimationSequencer popupIn;
		[SerializeField] private DoTweenAnimationSequencer popupOut;
		[SerializeField] private WELRERENText headerText1;
		[SerializeField] private WELRERENText headerText2;
		[SerializeField] private List<GiftBox> giftBoxes;
		[SerializeField] private DailyLoginRewardProgressBar dailyLoginRewardProgressBar;
		[SerializeField] private GameObject rewardItemPrefab;
		[SerializeField] private Transform rewardItemHolder;
		[SerializeField] private Transform giftBoxHolder;
		[SerializeField] private HorizontalLayoutGroup rewardsHolderLayoutGroup;
		private List<GameReward> _dailyRewardToClaim;
		private List<GameReward> _finalDayRewards;
		private DailyLoginRewardManager _dailyLoginRewardManager;
		private GameRewardsManager _gameRewardsManager;
		private bool _boxTapped;

		/// <summary>
		/// Reads the streak at call time. The tap event, built before claiming, reports the old
		/// streak, while a later close reports the updated one, which is 0 after a seventh-day
		/// claim.
		/// </summary>
		private Tracking GetBaseTracking()
		{
			var t = new Tracking();
			t.K = "dialog";
			t.P = Core.TrackingUtils.GetPackId();
			t.C = Core.TrackingUtils.GetPuzzleId();
			t.O = "dlr";
			t.S = _dailyLoginRewardManager.GetDailyLoginRewardStreak().ToString();
			return t;
		}
		
		public override void SetViewTracking()
		{
			// A delegate rather than a value, so the tracking payload is built when the event
			// fires.
			ViewDelegate = GetBaseTracking;
		}

		public override void SetCloseTracking()
		{
			CloseDelegate = GetBaseTracking;
		}

		public override void IntroAnimation()
		{
			popupIn.Play();
			base.IntroAnimation();
		}

		public override void OutroAnimation(Action outroCallback)
		{
			// base.OutroAnimation, and so outroCallback, runs only after the out sequence
			// completes.
			popupOut.onComplete.AddListenerOnce(() => base.OutroAnimation(outroCallback));
			popupOut.Play();
		}

		/// <summary>
		/// Left empty, so the hardware back button does not close this popup.
		/// </summary>
		public override void HardwareBackButtonPressed()
		{
		}

		public override BaseScreen Initialize(params object[] parameters)
		{
			_dailyLoginRewardManager = DependencyProvider.GetInstanceAsSingle<DailyLoginRewardManager>();
			_gameRewardsManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();
			// parameters[0] must be a List<GameReward>; any other type makes the cast throw.
			_dailyRewardToClaim = (List<GameReward>)parameters[0];
			// A stored last claim day of 0 is read as a first visit and gets the welcome header.
			if (_dailyLoginRewardManager.GetDailyLoginRewardLastClaimDay() == 0)
			{
				headerText1.SetText("Welcome!");
			}
			// Passes the streak before this claim, so the slot for streak plus one is highlighted.
			dailyLoginRewardProgressBar.Initialize(_dailyLoginRewardManager.GetDailyLoginRewardStreak());
			foreach (var giftBox in giftBoxes)
			{
				giftBox.Initialize();
			}
			return base.Initialize(parameters);
		}


		public override void PostShow()
		{
			StartCoroutine(nameof(AnimateGiftBoxes));
			base.PostShow();
		}

		private IEnumerator AnimateGiftBoxes()
		{
			var random = new PSRandom();
			// A start value that cannot equal a drawn index, so the first draw always animates.
			var boxIndex = 99;
			while (true)
			{
				var prevBoxIndex = boxIndex;
				// A repeat of the previous index is skipped without waiting, so the loop draws
				// again in the same frame until it gets a different box.
				boxIndex = random.GetNextInt(0, 3);
				if (prevBoxIndex != boxIndex)
				{
					giftBoxes[boxIndex].PlayBoxStaticAnimation();
					yield return new WaitForSeconds(0.8f);
				}
			}
		}

		public void OnGiftBoxTapped(int index)
		{
			// Only the first tap counts. The flag is never cleared here, so later taps are
			// ignored.
			if (_boxTapped)
			{
				return;
			}

			_boxTapped = true;
			var t = GetBaseTracking();
			// The index is 0-based but tracked from 1, as gift_1, gift_2 and so on.
			t.F = $"{"gift"}_{index + 1}";
			Track.TrackCounter(t, "");
			// Started by name in PostShow, so stopping by the same name ends the idle animation
			// loop.
			StopCoroutine(nameof(AnimateGiftBoxes));
			// The first box is only a default; the tapped box replaces it while every other box
			// fades out.
			var boxOpened = giftBoxes[0];
			for (var i = 0; i < giftBoxes.Count; i++)
			{
				if (i == index)
				{
					boxOpened = giftBoxes[i];
					continue;
				}
				giftBoxes[i].GiftBoxFadeOut();
			}

			// Runs before the animation because it fills _finalDayRewards, which
			// CanClaimFinalDayRewards and the later steps read.
			UpdateDataInBackEnd();
			StartCoroutine(PlayDailyRewardCollectionAnimation(boxOpened));
		}

		private void UpdateDataInBackEnd()
		{
			_dailyLoginRewardManager.MarkDailyLoginRewardAsClaimed();
			foreach (var reward in _dailyRewardToClaim)
			{
				_gameRewardsManager.GrantReward(reward, "earn", "dlr");
			}
			// Always assigns _finalDayRewards, which is empty unless the streak just reached
			// seven.
			if (_dailyLoginRewardManager.TryClaimFinalDayReward(out _finalDayRewards))
			{
				foreach (var reward in _finalDayRewards)
				{
					_gameRewardsManager.GrantReward(reward, "earn", "dlr");
				}
			}
		}

		private bool CanClaimFinalDayRewards()
		{
			// Valid only after a tap; before UpdateDataInBackEnd runs, the list is null.
			return _finalDayRewards.Count > 0;
		}

		private IEnumerator PlayDailyRewardCollectionAnimation(GiftBox boxOpened)
		{
			yield return StartCoroutine(PlayGiftBoxOpenAnimation(boxOpened)); 
			headerText1.gameObject.SetActive(false);
			headerText2.gameObject.SetActive(false);
			yield return StartCoroutine(SpawnAndGrantRewards(boxOpened, _dailyRewardToClaim));
			dailyLoginRewardProgressBar.IncrementProgressValue();
			yield return new WaitForSeconds(0.5f);
			// On bonus days the daily items are sent off first, so only bonus items are under the
			// holder when HidePopup collects them.
			if (CanClaimFinalDayRewards())
			{
				boxOpened.GiftBoxFadeOut();
				yield return StartCoroutine(RemoveSpawnedRewards());
			}
			// Hands control to the current day's slot, which opens its box if it is the gift box
			// slot and then calls back into SpawnFinalGiftBoxRewards and HidePopup.
			dailyLoginRewardProgressBar.CheckAndPlayFinalGiftBoxCollection();
		}

		public IEnumerator SpawnFinalGiftBoxRewards(GiftBox giftBox)
		{
			if (CanClaimFinalDayRewards())
			{
				headerText1.gameObject.SetActive(true);
				headerText1.SetText(FINAL_REWARD_HEADER);
				yield return StartCoroutine(SpawnAndGrantRewards(giftBox, _finalDayRewards));
			}
		}

		public IEnumerator HidePopup()
		{
			yield return StartCoroutine(RemoveSpawnedRewards());
			foreach (var giftBox in giftBoxes)
			{
				giftBox.Dispose();
			}
			CheckHide();
		}
		
		private IEnumerator SpawnAndGrantRewards(GiftBox giftBox, List<GameReward> gameRewards)
		{
			// The layout group places the new items during one frame and is then disabled, so it
			// stops driving their positions while they animate.
			rewardsHolderLayoutGroup.enabled = true;
			var spawnedRewardObjects = new List<RewardItem>();
			foreach (var gameReward in gameRewards)
			{
				var spawnedRewardObject = Instantiate(rewardItemPrefab, rewardItemHolder).GetComponent<RewardItem>();
				spawnedRewardObject.Initialize(gameReward);
				spawnedRewardObjects.Add(spawnedRewardObject);
			}

			foreach (var spawnedRewardObject in spawnedRewardObjects)
			{
				// Every item starts its in-animation from the gift box holder's local position.
				spawnedRewardObject.RewardsIn(giftBoxHolder.localPosition, Vector3.zero);
			}

			yield return new WaitForEndOfFrame();
			rewardsHolderLayoutGroup.enabled = false;
			yield return new WaitForSeconds(0.5f);
		}
		
		private IEnumerator RemoveSpawnedRewards()
		{
			List <CollectableRewardData> rewardDatas = new List<CollectableRewardData>();
			// Takes every RewardItem still under the holder, whichever reward list spawned it.
			var rewards = rewardItemHolder.GetComponentsInChildren<RewardItem>();
			var llpScreen = PSScreenManager.GetLLPScreen();
			// The level button stays non-interactive while the items fly to it. Only the last
			// item's callback turns it back on, and index is copied per loop pass so each closure
			// keeps its own value.
			llpScreen.SetLevelCtaInteraction(false);
			for (int i = 0; i < rewards.Length; i++)
			{
				var index = i;
				rewardDatas.Add(new CollectableRewardData(rewards[i].transform, llpScreen.GetLevelCTATransform(),
					0.8f, rewards[i].transform.localScale * 0.5f,
					() =>
					{
						llpScreen.CollectableLevelCTAAnimation();
						if (index == rewards.Length - 1)
						{
							llpScreen.SetLevelCtaInteraction(true);
						}
					}));
			}

			if (llpScreen != null)
			{
				PSScreenManager.ShowPopup<CollectablesPopup>(rewardDatas);
			}
			yield return new WaitForSeconds(0.3f);
		}

		private IEnumerator PlayGiftBoxOpenAnimation(GiftBox boxOpened)
		{
			// The jump-in returns its own duration, and the 0.4 s wait after opening lets the open
			// animation play before rewards spawn.
			var boxAnimWaitTime = boxOpened.PlayGiftBoxJumpIn();
			yield return new WaitForSeconds(boxAnimWaitTime);
			boxOpened.PlayChestBoxOpen();
			yield return new WaitForSeconds(0.4f);
		}
	}
}
