/*
 * Declares the lifecycle shared by real, downloading and locked week pages, so the view controller
 * can initialize, refresh and dispose any page alike.
 */
using ObsaRio.AudioManagement;
using TripleRoyale.Common_UI;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.DailyChallenge.StickerPage
{
    public abstract class BaseStickerTypePageHandler : MonoBehaviour
    {
        public abstract void Initialize(int latestWeek, int latestLevelNum);

        public abstract void ResetData(int latestWeek, int latestLevelNum);

        public abstract void UpdatePageData(int currentWeek);

        public abstract void Dispose();

        public abstract void RefreshPageUI();
    }
}
