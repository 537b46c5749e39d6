// Stand-in for the Kochava attribution SDK (KochavaUnity): events are only recorded in PluginStandIn.Calls.
namespace KochavaUnity
{
    /// <summary>
    /// Only Purchase is declared here, while Kochava's own event type enum lists many more standard
    /// events.
    /// </summary>
    public enum KochavaEventType { Purchase }

    public class KochavaEvent
    {
        public KochavaEventType type;
        public string description;
        public float price;
        public string currency;

        public KochavaEvent(KochavaEventType eventType)
        {
            type = eventType;
        }
    }

    public static class Tracker
    {
        public static void SendEvent(string name, string info)
        {
            PluginStandIn.Record("Kochava.SendEvent " + name + " " + info);
        }

        public static void SendEvent(KochavaEvent kochavaEvent)
        {
            PluginStandIn.Record("Kochava.SendEvent " + kochavaEvent.type + " " + kochavaEvent.description + " " + kochavaEvent.price + " " + kochavaEvent.currency);
        }
    }
}
