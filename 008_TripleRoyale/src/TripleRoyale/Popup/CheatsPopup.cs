/*
 * A popup that sends no view or close tracking and hides itself only when DismissPopup calls
 * CheckHide.
 */
using common_infra.Unity.UI.ScreenManager.Engine;

namespace TripleRoyale.Popup
{
    public class CheatsPopup : PopupScreen
    {
        public override void SetViewTracking()
        {
            
        }

        public override void SetCloseTracking()
        {
            
        }

        public void DismissPopup()
        {
            CheckHide();
        }
    }
}
