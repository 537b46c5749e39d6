// Stand-in for the Unity engine's Resources: files under the resources folder (text -> TextAsset,
// png/jpg -> Texture2D), prefabs the host registered by path, and for a component type
// asked by a path with nothing registered a new prefab GameObject carrying that component.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    public static class Resources
    {
        internal static string folder = "Resources";
        internal static readonly Dictionary<string, Action<GameObject>> builders = new Dictionary<string, Action<GameObject>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".json", ".xml", ".bytes" };
        static readonly string[] imageExtensions = { ".png", ".jpg" };

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            GameObject prefab = Prefab(path);
            if (prefab != null)
            {
                if (systemTypeInstance.IsAssignableFrom(typeof(GameObject))) return prefab;
                return typeof(Component).IsAssignableFrom(systemTypeInstance) ? prefab.GetComponent(systemTypeInstance) : null;
            }
            Object asset = FileAsset(path, systemTypeInstance);
            // When no prefab or file is found for a concrete component type, this stub builds,
            // caches and returns a new prefab carrying that component, unlike Unity, where
            // Resources.Load returns null for a missing asset.
            if (asset != null || !typeof(Component).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAbstract) return asset;
            prefab = BuildPrefab(path, go => go.AddComponent(systemTypeInstance));
            return prefab.GetComponent(systemTypeInstance);
        }

        /// <summary>
        /// Nothing is unloaded here: the loaded cache is kept and the returned operation is already
        /// complete, while Unity's call frees unreferenced assets over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static GameObject Prefab(string path)
        {
            if (loaded.TryGetValue("prefab:" + path, out Object done)) return (GameObject)done;
            return builders.TryGetValue(path, out Action<GameObject> build) ? BuildPrefab(path, build) : null;
        }

        // A prefab is an asset: built once, never awake; Instantiate makes live copies.
        static GameObject BuildPrefab(string path, Action<GameObject> build)
        {
            PlayerLoop.buildingAsset++;
            try
            {
                GameObject go = new GameObject(Path.GetFileName(path));
                build(go);
                Serializer.WireTree(go);
                loaded["prefab:" + path] = go;
                return go;
            }
            finally
            {
                PlayerLoop.buildingAsset--;
            }
        }

        static Object FileAsset(string path, Type type)
        {
            string file = textExtensions.Concat(imageExtensions).Select(ext => Path.Combine(folder, path + ext)).FirstOrDefault(File.Exists);
            if (file == null) return null;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (!loaded.TryGetValue(file, out Object asset))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (textExtensions.Contains(ext)) asset = new TextAsset(File.ReadAllText(file)) { name = name };
                else
                {
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(File.ReadAllBytes(file));
                    tex.name = name;
                    asset = tex;
                }
                loaded[file] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        internal static void ResetForStandIn(string resourcesFolder)
        {
            folder = resourcesFolder;
            loaded.Clear();
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(string text) { this.text = text; }

        public string text { get; }
    }
}
