/*
 * Part of the stand-in for the Unity engine: shaders, materials, renderers and the rest of the
 * rendering setup. Material properties are real (what Set* stores, Get* returns) and so is
 * Renderer.bounds (the world box of the mesh or line). Nothing is drawn: lights, probes, text
 * meshes, line renderers, LOD groups, RenderSettings and QualitySettings keep their values.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }
    public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }
}

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();

        static Shader()
        {
            Engine.Cleared += () =>
            {
                found.Clear();
                globalFloats.Clear();
            };
        }

        /// <summary>A shader of this name, as Resources loads it from a .shader file.</summary>
        internal Shader(string name) { this.name = name; }

        /// <summary>Every shader here is loaded or found by name, so it reports support.</summary>
        public bool isSupported { get { return true; } }

        /// <summary>A shader of that name, the same one for every call.</summary>
        public static Shader Find(string name)
        {
            // Any name yields a shader in this stub, made on first request and made again once the
            // old one is destroyed, whereas Unity's Shader.Find returns null when no shader of
            // that name exists.
            if (!found.TryGetValue(name, out var shader) || !shader) found[name] = shader = new Shader(name);
            return shader;
        }

        public static void SetGlobalFloat(string name, float value) { globalFloats[name] = value; }
        public static float GetGlobalFloat(string name) { return globalFloats.TryGetValue(name, out var value) ? value : 0f; }
    }

    public class Material : Object
    {
        static Material defaultMaterial;
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        HashSet<string> keywords = new HashSet<string>();
        int queue = -1;

        static Material() { Engine.Cleared += () => defaultMaterial = null; }

        /// <summary>The Standard shader's _Color starts white.</summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            if (shader && shader.name == "Standard") vectors["_Color"] = (Vector4)Color.white;
        }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyFrom(source);
        }

        /// <summary>The material of new primitives: the Standard shader, white.</summary>
        internal static Material Default
        {
            get
            {
                if (!defaultMaterial) defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                return defaultMaterial;
            }
        }

        public Shader shader;
        public bool enableInstancing;
        public Vector2 mainTextureOffset = Vector2.zero;
        public Vector2 mainTextureScale = Vector2.one;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        /// <summary>
        /// mainTexture can only be set in this stub, while Unity's Material.mainTexture can also be
        /// read back.
        /// </summary>
        public Texture mainTexture { set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// renderQueue can only be set in this stub, and the value is kept in queue, while Unity's
        /// Material.renderQueue can also be read back.
        /// </summary>
        public int renderQueue { set { queue = value; } }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }

        /// <summary>True when the material holds a value of that name.</summary>
        public bool HasProperty(string name) { return floats.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name); }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var value) ? value : 0f; }
        public void SetColor(string name, Color value) { vectors[name] = value; }
        public Color GetColor(string name) { return vectors.TryGetValue(name, out var value) ? (Color)value : Color.clear; }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }

        void CopyFrom(Material source)
        {
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
            queue = source.queue;
            enableInstancing = source.enableInstancing;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
        }

        internal override Object Copy()
        {
            var copy = (Material)base.Copy();
            copy.CopyFrom(this);
            return copy;
        }
    }

    public class Renderer : Component
    {
        Material[] materialArray = new Material[0];
        bool isEnabled = true;

        internal Renderer() { }

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

        /// <summary>
        /// sharedMaterial can only be set in this stub, while Unity's Renderer.sharedMaterial also
        /// returns the first material. Setting it on an empty array makes a one-slot array, and any
        /// later slots are kept.
        /// </summary>
        public Material sharedMaterial
        {
            set
            {
                if (materialArray.Length == 0) materialArray = new Material[1];
                materialArray[0] = value;
            }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])materialArray.Clone(); }
            set { materialArray = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>
        /// material can only be set here, and setting it does the same as setting sharedMaterial.
        /// Unity's Renderer.material getter also hands back a per-renderer copy of the material.
        /// </summary>
        public Material material { set { sharedMaterial = value; } }

        /// <summary>The world-space box around what the renderer draws; empty at its position when nothing.</summary>
        public Bounds bounds { get { return WorldBounds(out var world) ? world : new Bounds(transform.position, Vector3.zero); } }

        /// <summary>Overridden by each kind of renderer: its world box, or false when it has nothing to draw.</summary>
        internal virtual bool WorldBounds(out Bounds world)
        {
            world = default;
            return false;
        }

        /// <summary>The world box of a local box under a matrix.</summary>
        internal static Bounds Transformed(Bounds local, Matrix4x4 m)
        {
            Shapes.TransformBox(local.min, local.max, m, out var min, out var max);
            var world = new Bounds();
            world.SetMinMax(min, max);
            return world;
        }

        internal override void CopyState() { materialArray = (Material[])materialArray.Clone(); }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool WorldBounds(out Bounds world)
        {
            var filter = GetComponent<MeshFilter>();
            var mesh = filter ? filter.sharedMesh : null;
            world = mesh ? Transformed(mesh.bounds, transform.localToWorldMatrix) : default;
            return mesh;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] boneArray = new Transform[0];
        Dictionary<int, float> blendWeights = new Dictionary<int, float>();

        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
        public Transform[] bones
        {
            get { return (Transform[])boneArray.Clone(); }
            set { boneArray = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        /// <summary>Weights are kept; no mesh is deformed.</summary>
        public void SetBlendShapeWeight(int index, float value) { blendWeights[index] = value; }

        /// <summary>The bind-pose mesh's box through the renderer's transform.</summary>
        internal override bool WorldBounds(out Bounds world)
        {
            world = sharedMesh ? Transformed(sharedMesh.bounds, transform.localToWorldMatrix) : default;
            return sharedMesh;
        }

        internal override void CopyState()
        {
            base.CopyState();
            boneArray = (Transform[])boneArray.Clone();
            blendWeights = new Dictionary<int, float>(blendWeights);
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, Vector3.forward };

        public bool useWorldSpace = true;
        public bool loop;
        public float widthMultiplier = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public int numCornerVertices;
        public int numCapVertices;
        public bool generateLightingData;

        /// <summary>Growing keeps the existing points and adds points at the origin.</summary>
        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }

        /// <summary>The box around the points (in world space or through the transform).</summary>
        internal override bool WorldBounds(out Bounds world)
        {
            world = default;
            if (positions.Length == 0) return false;
            var matrix = transform.localToWorldMatrix;
            for (var i = 0; i < positions.Length; i++)
            {
                var p = useWorldSpace ? positions[i] : matrix.MultiplyPoint3x4(positions[i]);
                if (i == 0) world = new Bounds(p, Vector3.zero);
                else world.Encapsulate(p);
            }
            return true;
        }

        internal override void CopyState()
        {
            base.CopyState();
            positions = (Vector3[])positions.Clone();
        }
    }

    /// <summary>3D text; adding it adds the MeshRenderer that draws it, as in Unity.</summary>
    public class TextMesh : Component
    {
        bool cloned;

        public string text = "";
        public int fontSize;
        public float characterSize = 1f;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public Color color = Color.white;

        internal override void OnAttached()
        {
            if (!cloned && !gameObject.GetComponent<MeshRenderer>()) gameObject.AddComponent<MeshRenderer>();
        }
        /// <summary>A copy's renderer comes with the copied object, so OnAttached adds none.</summary>
        internal override void CopyState() { cloned = true; }
    }

    public class Font : Object
    {
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
        public float shadowBias = .05f;
        public float shadowNormalBias = .4f;
        public LightRenderMode renderMode = LightRenderMode.Auto;
        public int cullingMask = -1;
    }

    public class ReflectionProbe : Behaviour
    {
        static int renders;

        public ReflectionProbeMode mode = ReflectionProbeMode.Baked;
        public ReflectionProbeRefreshMode refreshMode = ReflectionProbeRefreshMode.OnAwake;
        public ReflectionProbeTimeSlicingMode timeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
        public int resolution = 128;
        public int cullingMask = -1;
        public Vector3 size = new Vector3(10f, 10f, 10f);
        public ReflectionProbeClearFlags clearFlags = ReflectionProbeClearFlags.Skybox;
        public float intensity = 1f;

        /// <summary>Nothing is rendered; returns a new render id as Unity does.</summary>
        public int RenderProbe(RenderTexture targetTexture = null) { return ++renders; }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static FogMode fogMode;
        public static Color fogColor;
        public static float fogDensity;
        public static AmbientMode ambientMode;
        public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor;
        public static float ambientIntensity;
        public static Material skybox;
        public static Light sun;

        static RenderSettings()
        {
            Reset();
            Engine.Cleared += Reset;
        }

        /// <summary>The values of a new scene.</summary>
        static void Reset()
        {
            fog = false;
            fogMode = FogMode.ExponentialSquared;
            fogColor = new Color(.5f, .5f, .5f);
            fogDensity = .01f;
            ambientMode = AmbientMode.Skybox;
            ambientSkyColor = new Color(.212f, .227f, .259f);
            ambientEquatorColor = new Color(.114f, .125f, .133f);
            ambientGroundColor = new Color(.047f, .043f, .035f);
            ambientIntensity = 1f;
            skybox = null;
            sun = null;
        }
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
        public static ShadowQuality shadows;
        public static float shadowDistance;
        public static ShadowResolution shadowResolution;
        public static int shadowCascades;
        public static AnisotropicFiltering anisotropicFiltering;

        static QualitySettings()
        {
            Reset();
            Engine.Cleared += Reset;
        }

        /// <summary>The project renders in linear colour space.</summary>
        public static ColorSpace activeColorSpace { get { return ColorSpace.Linear; } }

        static void Reset()
        {
            antiAliasing = 0;
            shadows = ShadowQuality.All;
            shadowDistance = 150f;
            shadowResolution = ShadowResolution.Medium;
            shadowCascades = 4;
            anisotropicFiltering = AnisotropicFiltering.Enable;
        }
    }

    public static class DynamicGI
    {
        /// <summary>Nothing to recompute without a renderer.</summary>
        public static void UpdateEnvironment() { }
    }

    public static class Graphics
    {
        /// <summary>Copies the source's pixels into the destination (the material's effect is not applied).</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            var from = source ? source.Buffer : null;
            if (from == null || !dest) return;
            Texture.Resample(from, source.width, source.height, dest.Pixels, dest.width, dest.height);
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    /// <summary>Keeps its levels; nothing is culled.</summary>
    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];

        public void SetLODs(LOD[] levels) { lods = (LOD[])levels.Clone(); }

        /// <summary>Nothing to fit: LOD culling belongs to the renderer.</summary>
        public void RecalculateBounds() { }

        internal override void CopyState() { lods = (LOD[])lods.Clone(); }
    }
}
