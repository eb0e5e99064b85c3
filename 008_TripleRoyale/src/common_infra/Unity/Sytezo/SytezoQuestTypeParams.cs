/*
 * Per-quest-type settings that serialize to a JObject for the quest system. The constructor fixes
 * the type name, which GetQuestType returns. The other settings are mutable properties, and
 * GetJson reads them when called.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace common_infra.Unity.Sytezo
{
    public class SytezoQuestTypeParams
    {
        private readonly SytezoQuestCallback _callback;
        private readonly string _questType = "";

        public SytezoQuestCallback ActionCallback { get; set; }
        public bool Redirect { get; set; } = false;
        public bool Online { get; set; } = false;
        public string ProgressKey { get; set; } = "";
        public string Icon { get; set; } = "";
        public List<string> DailyQuestList { get; set; } = null;
        public List<float> QuestColor { get; set; } = null;
        public List<float> QuestColorGradient { get; set; } = null;
        public JObject DescriptionSubstitutes { get; set; } = null;

        public SytezoQuestTypeParams(string questType)
        {
            _questType = questType;
        }
        
        public string GetQuestType()
        {
            return _questType;
        }
        
        /// <summary>
        /// Builds the payload from a fixed key set: progressKey, icon, redirect and online are
        /// always written, even as empty strings or false. questActionCallback and dqList appear
        /// only when their sources are non-null. QuestColor, QuestColorGradient and
        /// DescriptionSubstitutes are not written.
        /// </summary>
        public JObject GetJson()
        {
            JObject jObj = new JObject();
            if (ActionCallback != null)
            {
                jObj["questActionCallback"] = ActionCallback.GetJson();
            }
            jObj["progressKey"] = ProgressKey;
            jObj["icon"] = Icon;
            jObj["redirect"] = Redirect;
            jObj["online"] = Online;
            if (DailyQuestList != null)
            {
                jObj["dqList"] = JArray.FromObject(DailyQuestList);
            }
            return jObj;
        }
    }
}
