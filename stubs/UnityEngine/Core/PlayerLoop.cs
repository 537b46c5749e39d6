// Stand-in for the Unity engine's player loop: live objects, Awake/OnEnable/Start/Update/LateUpdate,
// coroutines, Invoke, Destroy at the end of the frame, scene loads at the start of a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        internal static int buildingAsset;
        internal static int building;
        static bool quitting;
        static List<GameObject> objects = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Invocation> invokes = new List<Invocation>();
        static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        internal static List<Action> pending = new List<Action>();

        class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float at;
        }

        // Destroys everything, also what OnDisable/OnDestroy create meanwhile (a singleton asked for again).
        internal static void Clear()
        {
            for (int round = 0; round < 5 && objects.Count > 0; round++)
                foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            pending.Clear();
            quitting = false;
        }

        internal static void Register(GameObject go) { if (!go.isAsset) objects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed).ToArray(); }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
        }

        internal static void Added(Component c) { if (c is Behaviour b) Refresh(b); }

        internal static void Refresh(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.destroyed || mb.owner == null) return;
            bool live = mb.owner.IsLive;
            if (live && !mb.awoken)
            {
                mb.awoken = true;
                if (mb.owner.fromScene) Serializer.Wire(mb);
                Messages.Send(mb, "Awake");
                if (mb.destroyed) return;
                live = mb.owner.IsLive;
            }
            bool want = live && mb.enabled;
            if (want && !mb.onEnabled)
            {
                mb.onEnabled = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!want && mb.onEnabled)
            {
                Disable(mb);
                if (mb.destroyed || !mb.owner.activeInHierarchy) foreach (Coroutine c in mb.coroutines.ToArray()) StopCoroutine(mb, c);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (GameObject g in go.Descendants(true).ToArray())
                foreach (Component c in g.components.ToArray()) if (c is Behaviour b) Refresh(b);
        }

        internal static void RefreshAll()
        {
            foreach (GameObject go in SceneObjects()) go.deferred = false;
            foreach (GameObject go in SceneObjects()) if (go.transform.parent == null) RefreshTree(go);
        }

        // One frame: pending scene loads, Start, Update, Invoke, coroutines, LateUpdate, destroys.
        internal static void Frame()
        {
            Time.Advance();
            foreach (Action a in pending.ToArray())
            {
                pending.Remove(a);
                a();
            }
            // Taken once: objects made later in the frame are not started yet, and destroys happen only at its
            // start and end, so the Update and LateUpdate passes would find the same started behaviours.
            IEnumerable<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.onEnabled || mb.started) continue;
                mb.started = true;
                Messages.Send(mb, "Start");
            }
            // This loop has no FixedUpdate pass, so FixedUpdate is never sent, whereas Unity calls
            // it on its fixed physics step.
            foreach (MonoBehaviour mb in behaviours) if (mb.onEnabled && mb.started) Messages.Send(mb, "Update");
            foreach (Invocation inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv) || Time.time < inv.at) continue;
                invokes.Remove(inv);
                if (inv.target) Messages.Send(inv.target, inv.method);
            }
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.frame < Time.frameCount && (c.wait == null || c.wait())) Step(c);
            foreach (MonoBehaviour mb in behaviours) if (mb.onEnabled && mb.started) Messages.Send(mb, "LateUpdate");
            foreach (KeyValuePair<Object, float> d in destroys.ToArray())
            {
                if (d.Value > Time.time) continue;
                destroys.Remove(d);
                DestroyNow(d.Key);
            }
            Input.EndFrame();
            if (Application.quitRequested && !quitting)
            {
                quitting = true;
                SendAll("OnApplicationQuit", null);
            }
        }

        internal static void SendAll(string message, object value)
        {
            foreach (MonoBehaviour mb in Behaviours()) if (mb.owner.IsLive) Messages.Send(mb, message, value);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        // As the engine does: the whole hierarchy is disabled (parents first) before any of it is destroyed.
        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform destroys its whole GameObject here, unlike Unity, which
            // refuses to destroy a Transform and logs an error.
            if (obj is Transform t) obj = t.gameObject;
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                GameObject[] tree = go.Descendants(true).ToArray();
                foreach (GameObject g in tree)
                    foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray()) Disable(mb);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                    g.destroyed = g.transform.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                return;
            }
            if (obj is MonoBehaviour b)
            {
                Disable(b);
                if (b.awoken) Messages.Send(b, "OnDestroy");
                foreach (Coroutine c in b.coroutines.ToArray()) StopCoroutine(b, c);
                invokes.RemoveAll(i => i.target == b);
            }
            obj.destroyed = true;
            (obj as Component)?.owner?.components.Remove((Component)obj);
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Messages.Send(mb, "OnDisable");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, Coroutine parent = null)
        {
            if (routine == null) return null;
            if (!owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { routine = routine, owner = owner, parent = parent };
            owner.coroutines.Add(c);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            owner.coroutines.Remove(c);
            coroutines.Remove(c);
            if (c.child != null) StopCoroutine(owner, c.child);
        }

        static void Step(Coroutine c)
        {
            while (true)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    more = false;
                }
                if (!more || c.done)
                {
                    bool finished = !c.done;
                    StopCoroutine(c.owner, c);
                    if (finished && c.parent != null && !c.parent.done) Step(c.parent);
                    return;
                }
                c.frame = Time.frameCount;
                c.wait = null;
                c.child = null;
                object y = c.routine.Current;
                if (y is IEnumerator nested)
                {
                    Coroutine sub = StartCoroutine(c.owner, nested, c);
                    if (sub != null && !sub.done)
                    {
                        c.child = sub;
                        c.wait = () => false;
                        return;
                    }
                    continue;
                }
                if (y is WaitForSeconds ws)
                {
                    float until = Time.time + ws.seconds;
                    c.wait = () => Time.time >= until;
                }
                else if (y is Coroutine other) c.wait = () => other.done;
                else if (y is AsyncOperation op) c.wait = () => op.isDone;
                return;
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time)
        {
            invokes.Add(new Invocation { target = target, method = method, at = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == target && i.method == method);
        }
    }

    // Finds and calls a message method (Awake, Update, SendMessage targets...) by name through reflection.
    internal static class Messages
    {
        internal const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        static Dictionary<(Type, string), (MethodInfo, int)> cache = new Dictionary<(Type, string), (MethodInfo, int)>();

        // The method and its parameter count (0 or 1).
        static (MethodInfo, int) Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out (MethodInfo, int) found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(Flags | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            found = (m, m == null ? 0 : m.GetParameters().Length);
            cache[(type, name)] = found;
            return found;
        }

        internal static bool Send(object target, string name, object value = null)
        {
            (MethodInfo m, int parameters) = Find(target.GetType(), name);
            if (m == null) return false;
            object result;
            try
            {
                result = m.Invoke(target, parameters == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return true;
            }
            // Any message method that returns IEnumerator is run as a coroutine here, Update and
            // LateUpdate included, whereas Unity does this for Start and some event messages but
            // not for Update or LateUpdate.
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            return true;
        }
    }
}
