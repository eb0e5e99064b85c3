/*
 * Holds scene references to the UI camera and to the canvases for screens, popups, transitions and
 * toasts.
 */
using UnityEngine;

namespace WellaLor
{
    public class UISystem : MonoBehaviour 
    {
        public Camera screenCamera;
        public Transform popupCanvas;
        public Transform tweenedCanvas;

        public Transform unstrechedTweenedCanvas;
        public Transform unstrechedPopupCanvas;

        public Transform transitionCanvas;
        public Transform toasterCanvas;
    }
}
