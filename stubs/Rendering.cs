// Stand-in for the Unity engine, written for this project from its callers: renderers, materials,
// sprites and cameras as plain data; nothing is drawn. Not Unity's own code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly string[] known = { "Universal Render Pipeline/Lit", "Standard", "Sprites/Default" };
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>The shaders that the game names; null for any other name.</summary>
        public static Shader Find(string name)
        {
            if (!known.Contains(name)) return null;
            if (!found.TryGetValue(name, out Shader shader)) found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    /// <summary>A shader's property values, keywords and tags; "_Color" is its main colour.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();

        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader)
        {
            name = shader.name;
            properties["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
            foreach (var t in source.tags) tags[t.Key] = t.Value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => properties.ContainsKey(name);
        public Color GetColor(string name) => properties.TryGetValue(name, out object v) ? (Color)v : default;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetInt(string name, int value) => properties[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public void SetOverrideTag(string tag, string val) => tags[tag] = val;
    }

    public class Renderer : Component
    {
        Material[] slots = Array.Empty<Material>();
        [NonSerialized] bool[] own = Array.Empty<bool>();

        /// <summary>The material as the scene holds it, shared with every renderer that uses it.</summary>
        public Material sharedMaterial
        {
            get => slots.FirstOrDefault();
            set
            {
                slots = new[] { value };
                own = new[] { false };
            }
        }

        /// <summary>Reading gives this renderer its own copy of the first material.</summary>
        public Material material
        {
            get
            {
                Own();
                return slots.FirstOrDefault();
            }
            set => materials = new[] { value };
        }

        /// <summary>Reading gives this renderer its own copies of its materials. A new set prints
        /// whether the object now shows see-through (render queue 3000 and up) or opaque.</summary>
        public Material[] materials
        {
            get
            {
                Own();
                return (Material[])slots.Clone();
            }
            set
            {
                if (!value.SequenceEqual(slots) && gameObject.activeInHierarchy)
                    Console.WriteLine($"[Render] {name}: {(value.Any(m => m.renderQueue >= 3000) ? "see-through" : "opaque")}");
                slots = (Material[])value.Clone();
                own = slots.Select(_ => true).ToArray();
            }
        }

        void Own()
        {
            if (own.Length != slots.Length) own = new bool[slots.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                if (own[i] || slots[i] is null) continue;
                slots[i] = new Material(slots[i]) { name = slots[i].name + " (Instance)" };
                own[i] = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    /// <summary>Blank placeholder art with a name.</summary>
    public class Sprite : Object { }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    /// <summary>Editor drawing: nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum RenderQueue { Transparent = 3000 }

    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
