using System;
using System.Collections.Generic;
using UnityEngine;

namespace NotificationPackage
{
    /// <summary>
    /// The notification channels the game registers, edited in the inspector and loaded from
    /// Resources ("NotifManager/NotificationChannels"). Notifications pick a channel by its name.
    /// </summary>
    [CreateAssetMenu(fileName = "NotificationChannels", menuName = "ScriptableObjects/AndroidNotificationChannelsScriptableObject", order = 0)]
    public class AndroidNotificationChannelsScriptableObject : ScriptableObject
    {
        public List<AndroidNotificationChannel> channels = new List<AndroidNotificationChannel>();
    }

    /// <summary>
    /// One channel: the id given to the device and the name the game looks it up by, e.g.
    /// "notification_channel_0" named "Default".
    /// </summary>
    [Serializable]
    public class AndroidNotificationChannel
    {
        public string id;
        public string name;
    }
}
