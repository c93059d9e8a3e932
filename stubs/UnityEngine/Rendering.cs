// Stand-in for the Unity engine's cameras, renderers, materials, lights, audio, particles, meshes
// and gizmos: they hold the values the game's scripts set and read; nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off, BlendProbes }
}

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>Pixels to 0..1 of the screen.</summary>
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
    }

    public class Material : Object
    {
        [NonSerialized] readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> keywords = new HashSet<string>();

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
        }

        T Get<T>(string property) => properties.TryGetValue(property, out var v) ? (T)v : default;
        public float GetFloat(string property) => Get<float>(property);
        public void SetFloat(string property, float value) => properties[property] = value;
        public Vector4 GetVector(string property) => Get<Vector4>(property);
        public void SetVector(string property, Vector4 value) => properties[property] = value;
        public Color GetColor(string property) => Get<Color>(property);
        public void SetColor(string property, Color value) => properties[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        /// <summary>Host: the properties set on it, for display.</summary>
        public IReadOnlyDictionary<string, object> Properties => properties;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public Bounds localBounds;
        public Rendering.LightProbeUsage lightProbeUsage;
        bool instanced;

        /// <summary>Reading it gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
    }

    public class Projector : Behaviour
    {
        public Material material;
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        public float volume = 1, maxDistance = 500, spatialBlend, dopplerLevel = 1;
        public AudioRolloffMode rolloffMode;
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Sets isPlaying even with no clip and keeps it true until Stop; in Unity it turns false
        /// when the clip ends, and Play without a clip plays nothing.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public Color startColor;
        public bool emissionEnabled = true;
        public float rateOverTime = 10;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>Writes through to its particle system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public Color startColor { get { return system.startColor; } set { system.startColor = value; } }
        }

        /// <summary>Writes through to its particle system.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
            public float rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
        }
    }

    public class LightProbeProxyVolume : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];

        public Mesh(string name) { this.name = name; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool instanced;

        /// <summary>Reading it gives this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced && sharedMesh)
                {
                    sharedMesh = new Mesh(sharedMesh.name + " (Instance)") { vertices = (Vector3[])sharedMesh.vertices.Clone() };
                    instanced = true;
                }
                return sharedMesh;
            }
        }
    }

    /// <summary>Draws nothing here.</summary>
    public static class Gizmos
    {
        public static Matrix4x4 matrix { get; set; }
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
