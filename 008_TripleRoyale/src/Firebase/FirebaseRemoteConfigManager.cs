/*
 * Called by FirebaseManager once Firebase is ready; Initialize does no work.
 */
using UnityEngine;

namespace Firebase
{
    public class FirebaseRemoteConfigManager
    {
        public static void Initialize()
        {
        }
    }
}
