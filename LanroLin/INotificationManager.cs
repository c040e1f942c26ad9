/*
 * Declares a notification contract with setup, send and receive methods plus an event; notifyTime
 * may be null.
 */
using System;

namespace LanroLin
{
    public interface INotificationManager
    {
        event EventHandler NotificationReceived;
        void Initialize();
        void SendNotification(string title, string message, DateTime? notifyTime = null);
        void ReceiveNotification(string title, string message);
    }
}
