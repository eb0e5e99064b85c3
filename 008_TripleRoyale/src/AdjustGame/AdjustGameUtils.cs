/*
 * Turns game milestones into tracking events. Retention days and completed puzzle levels are each
 * mapped to a token from AdjustGameConstants and its matching name, and the pair is passed to
 * FireAdjustEvent. Each retention event is guarded by a PlayerPrefs flag keyed by its event name,
 * so it fires at most once for the stored preferences.
 */
using Signals;
using SignalBus;
using UnityEngine;

namespace AdjustGame
{
	public static class AdjustGameUtils 
	{
		public static void FireAdjustEvent(
			string adjustEventString, 
			string adjustEventName,
			com.adjust.sdk.AdjustEvent adjustEvent = null)
		{
		
		}

		public static void FireRetentionEvents(long daysPassed)
		{
			// Day 1 of return maps to index 0, so daysPassed 7 gives index 6 and the D7 event;
			// indexes 3 to 5, and zero or negative indexes, match no case and fire nothing.
			long retentionIndex = daysPassed - 1;
			if (retentionIndex > 6)
				return;

			switch (retentionIndex)
			{
				case (0):
					if (!PlayerPrefs.HasKey(AdjustGameConstants.NAME_RETURNING_ON_D1))
					{
						AdjustGameUtils.FireAdjustEvent(AdjustGameConstants.RETURNING_ON_D1,
						  AdjustGameConstants.NAME_RETURNING_ON_D1);

						// The flag is written and saved right after firing, so later calls in this
						// launch or later launches skip this event.
						PlayerPrefs.SetInt(AdjustGameConstants.NAME_RETURNING_ON_D1, 1);
						PlayerPrefs.Save();
					}
					break;
				case (1):
					if (!PlayerPrefs.HasKey(AdjustGameConstants.NAME_RETURNING_ON_D2))
					{
						AdjustGameUtils.FireAdjustEvent(AdjustGameConstants.RETURNING_ON_D2,
						  AdjustGameConstants.NAME_RETURNING_ON_D2);

						PlayerPrefs.SetInt(AdjustGameConstants.NAME_RETURNING_ON_D2, 1);
						PlayerPrefs.Save();
					}
					break;
				case (2):
					if (!PlayerPrefs.HasKey(AdjustGameConstants.NAME_RETURNING_ON_D3))
					{
						AdjustGameUtils.FireAdjustEvent(AdjustGameConstants.RETURNING_ON_D3,
						  AdjustGameConstants.NAME_RETURNING_ON_D3);

						PlayerPrefs.SetInt(AdjustGameConstants.NAME_RETURNING_ON_D3, 1);
						PlayerPrefs.Save();
					}
					break;
				case (6): //D7
					if (!PlayerPrefs.HasKey(AdjustGameConstants.NAME_RETURNING_ON_D7))
					{
						AdjustGameUtils.FireAdjustEvent(AdjustGameConstants.RETURNING_ON_D7,
						  AdjustGameConstants.NAME_RETURNING_ON_D7);

						PlayerPrefs.SetInt(AdjustGameConstants.NAME_RETURNING_ON_D7, 1);
						PlayerPrefs.Save();
					}
					break;
			}
		}

		public static void FirePuzzleCompleteEvent(int levelComplete)
		{
	        // Levels 1 to 9 read the initial table at level minus one, and the null-or-empty check
	        // skips any entry left empty there.
	        if (levelComplete < 10)
	        {
	            string token = AdjustGameConstants.InitialPuzzleComplete[levelComplete - 1];
	            if (!string.IsNullOrEmpty(token))
	            {
	                FireAdjustEvent(token, string.Format(AdjustGameConstants.NAME_PUZZLE_COMPLETE, levelComplete));
	            }
	        }
	        else if (levelComplete <= 100 && levelComplete % 5 == 0)
	        {
	            // Only multiples of 5 up to 100 reach this line, so level 35 gives 35 / 5 - 2 = 5;
	            // levels above 100 and levels between multiples fire nothing.
	            int index = (levelComplete / 5) - 2;
	            FireAdjustEvent(AdjustGameConstants.LaterPuzzleComplete[index], string.Format(AdjustGameConstants.NAME_PUZZLE_COMPLETE, levelComplete));
	        }
	    }

	}
}
