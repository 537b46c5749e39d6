// Shared by the plug-in stand-ins (not a vendor library): the record of plug-in calls that tests may read,
// and "on a later frame" for results that a device SDK would send back asynchronously.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PluginStandIn
{
    /// <summary>Every plug-in call the game made, e.g. "MoPub.showBanner banner True".</summary>
    public static readonly List<string> Calls = new List<string>();

    static Runner runner;

    internal static void Record(string call)
    {
        Calls.Add(call);
    }

    /// <summary>Runs the action on the next frame (dropped by a stand-in reset, like the objects).</summary>
    internal static void Later(Action action)
    {
        if (!runner)
        {
            GameObject go = new GameObject("PluginStandIn");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        runner.queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
    }

    class Runner : MonoBehaviour
    {
        internal List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

        void Update()
        {
            List<KeyValuePair<int, Action>> due = queue.FindAll(q => q.Key < Time.frameCount);
            queue.RemoveAll(q => q.Key < Time.frameCount);
            foreach (KeyValuePair<int, Action> q in due)
                q.Value();
        }
    }
}
