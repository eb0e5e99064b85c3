/*
 * Plain counters and id lists for completed, active and claimed quests; counts start at zero and
 * the lists start null.
 */
using System.Collections.Generic;

namespace common_infra.Unity.Sytezo.DataModels
{
    public class QuestStatusCountsData
    {
        public int completed = 0;
        public int active = 0;
        public int claimed = 0;
        public List<string> completedIds;
        public List<string> activeIds;
        public List<string> claimedIds;
    }
}
