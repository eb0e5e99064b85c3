// Stand-in for the device's notification system, which is not rebuilt: the game's notification wrapper keeps scheduled notifications in memory and logs them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NotificationPackage
{
    /// <summary>
    /// Schedules and cancels local notifications on the channels from the channel asset. The last
    /// wrapper created is the shared instance. Notifications are kept by id, so sending one with
    /// an id already scheduled replaces the old one.
    /// </summary>
    public class NotificationWrapper
    {
        public static NotificationWrapper instance { get; private set; }

        private readonly List<AndroidNotificationChannel> _channels = new List<AndroidNotificationChannel>();
        private readonly Dictionary<int, AndroidNotification> _scheduledNotifications = new Dictionary<int, AndroidNotification>();

        public NotificationWrapper()
        {
            instance = this;
        }

        /// <summary>
        /// Registers the channels of the asset, replacing any registered before. A missing asset
        /// leaves no channels.
        /// </summary>
        public void Initialize(AndroidNotificationChannelsScriptableObject channelsScriptableObject)
        {
            _channels.Clear();
            if (channelsScriptableObject == null || channelsScriptableObject.channels == null)
            {
                Debug.LogWarning("[NotificationWrapper] No notification channels asset, no channels registered");
                return;
            }

            foreach (var channel in channelsScriptableObject.channels)
            {
                if (channel == null || string.IsNullOrEmpty(channel.id))
                {
                    continue;
                }

                _channels.Add(channel);
                Debug.Log($"[NotificationWrapper] Channel registered: {channel.id} ({channel.name})");
            }
        }

        /// <summary>
        /// The id of the channel with this name. An unknown name falls back to the first channel,
        /// so the notification is still shown; with no channels it is null.
        /// </summary>
        public string GetNotificationChannelIdFromName(string channelName)
        {
            foreach (var channel in _channels)
            {
                if (channel.name == channelName)
                {
                    return channel.id;
                }
            }

            Debug.LogWarning($"[NotificationWrapper] No channel named {channelName}");
            return _channels.Count > 0 ? _channels[0].id : null;
        }

        /// <summary>
        /// Clears the notification with this id from the tray. A one-time notification that has
        /// already fired is finished and dropped; a repeating one stays scheduled for its next
        /// time, and one not yet fired is left alone.
        /// </summary>
        public void CancelDisplayedNotification(int id)
        {
            if (!_scheduledNotifications.TryGetValue(id, out var notification))
            {
                return;
            }

            if (notification.FireTime <= DateTime.Now && !notification.IsRepeating)
            {
                _scheduledNotifications.Remove(id);
                Debug.Log($"[NotificationWrapper] Displayed notification {id} cleared");
            }
        }

        /// <summary>
        /// Schedules every notification in the list, each replacing a scheduled one with the same id.
        /// </summary>
        public void SendNotification(List<AndroidNotification> notifications)
        {
            if (notifications == null)
            {
                return;
            }

            foreach (var notification in notifications)
            {
                if (notification == null)
                {
                    continue;
                }

                _scheduledNotifications[notification.Id] = notification;
                var repeat = notification.IsRepeating ? $", every {notification.RepeatInterval}s" : string.Empty;
                Debug.Log($"[NotificationWrapper] Scheduled notification {notification.Id} \"{notification.Title}\" on {notification.ChannelId} at {notification.FireTime}{repeat}");
            }
        }
    }
}
