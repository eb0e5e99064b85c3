using System.Collections.Generic;

namespace common_infra.Unity.Sytezo.DataModels.MockQuests
{
    /// <summary>
    /// One bucket of a variant; contents and overrides both refer to quests by id.
    /// </summary>
    public class BucketInfo
    {
        public string bucketType;
        public int priority;
        public List<string> contents; //list of quests
        public Dictionary<string, Dictionary<string, object>> overrides; //map of: quest id -> event_params overrides
    }
}
