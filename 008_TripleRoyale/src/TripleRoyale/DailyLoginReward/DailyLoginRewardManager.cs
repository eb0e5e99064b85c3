/*
 * Decides whether a daily login reward can be claimed and keeps the streak in persisted
 * attributes. TryClaimDailyLoginReward checks the experiment variant, the unlock level and the
 * last claimed day. It resets the streak after a missed day, then opens the reward popup with
 * randomly rolled rewards. The popup then calls MarkDailyLoginRewardAsClaimed, which records today
 * and raises the streak. Next it calls TryClaimFinalDayReward, which builds the bonus and resets
 * the streak once the streak reaches seven.
 */
using common_infra.Unity.lib;
using Managers;
using ObsaRio.DependencyManagement;
using System;
using System.Collections.Generic;
using TripleRoyale.DailyLoginReward.Popup;
using TripleRoyale.Reward;
using UnityEngine;

namespace TripleRoyale.DailyLoginReward
{
	public class DailyLoginRewardManager : IDisposable
	{
		private readonly LevelManager _levelManager;
		private readonly AttributesManager _attributesManager;
		private const string EXPERIMENT_KEY = "dlr";
		private const string RUNTIME_REWARD_PROBABILITY_KEY = "dlrpd";
		private const string RUNTIME_FINAL_REWARD_KEY = "dlrfr";
		private const string REWARD_PROBABILITY_DEFAULT_VALUE = "15:50:35";
		/// <summary>
		/// Rewards to roll, indexed by the streak before claiming. Streak 0 (day 1) rolls one item,
		/// and streaks 4 to 6 (days 5 to 7) roll two.
		/// </summary>
		private readonly int[] REWARD_QUANTITY_DEFAULT = { 1, 1, 1, 1, 2, 2, 2 };
		private const string FINAL_REWARD_DEFAULT_VALUE = "1:1:1";
		private const int UNLOCK_LEVEL = 5;
		private const int FINAL_DAY = 7;
		
		public DailyLoginRewardManager()
		{
			_levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
			_attributesManager = DependencyProvider.GetInstanceAsSingle<AttributesManager>();
		}

		public bool IsFeatureEnabled()
		{
			return ExperimentWrapper.Instance.GetChosenVariant(EXPERIMENT_KEY) != 0;
		}

		public bool IsFeatureUnlocked()
		{
			// Strictly greater than UNLOCK_LEVEL, so level 5 itself is still locked.
			return _levelManager.GetLatestLevel() > UNLOCK_LEVEL;
		}

		public bool TryClaimDailyLoginReward()
		{
			if (!IsFeatureEnabled())
			{
				return false;
			}

			if (!IsFeatureUnlocked())
			{
				return false;
			}

			var todaysAbsoluteDay = GetAbsoluteDayToday();
			// A claim already made today blocks a second popup on the same day.
			if (_attributesManager.DailyRewardCollectedDay == todaysAbsoluteDay)
			{
				return false;
			}
			
			// Only a claim made yesterday keeps the streak. For example, a last claim on day 100
			// with today being day 102 resets the streak to 0 before rewards are rolled.
			if (_attributesManager.DailyRewardCollectedDay != todaysAbsoluteDay - 1)
			{
				ResetDailyLoginStreak();
			}
			
			PSScreenManager.ShowPopup<DailyLoginRewardPopup>(GetRewardToClaim());
			return true;
		}

		private List<GameReward> GetRewardToClaim()
		{
			var rewards = new List<GameReward>();
			// Must run after the possible reset above. Streaks 0 to 6 index the quantity array,
			// and TryClaimFinalDayReward keeps the streak below 7 between days.
			var rewardQuantity = REWARD_QUANTITY_DEFAULT[_attributesManager.DailyRewardCollectedStreak];
			var runtimeProbabilityValues =
				RuntimeWrapper.GetRuntimeAsList<int>(RUNTIME_REWARD_PROBABILITY_KEY,
					REWARD_PROBABILITY_DEFAULT_VALUE);
			var lootTable = new GenericLootTable<GameRewardType>(new PSRandom());
			// The three runtime weights are used in order for UNDO, SHUFFLE and WAND.
			lootTable.AddEntry(GameRewardType.UNDO, runtimeProbabilityValues[0]);
			lootTable.AddEntry(GameRewardType.SHUFFLE, runtimeProbabilityValues[1]);
			lootTable.AddEntry(GameRewardType.WAND, runtimeProbabilityValues[2]);
			// Each roll is independent, so the same type can come up twice. Every reward has
			// quantity 1.
			while (rewardQuantity-- > 0)
			{
				var reward = lootTable.ChooseWeightedRandomItem();
				rewards.Add(new GameReward(reward, 1));
			}
			return rewards;
		}

		public void MarkDailyLoginRewardAsClaimed()
		{
			_attributesManager.DailyRewardCollectedDay = GetAbsoluteDayToday();
			// The streak counts claimed days. On the seventh claim it reaches 7, which
			// TryClaimFinalDayReward checks next.
			_attributesManager.DailyRewardCollectedStreak += 1;
		}

		public int GetDailyLoginRewardStreak()
		{
			return _attributesManager.DailyRewardCollectedStreak;
		}

		public long GetDailyLoginRewardLastClaimDay()
		{
			return _attributesManager.DailyRewardCollectedDay;
		}
		public bool TryClaimFinalDayReward(out List<GameReward> reward)
		{
			reward = new List<GameReward>();
			// The literal 7 equals FINAL_DAY. The streak goes back to 0, and the bonus amounts
			// come from the runtime final reward list in UNDO, SHUFFLE, WAND order. On other days
			// the out list stays empty.
			if (_attributesManager.DailyRewardCollectedStreak == 7)
			{
				ResetDailyLoginStreak();
				var runtimeValue =
					RuntimeWrapper.GetRuntimeAsList<int>(RUNTIME_FINAL_REWARD_KEY, FINAL_REWARD_DEFAULT_VALUE);
				reward.Add(new GameReward(GameRewardType.UNDO, runtimeValue[0]));
				reward.Add(new GameReward(GameRewardType.SHUFFLE, runtimeValue[1]));
				reward.Add(new GameReward(GameRewardType.WAND, runtimeValue[2]));
				return true;
			}
			return false;
		}

		private void ResetDailyLoginStreak()
		{
			_attributesManager.DailyRewardCollectedStreak = 0;
		}

		private long GetAbsoluteDayToday()
		{
			// Whole days since timestamp 0, so consecutive calendar days differ by exactly 1,
			// which the streak check relies on.
			return PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), 0L, true);
		}

		public void Dispose()
		{
		}
	}
}
