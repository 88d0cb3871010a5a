// Stand-in of the Unity engine for headless runs: renderers, materials, meshes, text meshes and terrain as plain state (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();

        public Material() { }

        /// <summary>A copy of the source material with all its properties.</summary>
        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in source.textureOffsets) textureOffsets[kv.Key] = kv.Value;
        }

        /// <summary>The "_Color" property; white until set.</summary>
        public Color color
        {
            get => colors.TryGetValue("_Color", out var c) ? c : Color.white;
            set => colors["_Color"] = value;
        }

        /// <summary>The "_MainTex" property.</summary>
        public Texture mainTexture
        {
            get => textures.TryGetValue("_MainTex", out var t) ? t : null;
            set => textures["_MainTex"] = value;
        }

        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => textureOffsets[name] = value;
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] bool instanced; // runtime state: a clone makes its own copies again

        public bool enabled { get; set; } = true;

        [NonSerialized] readonly int madeInFrame = Time.frameCount;

        /// <summary>As the engine's culling answers (nothing is drawn): enabled on an active object whose position lies in front of
        /// an enabled camera and inside its screen; a renderer made in this frame has not been through a frame's culling yet.</summary>
        public bool isVisible => Time.frameCount > madeInFrame && enabled && gameObject.activeInHierarchy && Array.Exists(Camera.allCameras, c =>
        {
            Vector3 p = c.WorldToScreenPoint(transform.position);
            return p.z > c.nearClipPlane && p.x >= 0 && p.x <= c.pixelWidth && p.y >= 0 && p.y <= c.pixelHeight;
        });

        // As in the engine, reading material(s) gives this renderer its own copies ("... (Instance)") on first use.
        // The array is replaced, never written into, so a clone that still shares it is not affected.
        void Instance()
        {
            if (instanced) return;
            var own = new Material[shared.Length];
            for (int i = 0; i < shared.Length; i++)
                own[i] = shared[i] == null ? null : new Material(shared[i]) { name = shared[i].name + " (Instance)" };
            shared = own;
            instanced = true;
        }

        public Material material
        {
            get
            {
                if (shared.Length == 0 || shared[0] == null)
                {
                    var own = shared.Length == 0 ? new Material[1] : (Material[])shared.Clone();
                    own[0] = new Material { name = "Default-Material" };
                    shared = own;
                }
                Instance();
                return shared[0];
            }
            set { shared = new[] { value }; instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])shared.Clone(); }
            set { shared = (Material[])value.Clone(); instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < positions.Length) positions[index] = position;
        }

        /// <summary>Sets the first positions; the count stays as it is.</summary>
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));
        }
    }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class Terrain : Behaviour { }
}
