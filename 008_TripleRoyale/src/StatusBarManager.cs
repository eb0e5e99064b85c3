// Stand-in for the native status bar plugin used by StatusBarController: there is no device status bar, so the requested visibility, animation and style are only kept.
/// <summary>
/// Shows or hides the device status bar. The enum values follow the iOS UIKit ones the plugin
/// passes on.
/// </summary>
public static class StatusBarManager
{
    public enum UIStatusBarAnimation
    {
        UIStatusBarAnimationSlide = 2
    }

    public enum UIStatusBarStyle
    {
        UIStatusBarStyleLightContent = 1
    }

    private static bool _isShown;
    private static UIStatusBarAnimation _animation;
    private static UIStatusBarStyle _style;

    public static void Show(bool show)
    {
        _isShown = show;
    }

    /// <summary>
    /// Animation used by the next Show.
    /// </summary>
    public static void BarAnim(UIStatusBarAnimation animation)
    {
        _animation = animation;
    }

    /// <summary>
    /// Colour of the status bar content; light content is for dark backgrounds.
    /// </summary>
    public static void BarStyle(UIStatusBarStyle style)
    {
        _style = style;
    }
}
