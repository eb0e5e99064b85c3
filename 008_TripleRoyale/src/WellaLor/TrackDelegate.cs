// The game's own screen tracking callback (missing from the sources), written from BaseScreen, TweenedScreen and PopupScreen.
namespace WellaLor
{
    /// <summary>
    /// Supplies the tracking data a screen sends when it is viewed or closed; the screen fills in
    /// the view/close field itself. Returning null sends nothing.
    /// </summary>
    public delegate Tracking TrackDelegate();
}
