// The game's notification package: notification layout (missing from the sources), written from GameNotifications.
namespace NotificationPackage
{
    /// <summary>
    /// Layout of a notification in the tray; BigText expands to show the whole text.
    /// </summary>
    public enum NotificationStyle
    {
        BigText
    }
}
