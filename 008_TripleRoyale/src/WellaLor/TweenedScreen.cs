/*
 * Screen that keeps a list of popups shown over it and reads its BaseScreenData from a serialized
 * field. Hiding closes the popups before the base hide runs. The back button goes to the top
 * popup, or to the screen manager's history when there are none. View and close tracking set the
 * event name only when the delegate returns a tracking that has a key.
 */
using System;
using System.Collections.Generic;
using common_infra.Unity.UI.ScreenManager.Engine;
using UnityEngine;

namespace WellaLor
{
    public abstract class TweenedScreen : BaseScreen {

        [SerializeField] private BaseScreenData baseScreenData;

        [SerializeField] public bool bottomNotchStrech;

        public override BaseScreenData ScreenData
        {
            get { return baseScreenData; }
        }

        public List<PopupScreen> Popups = new List<PopupScreen>();

        public override void Hide()
        {
            CloseAllPopups();
            base.Hide();
        }

        /// <summary>
        /// Walks from the last popup to the first, so the newest closes first; the backward walk
        /// also keeps indices valid if hiding removes entries.
        /// </summary>
        public void CloseAllPopups()
        {
            if(Popups != null)
            for (int j = Popups.Count - 1; j >= 0; j--)
            {
                if (Popups[j] != null)
                {
                    Popups[j].CheckHide();
                }
            }
        }

        /// <summary>
        /// Plays the covered animation on the current top popup only when the new one asks to hide
        /// siblings; the list itself is not changed here.
        /// </summary>
        public virtual void OnAddPopup(Type popupType, PopupScreenData popupData)
        {
            if (Popups.Count > 0 && popupData.hideSiblingPopup)
            {
                Popups[Popups.Count-1].AnimationOnPopupAddedAbove();
            }
        }
        
        /// <summary>
        /// Plays the uncovered animation on the last entry, then raises the closed event for the
        /// given popup.
        /// </summary>
        public virtual void RemovePopup(PopupScreen popupType,  PopupScreenData popupData)
        {
            if (Popups.Count > 0 && popupData.hideSiblingPopup)
            {
                Popups[Popups.Count-1].AnimationOnPopupAboveRemoved();
            }
            
            PSScreenManager.RaiseScreenManagerPopupClosed(popupType);
        }

        public override void HardwareBackButtonPressed()
        {
            if (Popups != null && Popups.Count > 0)
            {
                Popups[Popups.Count - 1].HardwareBackButtonPressed();
            }
            else
            {
                PSScreenManager.TryGoBackOnStack();
            }
        }

        public override void FireViewTracking()
        {
            Tracking tracking = ViewDelegate?.Invoke();
            if (tracking != null)
            {
                if(string.IsNullOrEmpty(tracking.K))
                    return;
                tracking.O = "view";
                Track.TrackCounter(tracking, "");
            }
        }
        
        public override void FireCloseTracking()
        {
            Tracking tracking = CloseDelegate?.Invoke();
            if (tracking != null)
            {
                if(string.IsNullOrEmpty(tracking.K))
                    return;
                tracking.O = "close";
                Track.TrackCounter(tracking, "");
            }
        }

        /// <summary>
        /// Returns the first popup in list order that is a T, or null and false.
        /// </summary>
        public bool TryGetPopup<T>(out T popup) where T : PopupScreen
        {
            popup = null;
            foreach (PopupScreen source in Popups)
            {
                if (source is T sO)
                {
                    popup = sO;
                    return true;
                }
            }
            return false;
        }
    }
}
