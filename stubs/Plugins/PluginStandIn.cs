// Shared by the plug-in stand-ins (not a vendor library): the record of plug-in calls that tests may read,
// and "on a later frame" for results that a device SDK would send back asynchronously.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PluginStandIn
{
    /// <summary>Every plug-in call the game made, e.g. "MoPub.showBanner banner True".</summary>
    public static readonly List<string> Calls = new List<string>();

    internal static void Record(string call)
    {
        Calls.Add(call);
    }

    /// <summary>Runs the action on the next frame (dropped by a stand-in reset, like the objects).</summary>
    internal static void Later(Action action)
    {
        StandIn.Later(action);
    }
}
