namespace WellaLor
{
    /// <summary>
    /// Supplies the tracking data a screen sends when it is viewed or closed; the screen fills in
    /// the view/close field itself. Returning null sends nothing.
    /// </summary>
    public delegate Tracking TrackDelegate();
}
