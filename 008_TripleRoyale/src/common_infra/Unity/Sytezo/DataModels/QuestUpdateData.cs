/*
 * Quest state and progress carried by a quest update, deserialized with Newtonsoft.Json, whose
 * attributes give milestone a default of 100.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace common_infra.Unity.Sytezo.DataModels
{
    public class QuestUpdateData
    {
        public int status;
        public string questId;
        public string description;
        public string questType;
        public int coinReward;
        public string section;
        public int curProgress;
        public int reqProgress;
        public string custom;

        /// <summary>
        /// With Populate, a JSON payload that omits milestone still deserializes to 100 rather than
        /// 0.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(100)]
        public double milestone;
    }
}
