// Stand-in for the Unity engine's meshes, renderers, materials, shaders, particle systems and animators:
// data holders that keep what the code sets; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];

        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                Bounds b = new Bounds(vertices[0], Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(v);
                return b;
            }
        }

        // The engine's built-in quad, in its vertex order.
        internal static Mesh Quad()
        {
            return new Mesh
            {
                name = "Quad",
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) },
                uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 1f) },
                uv2 = new[] { new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 1f) },
                triangles = new[] { 0, 1, 2, 1, 0, 3 }
            };
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; } = Mesh.Quad();
        [NonSerialized] Mesh instance;

        // The first read gives this filter its own copy of the shared mesh, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (instance == null || instance != sharedMesh)
                {
                    Mesh m = sharedMesh ?? new Mesh();
                    // The copy shares its arrays with the source mesh, and the getters hand back
                    // the stored arrays where Unity returns copies, so changing an element in
                    // place shows in every mesh holding that array.
                    sharedMesh = instance = new Mesh { name = m.name, vertices = m.vertices, uv = m.uv, uv2 = m.uv2, triangles = m.triangles };
                }
                return instance;
            }
            set { sharedMesh = instance = value; }
        }
    }

    public class Renderer : Component
    {
        bool isEnabled = true;
        public Material sharedMaterial { get; set; }
        [NonSerialized] Material instance;
        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public int sortingOrder { get; set; }

        // The first read gives this renderer its own copy of the shared material, as the engine does.
        public Material material
        {
            get
            {
                if (instance == null || instance != sharedMaterial) sharedMaterial = instance = new Material(sharedMaterial);
                return instance;
            }
            set { sharedMaterial = instance = value; }
        }

        /// <summary>
        /// One slot only: reading gives a one-element array and writing keeps the first entry (null
        /// for an empty array), where Unity keeps every material.
        /// </summary>
        public Material[] materials { get { return new[] { material }; } set { material = value.Length > 0 ? value[0] : null; } }

        public Bounds bounds
        {
            get
            {
                // Every renderer kind uses a MeshFilter on its own object, so a SpriteMask or
                // particle renderer without one gets zero-size bounds at its position, unlike
                // Unity.
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
                return WorldBounds(transform, local);
            }
        }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Bounds b = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return b;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class Shader : Object
    {
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Returns a new shader for any name, where Unity gives null when no shader of that name
        /// exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 3000;

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0f; }
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>
        /// Only stored; no state machine runs, so no transition follows as it would in Unity.
        /// </summary>
        public void SetBool(string name, bool value) { bools[name] = value; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this(constant, constant) { }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxCurve startSpeed { get { return system.speed; } set { system.speed = value; } }
            public MinMaxCurve startSize { get { return system.size; } set { system.size = value; } }
        }

        public struct ShapeModule
        {
            internal ParticleSystem system;
            public Mesh mesh { get { return system.shapeMesh; } set { system.shapeMesh = value; } }
            public float radius { get { return system.shapeRadius; } set { system.shapeRadius = value; } }
        }

        MinMaxCurve speed = new MinMaxCurve(5f), size = new MinMaxCurve(1f);
        Mesh shapeMesh;
        float shapeRadius = 1f;
        bool playing = true;

        public MainModule main { get { return new MainModule { system = this }; } }
        public ShapeModule shape { get { return new ShapeModule { system = this }; } }
        public float startSpeed { get { return speed.constantMax; } set { speed = value; } }
        public float startSize { get { return size.constantMax; } set { size = value; } }
        public float gravityModifier { get; set; }
        public bool isPlaying { get { return playing && gameObject.activeInHierarchy; } }

        public void Play() { playing = true; }
        public void Clear() { }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
