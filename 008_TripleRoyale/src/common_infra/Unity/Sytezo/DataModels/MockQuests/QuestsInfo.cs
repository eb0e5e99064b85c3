using System.Collections.Generic;

namespace common_infra.Unity.Sytezo.DataModels.MockQuests
{
    /// <summary>
    /// Root of the mock quest data: variants under qc, quest definitions under quests.
    /// </summary>
    public class QuestsInfo
    {
        public Dictionary<string, QuestsVariantInfo>
            qc; //map of quests versions with key as QC percentage value: Name of variant to be used in fetching buckets.
        public Dictionary<string, Dictionary<string, object>>
            quests; //map of quests with key as quest id, value as quest details
    }
}
