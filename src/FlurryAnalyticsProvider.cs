using UnityEngine;
using System.Collections.Generic;
using Pridedex.FlurryAnalytics;
using Pridedex.Logging;

/// <summary>
/// Forwards analytics events to Flurry through the Android plugin.
/// </summary>
public class FlurryAnalyticsProvider : MonoBehaviour, IAnalyticsProvider
{
    public string APIKeyAndroid;
    public string APIKeyIOS;
    public string APIKeyDevelopment;
    public string AppVersion;

    public void OnDestroy()
    {
        FlurryAndroid.Dispose();
    }
    /// <summary>
    /// Sends the provided event to Flurry.
    /// </summary>
    public void SendEvent(AnalyticsEvent e)
    {
        string name;
        Dictionary<string, object> parameters;
        double value;
        string info;

        e.AccessData(out name, out parameters, out value, out info);
        FlurryEventStatus status;

        var eventParameters = new Dictionary<string, string>();
        // Flurry accepts at most 10 parameters per event. Extra parameters are sent as further
        // events with a numbered name. For example 23 parameters with name "X" are sent as X with
        // 10, X1 with 10, and X12 with 3. The suffixes build on each other.
        int paramLimit = 10;

        int count = 0;
        if (parameters != null)
        {
            foreach (var key in parameters.Keys)
            {
                // The limit is checked before adding, so each batch sent holds exactly 10.
                if (eventParameters.Values.Count == paramLimit)
                {
                    status = LogEvent(name, eventParameters);

                    if (Debug.isDebugBuild)
                    {
                        Journal.LogDebug(this, string.Format("Attempted to send Flurry event for event {0}. Status returned code {1}.", name, status));
                    }

                    name = string.Format("{0}{1}", name, ++count);
                    eventParameters.Clear();
                }

                object paramValue = parameters[key];
                // Null parameter values are sent as empty strings.
                string eventValue = paramValue != null ? paramValue.ToString() : string.Empty;
                eventParameters.Add(key, eventValue);
            }
        }

        // Always sent once at the end, including an empty parameter set when there are no
        // parameters.
        status = LogEvent(name, eventParameters);

        if (Debug.isDebugBuild)
        {
            Journal.LogDebug(this, string.Format("Attempted to send Flurry event for event {0}. Status returned code {1}.", name, status));
        }
    }

    void Start ()
    {
        if (AppVersion != null && !AppVersion.Equals(string.Empty))
        {
            LogAppVersion(AppVersion);
        }

        // Debug builds use the development key for both platform arguments and log everything.
        if (Debug.isDebugBuild)
        {
            SetLogLevel(FlurryLogLevel.All);
            StartSession(APIKeyDevelopment, APIKeyDevelopment);
        }
        else
        {
            StartSession(APIKeyIOS, APIKeyAndroid);
        }
    }


    /// <summary>
    /// Initializes a session with Flurry using the platform specific API key.
    /// </summary>
    public void StartSession(string apiKeyIOS, string apiKeyAndroid)
    {
        FlurryAndroid.Init(apiKeyAndroid);

        FlurryAndroid.OnStartSession();
    }

    /// <summary>
    /// Log the app version to Flurry.  This sets the App Version Dashboard in Flurry.
    /// </summary>
    /// <param name="version"></param>
    public void LogAppVersion(string version)
    {
        FlurryAndroid.SetVersionName(version);
    }

    /// <summary>
    /// Set the Flurry Log Level.
    /// </summary>
    /// <param name="level"></param>
    public void SetLogLevel(FlurryLogLevel level)
    {
        FlurryAndroid.SetLogLevel(level);
    }

    /// <summary>
    /// Logs event counts and duration.
    /// Up to 10 parameters can be logged in addition to an event name.
    /// Each parameter can be up to 255 characters in length.
    /// Parameters and event names are case-sensitive.
    /// </summary>
    /// <param name="eventName"></param>
    public FlurryEventStatus LogEvent(string eventName)
    {
        return LogEvent(eventName, null);
    }
    
    /// <summary>
    /// Logs event counts and duration.
    /// Up to 10 parameters can be logged in addition to an event name.
    /// Each parameter can be up to 255 characters in length.
    /// Parameters and event names are case-sensitive.
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="parameters"></param>
    public FlurryEventStatus LogEvent(string eventName, Dictionary<string, string> parameters)
    {
        return FlurryAndroid.LogEvent(eventName, parameters);
    }

    /// <summary>
    /// Tracks user by assigned user ID.
    /// </summary>
    /// <param name="userID"></param>
    public void LogUserID(string userID)
    {
        FlurryAndroid.SetUserId(userID);
    }

    /// <summary>
    /// Tracks user by age. Useful for aggregated metrics reporting.
    /// </summary>
    /// <param name="age"></param>
    public void LogUserAge(int age)
    {
        FlurryAndroid.SetAge(age);
    }

    /// <summary>
    /// Tracks user by gender. Useful for aggregated metrics reporting.
    /// </summary>
    /// <param name="gender"></param>
    public void LogUserGender(FlurryGender gender)
    {
        // Male is sent as 1 and Female as 0. Anything else is -1, which becomes 255 in the byte
        // cast.
        FlurryAndroid.SetGender((byte)(gender == FlurryGender.Male ? 1 : 
                                      (gender == FlurryGender.Female ? 0 : -1)));
    }
}
