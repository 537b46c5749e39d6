// Stand-in for the Unity engine's serialization: Instantiate copies a hierarchy field by field (references
// inside the copy point at the copies), and scene/prefab objects get the values a loaded scene would hold
// (empty strings, arrays and lists; a fresh child object for an unwired component field).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Fields = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        const int MaxWireDepth = 2;
        static readonly object Skip = new object();

        static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool Serialized(FieldInfo f, bool engine)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> found = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (Serialized(f, IsEngine(t))) found.Add(f);
            return fieldCache[type] = found.ToArray();
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position = null, Quaternion? rotation = null)
        {
            GameObject go = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CreateTree(go, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray()) if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            root.name = go.name + "(Clone)";
            foreach (GameObject g in root.Descendants(true)) PlayerLoop.Register(g);
            if (parent != null)
            {
                root.transform.SetParent(parent, worldPositionStays);
                if (worldPositionStays)
                {
                    root.transform.position = go.transform.position;
                    root.transform.rotation = go.transform.rotation;
                }
            }
            if (position != null) root.transform.position = position.Value;
            if (rotation != null) root.transform.rotation = rotation.Value;
            PlayerLoop.RefreshTree(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, PlayerLoop.buildingAsset > 0);
            copy.tag = source.tag;
            copy.dontDestroy = false;
            copy.SetActiveRaw(source.activeSelf);
            copy.fromScene = source.fromScene;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cg = CreateTree(child.gameObject, map);
                cg.transform.parentTransform = copy.transform;
                copy.transform.children.Add(cg.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object v = CopyValue(f.GetValue(from), f.GetValue(to), IsEngine(f.DeclaringType), map, depth);
                if (v != Skip) f.SetValue(to, v);
            }
        }

        static object CopyValue(object v, object current, bool engine, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (v is UnityEventBase ev)
            {
                UnityEventBase copy = current as UnityEventBase ?? (UnityEventBase)Activator.CreateInstance(v.GetType());
                copy.CopyPersistent(ev, target => target is Object t && map.TryGetValue(t, out Object m) ? m : target);
                return copy;
            }
            if (depth > 7) return Skip;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), null, engine, map, depth + 1), i);
                return copy;
            }
            Type type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)v) copy.Add(CopyValue(item, null, engine, map, depth + 1));
                return copy;
            }
            if ((type.IsDefined(typeof(SerializableAttribute), false) || IsEngine(type)) && !(v is IEnumerable))
            {
                object copy = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return engine ? v : Skip;
        }

        // What a loaded scene or prefab holds where the code left a serialized field empty: empty strings,
        // arrays and lists, new serializable objects; for a component field the one object of that type in
        // the scene, else a fresh child carrying it (depth-limited; never the owner's type or a singleton).
        internal static void Wire(Component c)
        {
            GameObject owner = c.gameObject;
            Type ownerType = c.GetType();
            foreach (FieldInfo f in SerializedFields(ownerType))
            {
                if (IsEngine(f.DeclaringType) || f.GetValue(c) is object existing && !(existing is Object eo && !eo)) continue;
                // Unity leaves an unassigned object reference field null after loading, while the
                // branches below fill a component field with the only scene object of that type,
                // or else with a new child object.
                Type ft = f.FieldType;
                if (ft == typeof(string)) f.SetValue(c, "");
                else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                else if (typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(c, Activator.CreateInstance(ft));
                else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(c, Activator.CreateInstance(ft));
                else if (!owner.isAsset && !IsEngine(ft) && typeof(Component).IsAssignableFrom(ft) && !ft.IsAssignableFrom(ownerType)
                    && Object.FindObjectsOfType(ft) is Object[] inScene && inScene.Length == 1)
                    f.SetValue(c, inScene[0]);
                else if (owner.wireDepth < MaxWireDepth && Wirable(ft, ownerType))
                {
                    // This child is made only by this stub: it is named after the field, and the
                    // field gets the child, its transform or a new component of the field's type.
                    GameObject child = new GameObject(f.Name);
                    child.wireDepth = owner.wireDepth + 1;
                    child.fromScene = true;
                    if (owner.transform is RectTransform || ft == typeof(RectTransform)) child.AddComponent<RectTransform>();
                    child.transform.SetParent(owner.transform, false);
                    if (ft == typeof(GameObject)) f.SetValue(c, child);
                    else f.SetValue(c, typeof(Transform).IsAssignableFrom(ft) ? child.transform : child.AddComponent(ft));
                }
            }
        }

        internal static void WireTree(GameObject root)
        {
            foreach (GameObject g in root.Descendants(true).ToArray())
                foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour) Wire(c);
        }

        static bool Wirable(Type ft, Type ownerType)
        {
            if (ft == typeof(GameObject)) return true;
            if (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.IsAssignableFrom(ownerType)) return false;
            if (ft.GetConstructor(Type.EmptyTypes) == null) return false;
            for (Type t = ft; t != null && !IsEngine(t); t = t.BaseType)
                foreach (FieldInfo s in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (s.FieldType != typeof(object) && !IsEngine(s.FieldType) && s.FieldType.IsAssignableFrom(ft)) return false;
            return true;
        }
    }
}
