using System;

namespace NotificationPackage
{
    /// <summary>
    /// A local notification to schedule. The id identifies it on the device: scheduling another
    /// notification with the same id replaces it. Times are in seconds; a repeat interval of zero
    /// or less means it fires once.
    /// </summary>
    public class AndroidNotification
    {
        public int Id { get; }
        public string ChannelId { get; }
        public string Title { get; }
        public string Text { get; }
        public DateTime FireTime { get; }

        /// <summary>
        /// How long after FireTime the system may delay it to save battery.
        /// </summary>
        public long WindowSize { get; }

        public long RepeatInterval { get; }

        public NotificationStyle Style { get; set; }

        /// <summary>
        /// Payload handed back to the game when the player taps the notification.
        /// </summary>
        public string IntentData { get; set; }

        public bool SendDefaultTracking { get; set; }
        public bool ShouldAutoCancel { get; set; }

        /// <summary>
        /// Icon resource names and the accent colour as "#RRGGBB".
        /// </summary>
        public string LargeIcon { get; set; }
        public string SmallIcon { get; set; }
        public string Color { get; set; }

        public AndroidNotification(int id, string channelId, string title, string text, DateTime fireTime,
            long windowSize, long repeatInterval)
        {
            Id = id;
            ChannelId = channelId;
            Title = title;
            Text = text;
            FireTime = fireTime;
            WindowSize = windowSize;
            RepeatInterval = repeatInterval;
        }

        internal bool IsRepeating => RepeatInterval > 0;
    }
}
