// Stand-in for the Unity engine's GameObject: components, active state, tag, messages, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool dontDestroy;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal int wireDepth;
        [NonSerialized] internal bool fromScene;
        [NonSerialized] internal bool deferred;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = PlayerLoop.buildingAsset > 0;
            deferred = PlayerLoop.building > 0;
            fromScene = isAsset || deferred;
            Attach(new Transform());
            PlayerLoop.Register(this);
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            deferred = PlayerLoop.building > 0;
        }

        public Transform transform { get; internal set; }
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag being set is not
        /// defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return active; } }
        public GameObject gameObject { get { return this; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        internal bool IsLive { get { return !destroyed && !transform.root.gameObject.isAsset && activeInHierarchy && !deferred; } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            PlayerLoop.RefreshTree(this);
        }

        internal void SetActiveRaw(bool value) { active = value; }

        internal void Attach(Component c)
        {
            c.owner = this;
            if (c is Transform t)
            {
                Transform old = transform;
                transform = t;
                if (old != null)
                {
                    t.CopyFrom(old);
                    components[components.IndexOf(old)] = t;
                    old.destroyed = true;
                    return;
                }
            }
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(type) && transform is RectTransform) return transform;
            Component c;
            Screen.constructing = true;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Screen.constructing = false; }
            Attach(c);
            PlayerLoop.Added(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }

        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return Ancestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray(); }

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.Descendants(includeInactive)) yield return g;
        }

        IEnumerable<GameObject> Ancestors()
        {
            for (Transform t = transform; t != null; t = t.parent) yield return t.gameObject;
        }

        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) received |= Messages.Send(c, methodName, value);
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in PlayerLoop.SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return PlayerLoop.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return PlayerLoop.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
    }
}
