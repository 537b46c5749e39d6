// Stand-in for the Unity engine's UnityEvent: listeners added while a scene or prefab is built count as the
// inspector's persistent calls (kept by RemoveAllListeners, copied by Instantiate); others are runtime calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> persistent = new List<Delegate>();
        [NonSerialized] List<Delegate> runtime = new List<Delegate>();
        [NonSerialized] Dictionary<Delegate, bool> boolArguments = new Dictionary<Delegate, bool>();

        protected void AddCall(Delegate call)
        {
            (PlayerLoop.building > 0 || PlayerLoop.buildingAsset > 0 ? persistent : runtime).Add(call);
        }

        internal void AddPersistent(UnityAction call) { persistent.Add(call); }

        internal void AddPersistent(UnityAction<bool> call, bool argument) { persistent.Add(call); boolArguments[call] = argument; }

        protected void RemoveCall(Delegate call)
        {
            runtime.Remove(call);
            // A matching persistent call is dropped too, unlike Unity, whose RemoveListener
            // removes only runtime listeners.
            persistent.Remove(call);
        }

        protected Delegate[] Calls()
        {
            List<Delegate> all = new List<Delegate>();
            foreach (Delegate d in persistent)
                all.Add(boolArguments.TryGetValue(d, out bool argument) ? (UnityAction)(() => ((UnityAction<bool>)d)(argument)) : d);
            all.AddRange(runtime);
            return all.ToArray();
        }

        public void RemoveAllListeners() { runtime.Clear(); }

        internal void CopyPersistent(UnityEventBase from, Func<object, object> remap)
        {
            persistent.Clear();
            boolArguments.Clear();
            foreach (Delegate d in from.persistent)
            {
                object target = remap(d.Target);
                Delegate copy = target == d.Target ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method);
                persistent.Add(copy);
                if (from.boolArguments.TryGetValue(d, out bool argument))
                    boolArguments[copy] = argument;
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (Delegate d in Calls()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Calls())
            {
                if (d is UnityAction call) call();
                else ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // Stand-in for the editor's UnityEventTools: a persistent call without the event's argument, as the
    // inspector wires a parameterless method to a UnityEvent<T>, or with a fixed bool argument.
    public static class UnityEventTools
    {
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) { unityEvent.AddPersistent(call); }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument) { unityEvent.AddPersistent(call, argument); }
    }
}
