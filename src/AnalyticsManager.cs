/*
 * Fans analytics events out to registered providers and keeps a rolling trail of recent event
 * names for crash reports. Providers are added through the singleton instance into a lazily
 * created list. SendEvent passes the event to each provider in order, then appends the event's
 * name to a history string capped at 25 entries, and records the event and the current time on
 * JigsawAnalytics. The history string and a queue of entry lengths must stay in step, because
 * trimming cuts the oldest entry from the front of the string by its stored length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class AnalyticsManager : UnitySingleton<AnalyticsManager>
{
    /// <summary>
    /// Number of names kept in the history; once it is reached, each new event drops the oldest
    /// name.
    /// </summary>
    const int MAX_QUEUE_SIZE = 25;

    string LastEventsHistory = string.Empty;

    /// <summary>
    /// Length of each entry in LastEventsHistory, oldest first, so the oldest can be cut from the
    /// front of the string.
    /// </summary>
    Queue<int> LastEventsHistoryEntryLengths = new Queue<int>();

    public List<IAnalyticsProvider> Providers { get; private set; }

    void Awake()
    {
        // Reading Instance finds or creates the singleton; any other copy destroys its own
        // GameObject, so only one survives scene loads.
        if (UnitySingleton<AnalyticsManager>.Instance == this)
        {
            GameObject.DontDestroyOnLoad(gameObject);
        }
        else
        {
            GameObject.Destroy(gameObject);
            return;
        }
    }

    public static void RegisterAnalyticProvider(IAnalyticsProvider provider)
    {
        UnitySingleton<AnalyticsManager>.Instance.AddProvider(provider);
    }

    /// <summary>
    /// Adds a provider to list of providers that will receive all event messages.
    /// </summary>
    public void AddProvider(IAnalyticsProvider provider)
    {
        if (Providers == null)
        {
            Providers = new List<IAnalyticsProvider>();
        }

        Providers.Add(provider);
    }

    /// <summary>
    /// Sends the provided event across all attached providers.
    /// </summary>
    public static void SendEvent(AnalyticsEvent e)
    {
        List<IAnalyticsProvider> providers = UnitySingleton<AnalyticsManager>.Instance.Providers;

        // Providers stays null until the first AddProvider, so with none registered the event is
        // not sent, not added to the history and not recorded as the last event.
        if (providers == null)
        {
            return; //No providers to send messages to, so we are done
        }
        
        for (int i = 0; i < providers.Count; i++)
        {
            providers[i].SendEvent(e);
        }

        UnitySingleton<AnalyticsManager>.Instance.AddEventToHistory(e);

        JigsawAnalytics.LAST_EVENT = e;
        JigsawAnalytics.LAST_EVENT_TIMESTAMP = DateTime.Now;
    }

    public static void UpdateUserAttributes()
    {
        List<IAnalyticsProvider> providers = UnitySingleton<AnalyticsManager>.Instance.Providers;
        LeanplumAnalyticsProvider leanplumProvider = null;
        // Providers is still null if no provider was ever registered.
        if (providers == null)
        {
            return;
        }
        for (int i = 0; i < providers.Count; ++i)
        {
            // Compares exact runtime types, so a subclass of LeanplumAnalyticsProvider is not
            // matched; only the first match is updated.
            if (providers[i].GetType().Equals(typeof(LeanplumAnalyticsProvider)))
            {
                leanplumProvider = (LeanplumAnalyticsProvider)providers[i];
                break;
            }
        }
        if (leanplumProvider != null)
        {
            leanplumProvider.UpdateUserAttributes();
        }
    }

    void AddEventToHistory(AnalyticsEvent e)
    {
        string name = string.Empty;
        Dictionary<string, object> parameters;
        double value;
        string info;

        e.AccessData(out name, out parameters, out value, out info);

        string currentHistory = LastEventsHistory;

        // At 25 queued entries, the oldest length is dequeued and that many characters are cut
        // from the front; for example, an oldest entry "Start > " of length 8 removes exactly that
        // text.
        if (LastEventsHistoryEntryLengths.Count >= MAX_QUEUE_SIZE)
        {
            int oldestEntryLength = LastEventsHistoryEntryLengths.Dequeue();
            currentHistory = LastEventsHistory.Remove(0, oldestEntryLength);
        }

        // Each entry is the event name followed by " > "; a null name still adds " > ", since
        // string concatenation treats null as empty.
        var entry = name + " > ";
        int entryLength = entry.Length;
        currentHistory = currentHistory + entry;

        LastEventsHistoryEntryLengths.Enqueue(entryLength);

        LastEventsHistory = currentHistory;

        // The whole trail is written to the Crashlytics key LastSteps on every recorded event.
        Fabric.Crashlytics.Crashlytics.SetKeyValue("LastSteps", currentHistory);
    }
}
