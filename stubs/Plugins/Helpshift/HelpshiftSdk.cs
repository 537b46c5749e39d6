// Stand-in for the Helpshift support SDK, for the game's HelpshiftManager and notification badge: the FAQ screen
// and the metadata are only recorded in PluginStandIn.Calls; no support service is reached, so the unread count is 0.
using System;
using System.Collections.Generic;

namespace Helpshift
{
    public static class HelpshiftSdk
    {
        /// <summary>Raised with the unread message count after RequestNotificationCount.</summary>
        public static event Action<int> NotificationCountReceived;

        public static void ShowFAQs()
        {
            PluginStandIn.Record("Helpshift.ShowFAQs");
        }

        public static void UpdateMetaData(Dictionary<string, object> metadata)
        {
            PluginStandIn.Record("Helpshift.UpdateMetaData " + string.Join(",", metadata.Keys));
        }

        public static void RequestNotificationCount()
        {
            PluginStandIn.Later(() => NotificationCountReceived?.Invoke(0));
        }
    }
}
