using UnityEngine;

namespace Core.Tests
{
    /// <summary>
    /// BE CAUTIOUS ABOUT MAGIC STRINGS WHILE INDUCING IT IN TEST CLASSES
    /// CHECK THE LIST BEFORE ADDING NEW ONES
    /// </summary>
    public static class TestQuestConstants
    {
        //QUEST
        public const string QUEST_EXPERIMENT_VARIANT = "qc_ab";
        /// <summary>
        /// Embeds the QUEST_EXPERIMENT_VARIANT text plus a trailing underscore, so change both
        /// together.
        /// </summary>
        public const string QUEST_RUNTIME = "sytezo_qc_ab_";
    }
}
