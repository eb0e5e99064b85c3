/*
 * Holds a sticker page's current handler and week, and forwards calls to that handler. Initialize
 * subscribes to connectivity changes so each change refreshes the handler's UI, and Dispose
 * unsubscribes, so the two must be paired. SetStickerPageHandler must come before UpdatePageData,
 * which calls the handler directly. The zoom and interaction calls work only when the handler is
 * an ActiveStickerPageHandler; otherwise they log an error and return.
 */
using UnityEngine;

namespace TripleRoyale.DailyChallenge.StickerPage
{
    public class StickerPageViewHandler : MonoBehaviour
    {
        private int _weekNum;
        private int _latestWeek;
        private int _latestLevelNum;
        private bool _isPageLocked;
        private BaseStickerTypePageHandler _stickerPage;

        public void Initialize(int latestWeek, int latestLevelNum)
        {
            // Clears any earlier handler, so refreshes do nothing until SetStickerPageHandler
            // runs.
            _stickerPage = null;
            _latestWeek = latestWeek;
            _latestLevelNum = latestLevelNum;
            ConnectionWrapper.OnInternetConnectivityChange += RefreshPageUI;
        }

        private void RefreshPageUI(bool internetStatus)
        {
            // The connectivity status is ignored, and the handler decides what to refresh.
            if (_stickerPage != null)
            {
                _stickerPage.RefreshPageUI();
            }
        }
        
        public void SetStickerPageHandler(BaseStickerTypePageHandler stickerPage)
        {
            _stickerPage = stickerPage;
        }

        public BaseStickerTypePageHandler GetStickerPageHandler()
        {
            return _stickerPage;
        }
        
        public void UpdatePageData(int currentWeek)
        {
            // The week is stored before forwarding, and GetCurrentWeek returns it.
            _weekNum = currentWeek;
            _stickerPage.UpdatePageData(currentWeek);
        }

        public void EnterZoomedMode(int level, bool isReveal = false)
        {
            // The as-cast yields null for any other handler type, which leads to the error log.
            ActiveStickerPageHandler pageHandler = _stickerPage as ActiveStickerPageHandler;
            if (pageHandler == null)
            {
                Debug.LogError("Instance Of active page not present");
                return;
            }
            pageHandler.StickerEnterZoomedView(level, isReveal);
        }
        
        public void ExitZoomedMode(int level, bool isReveal = false)
        {
            ActiveStickerPageHandler pageHandler = _stickerPage as ActiveStickerPageHandler;
            if (pageHandler == null)
            {
                Debug.LogError("Instance Of active page not present");
                return;
            }
            pageHandler.StickerExitZoomedView(level, isReveal);
        }

        public int GetCurrentWeek()
        {
            return _weekNum;
        }

        public void Dispose()
        {
            ConnectionWrapper.OnInternetConnectivityChange -= RefreshPageUI;
        }

        public void SetStickerInteraction(bool isInteractable)
        {
            ActiveStickerPageHandler pageHandler = _stickerPage as ActiveStickerPageHandler;
            if (pageHandler == null)
            {
                Debug.LogError("Instance Of active page not present");
                return;
            }
            pageHandler.SetStickerInteraction(isInteractable);
        }
    }
}
