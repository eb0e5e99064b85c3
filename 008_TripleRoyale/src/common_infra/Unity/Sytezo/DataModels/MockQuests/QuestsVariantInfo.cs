using System.Collections.Generic;

namespace common_infra.Unity.Sytezo.DataModels.MockQuests
{
    public class QuestsVariantInfo
    {
        public Dictionary<string, BucketInfo>
            buckets; //map of bucket token values with key as bucket token type. 
        /// <summary>
        /// The snake_case name lets Newtonsoft map the JSON key min_build directly.
        /// </summary>
        public int min_build;
    }
}
