// Stand-in for Unity's rendering side (cameras, renderers, materials, shaders, meshes, particles,
// gizmos, render settings): nothing is drawn; each keeps the values it is given. A camera projects
// with its field of view so screen points and rays match the world.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main =>
            GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float TanHalf => Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float Aspect => (float)Screen.width / Screen.height;

        /// <summary>Pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformDirection(position - transform.position);
            float z = Mathf.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            return new Vector3((p.x / (z * TanHalf * Aspect) + 1f) * 0.5f * Screen.width,
                               (p.y / (z * TanHalf) + 1f) * 0.5f * Screen.height, p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var d = new Vector3((position.x / Screen.width * 2f - 1f) * TanHalf * Aspect, (position.y / Screen.height * 2f - 1f) * TanHalf, 1f);
            return new Ray(transform.position, transform.TransformDirection(d));
        }
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        /// <summary>
        /// Only the array is copied, so callers share the Material objects; Unity's getter instead
        /// gives this renderer its own instantiated copies of the materials.
        /// </summary>
        public Material[] materials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
    }

    public class Material : Object
    {
        Dictionary<string, object> _values = new Dictionary<string, object>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public Color color { get => _values.TryGetValue("_Color", out object c) ? (Color)c : Color.white; set => _values["_Color"] = value; }
        public Texture mainTexture { get => _values.TryGetValue("_MainTex", out object t) ? (Texture)t : null; set => _values["_MainTex"] = value; }
        /// <summary>True for a property that has been given a value.</summary>
        public bool HasProperty(string name) => _values.ContainsKey(name);
        public float GetFloat(string name) => _values.TryGetValue(name, out object f) ? (float)f : 0f;
        public void SetFloat(string name, float value) => _values[name] = value;
    }

    public class Shader : Object
    {
        static readonly HashSet<string> _keywords = new HashSet<string>();
        static Shader() { Engine.OnReset += _keywords.Clear; }

        /// <summary>
        /// Every call makes a new Shader named as asked, even for a name no shader has; Unity
        /// returns null for an unknown name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
    }

    public class Cubemap : Texture { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { isPlaying = false; isPaused = true; }
        public void Stop() { isPlaying = isPaused = false; }
    }

    public static class Gizmos
    {
        static Gizmos() { Engine.OnReset += () => color = Color.white; }
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public enum FogMode { Linear, Exponential, ExponentialSquared }

    /// <summary>The scene's lighting values; Engine.Reset sets them all back to their defaults.</summary>
    public static class RenderSettings
    {
        /// <summary>
        /// Reset sets each backing field to zero or null: colors become transparent black,
        /// intensities 0, fog off and skybox null. A new Unity scene starts from non-zero values
        /// such as an ambientIntensity of 1.
        /// </summary>
        static RenderSettings()
        {
            Engine.OnReset += () =>
            {
                foreach (FieldInfo f in typeof(RenderSettings).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                    f.SetValue(null, f.FieldType.IsValueType ? System.Activator.CreateInstance(f.FieldType) : null);
            };
        }

        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; }
        public static Color ambientLight { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Cubemap customReflection { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static int defaultReflectionResolution { get; set; }
        public static float flareFadeSpeed { get; set; }
        public static float flareStrength { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogEndDistance { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogStartDistance { get; set; }
        public static float haloStrength { get; set; }
        public static int reflectionBounces { get; set; }
        public static float reflectionIntensity { get; set; }
        public static Material skybox { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox, Trilight, Flat, Custom }
    public enum DefaultReflectionMode { Skybox, Custom }
    /// <summary>
    /// Empty here, whereas Unity's struct holds 27 coefficients behind an indexer, so ambientProbe
    /// carries no lighting data in this stub.
    /// </summary>
    public struct SphericalHarmonicsL2 { }
}
