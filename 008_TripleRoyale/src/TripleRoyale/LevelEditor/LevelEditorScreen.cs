/*
 * The level editor's screen, with its view-tracking and close-tracking hooks overridden to do
 * nothing.
 */
using WellaLor;

namespace TripleRoyale.LevelEditor
{
    public class LevelEditorScreen : TweenedScreen
    {
        public override void SetViewTracking()
        {
            //do nothing
        }

        public override void SetCloseTracking()
        {
            //do nothing
        }
    }
}
