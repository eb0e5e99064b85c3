/*
 * Game data the quest system reads, each a dictionary keyed by string: progress counts, unlock
 * flags, and description and reward overrides.
 */
using System.Collections.Generic;

namespace common_infra.Unity.Sytezo.Interfaces
{
    public interface IQuestsGameProgressParams
    {
        Dictionary<string, int> GetGameProgress();
        Dictionary<string, bool> GetQuestUnlockStateByType();
        Dictionary<string, string> GetQuestDescOverridesByType();
        Dictionary<string, int> GetQuestRewardOverridesByType();
    }
}
