/*
 * Receives pointer clicks on its GameObject through the event system, optionally asks a popup
 * screen to hide, and sends a debug tracking event on every click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using common_infra.Unity.UI.ScreenManager.Engine;

namespace TripleRoyale.Common_UI
{
    public class GameObjectClickHandler : MonoBehaviour, IPointerClickHandler
    {
        #region Serialized Fields

        [SerializeField]
        PopupScreen popupScreen;

        [SerializeField]
        bool closePopup;

        #endregion Serialized Fields

        #region Implemented methods

        public void OnPointerClick(PointerEventData eventData)
        {
            if (closePopup)
            {
                popupScreen.CheckHide();
            }
            
            Core.TrackingUtils.SendDebugTracking("screen_tap");
        }

        #endregion Implemented methods

        /// <summary>
        /// Only sets closePopup, so passing false keeps clicks tracked but stops them from hiding
        /// the popup.
        /// </summary>
        public void SetTintInteractibility(bool interactable)
        {
            closePopup = interactable;
        }
    }
}
