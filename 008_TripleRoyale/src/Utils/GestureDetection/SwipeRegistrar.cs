/*
 * Owns one persistent GestureManager and connects ISwipeGesture objects to its four swipe events.
 * The tag filter lives on that shared manager, so only one tag applies at a time.
 */
using UnityEngine;

namespace Utils.GestureDetection
{
    public class SwipeRegistrar : ISwipeRegistrar
    {
        private readonly GestureManager _gestureManager;

        public SwipeRegistrar()
        {
            // The new GameObject is created with the GestureManager component attached;
            // DontDestroyOnLoad on the component keeps its GameObject across scene loads.
            _gestureManager = new GameObject("GestureManager", typeof(GestureManager)).GetComponent<GestureManager>();
            Object.DontDestroyOnLoad(_gestureManager);
        }
        
        public void Register(object gestureObject, string objectTag = "")
        {
            // The tag is set even when the object is not an ISwipeGesture, and it replaces any tag
            // from an earlier registration.
            _gestureManager.TouchDetectObjectTag = objectTag;
            switch (gestureObject)
            {
                case ISwipeGesture swipeGestureObject:
                    _gestureManager.SwipeLeft += swipeGestureObject.LeftSwipe;
                    _gestureManager.SwipeRight += swipeGestureObject.RightSwipe;
                    _gestureManager.SwipeUp += swipeGestureObject.UpSwipe;
                    _gestureManager.SwipeDown += swipeGestureObject.DownSwipe;
                    break;
            }
        }

        public void Unregister(object gestureObject)
        {
            // Clearing the tag makes every touch count for any subscribers still registered.
            _gestureManager.TouchDetectObjectTag = "";
            switch (gestureObject)
            {
                case ISwipeGesture swipeGestureObject:
                    _gestureManager.SwipeLeft -= swipeGestureObject.LeftSwipe;
                    _gestureManager.SwipeRight -= swipeGestureObject.RightSwipe;
                    _gestureManager.SwipeUp -= swipeGestureObject.UpSwipe;
                    _gestureManager.SwipeDown -= swipeGestureObject.DownSwipe;
                    break;
            }
        }
        
        public void Dispose()
        {
            // Destroys only the GestureManager component, not the GameObject created in the
            // constructor.
            Object.Destroy(_gestureManager);
        }
    }
}
