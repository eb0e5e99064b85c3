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
