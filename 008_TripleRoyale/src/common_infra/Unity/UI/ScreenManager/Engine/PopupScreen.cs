/*
 * Sets up popup screens: serializable screen settings plus a base popup class that keeps its
 * parent TweenedScreen's popup list in step as it closes. Hide and CheckHide both take the popup
 * out of ParentScreen.Popups and call RemovePopup on the parent, and Hide destroys the object only
 * after its outro animation finishes. The view and close tracking calls fill in defaults before
 * sending a counter.
 */
using common_infra.Unity.UnityExtensions;
using WellaLor;
using UnityEngine;

namespace common_infra.Unity.UI.ScreenManager.Engine
{
    [System.Serializable]
    public class PopupScreenData : BaseScreenData
    {
        public bool hideSiblingPopup;
        public bool openInsideParentTransform;

        /// <summary>
        /// Only the two popup flags are stored here, and both default to false; the other settings
        /// go to BaseScreenData.
        /// </summary>
        public PopupScreenData(int screenId, 
            bool keepInMemory = false, 
            bool excludeFromHistoryStack = false, 
            bool openInsideParentTransform = false, 
            bool hideSiblingPopup = false) : base(screenId, keepInMemory, excludeFromHistoryStack, "")
        {
            this.openInsideParentTransform = openInsideParentTransform;
            this.hideSiblingPopup = hideSiblingPopup;
        }
    }

    public abstract class PopupScreen : BaseScreen
    {
        [SerializeField] private PopupScreenData baseScreenData;
        public override BaseScreenData ScreenData => baseScreenData;
        [SerializeField] public bool bottomNotchUnstreched;

        public TweenedScreen ParentScreen;

        public override void Show()
        {
            base.Show();
        }

        /// <summary>
        /// The order matters: coroutines stop first, the parent adjusts for the notch and drops
        /// this popup while it still exists, and Destroy runs only in the outro animation's
        /// completion callback.
        /// </summary>
        public override void Hide()
        {
            StopAllCoroutines();
            if (gameObject != null)
            {
                if (ParentScreen != null && ParentScreen.Popups != null && ParentScreen.Popups.Count > 0) // Remove to handle to closeAll case
                {
                    ParentScreen.AdjustForNotch();
                    ParentScreen.Popups.Remove(this);
                    ParentScreen.RemovePopup(this, this.baseScreenData);
                }
                OutroAnimation(() => { Destroy(gameObject); });
            }
        }
        
        public override void HardwareBackButtonPressed()
        {
            
            CheckHide();
        }

        /// <summary>
        /// When base.CheckHide returns false and the parent still lists this popup, the popup is
        /// taken out of the parent's list and RemovePopup is called; the Contains check skips that
        /// when it is already gone.
        /// </summary>
        public override bool CheckHide()
        {
            bool result = base.CheckHide();
            if(!result && ParentScreen!=null &&ParentScreen.Popups!=null &&  ParentScreen.Popups.Contains(this))
            {
                ParentScreen.Popups.Remove(this);
                ParentScreen.RemovePopup(this, this.baseScreenData);
            }

            return result;
        }

        /// <summary>
        /// An empty K is set to dialog and F is always overwritten with view before the counter is
        /// sent.
        /// </summary>
        public override void FireViewTracking()
        {
           
            var tracking = ViewDelegate?.Invoke();
            if (tracking != null)
            {
                if (string.IsNullOrEmpty(tracking.K))
                {
                    tracking.K = "dialog";
                }
                tracking.F = "view";
                Track.TrackCounter(tracking.K, tracking.P, tracking.C, tracking.O, tracking.F, tracking.G, tracking.S, "", "", "");
            }
        }

        /// <summary>
        /// Works like FireViewTracking, except F is set to close.
        /// </summary>
        public override void FireCloseTracking()
        {
            var tracking = CloseDelegate?.Invoke();
            if (tracking != null)
            {
                if (string.IsNullOrEmpty(tracking.K))
                {
                    tracking.K = "dialog";
                }
                tracking.F = "close";
                Track.TrackCounter(tracking.K, tracking.P, tracking.C, tracking.O, tracking.F, tracking.G, tracking.S, "", "", "");
            }
        }

        public virtual void AnimationOnPopupAddedAbove() { }
        public virtual void AnimationOnPopupAboveRemoved() { }
    }
}
