/*
 * Names the notification engines selectable by enum; Unknown is zero.
 */
using System;

namespace BrariVan.Core.SystemNotification
{
    [Serializable]
    public enum NotificationEngineType
    { 
        Unknown = 0,

        Email,
    }
}
