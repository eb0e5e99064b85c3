/*
 * Receivers for four swipe directions and a registrar that adds and removes them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utils.GestureDetection{
    public interface ISwipeGesture
    {
        void LeftSwipe(string trackType);
        void RightSwipe(string trackType);
        void UpSwipe(string trackType);
        void DownSwipe(string trackType);
    }
    
    public interface ISwipeRegistrar
    {
        /// <summary>
        /// Takes any object rather than an ISwipeGesture, so the compiler does not check that it
        /// handles swipes; the tag defaults to an empty string.
        /// </summary>
        void Register(object gestureObject,string objectTag = "");
        void Unregister(object gestureObject);
        void Dispose();
    }
}
