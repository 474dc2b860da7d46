// Part of the Unity stand-in (Unity can't be had here). Nothing is drawn: meshes, materials,
// textures and renderers only keep what the scripts set and read back, and cameras raise their
// render callbacks once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private readonly Vector2[][] _uvs = new Vector2[8][];
        private List<int[]> _submeshes = new List<int[]> { new int[0] };
        private bool _readable = true;

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public bool isReadable => _readable;
        public int vertexCount => _vertices.Length;
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])(_uvs[0] ?? new Vector2[0]).Clone(); set => _uvs[0] = (Vector2[])value.Clone(); }
        /// <summary>
        /// Assigning triangles here leaves the bounds as they were, where Unity recalculates the
        /// bounding volume on this assignment.
        /// </summary>
        public int[] triangles { get => _submeshes.SelectMany(s => s).ToArray(); set { _submeshes = new List<int[]> { (int[])value.Clone() }; } }

        public int subMeshCount
        {
            get => _submeshes.Count;
            set
            {
                while (_submeshes.Count < value) _submeshes.Add(new int[0]);
                if (_submeshes.Count > value) _submeshes.RemoveRange(value, _submeshes.Count - value);
            }
        }

        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void SetUVs(int channel, Vector2[] uvs) => _uvs[channel] = (Vector2[])uvs.Clone();
        public int[] GetTriangles(int submesh) => (int[])_submeshes[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            // A submesh index past the end grows the list in this stub, where Unity logs an error
            // and sets nothing. Indices are not checked against the vertex count either.
            if (submesh >= _submeshes.Count) subMeshCount = submesh + 1;
            _submeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
            if (markNoLongerReadable) _readable = false;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { _properties = new Dictionary<string, object>(source._properties); mainTexture = source.mainTexture; }
        public Texture mainTexture { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        /// <summary>
        /// This is true only for properties set through this stub. In Unity it reports what the
        /// material's shader declares.
        /// </summary>
        public bool HasProperty(string name) => _properties.ContainsKey(name);
        public float GetFloat(string name) => _properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public Color GetColor(string name) => _properties.TryGetValue(name, out object v) && v is Color c ? c : default;
        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetColor(string name, Color value) => _properties[name] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture t) ? t : null;
        public void Clear() => _textures.Clear();
        internal void CopyTo(MaterialPropertyBlock other)
        {
            other._textures.Clear();
            foreach (KeyValuePair<string, Texture> t in _textures) other._textures[t.Key] = t.Value;
        }
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public bool isReadable { get; protected set; } = true;
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mip chain arguments are ignored, so pixels are always kept as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        /// <summary>
        /// This still works after Apply has made the texture unreadable, where Unity throws on an
        /// unreadable texture.
        /// </summary>
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public void Apply(bool updateMipmaps = true) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }

        /// <summary>Copies from the active render texture: blank here, as nothing is drawn.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            // With no active render texture every copied pixel is default, where Unity reads the
            // screen. Source pixels out of range also come back default instead of raising an
            // error.
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                    _pixels[(destY + y) * width + destX + x] = from?.Pixel((int)source.x + x, (int)source.y + y) ?? default;
        }
    }

    public class RenderTexture : Texture
    {
        private Color32[] _pixels;
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        internal Color32 Pixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? _pixels[y * width + x] : default;
        internal void Fill(Color32[] from) => _pixels = (Color32[])from.Clone();
        public void Release() { }

        /// <summary>
        /// Each call makes a new texture. Nothing is pooled, and ReleaseTemporary does nothing.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height, depthBuffer, format, readWrite);

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>Copies a texture's pixels into a render texture (sizes equal, as the project uses it).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Only a Texture2D of exactly the destination's size is copied, and anything else
            // leaves the destination unchanged. Unity's Blit scales any texture.
            if (source is Texture2D t && t.width == dest.width && t.height == dest.height) dest.Fill(t.GetPixels32());
        }
    }

    public sealed class Sprite : Object
    {
        public Vector4 border { get; set; }
        public Texture2D texture { get; set; }

        /// <summary>A blank sprite: the stand-in's placeholder for missing art.</summary>
        public static Sprite Blank(string name) => new Sprite { name = name };
    }

    public class Renderer : Component
    {
        private bool _enabled = true;
        [NonSerialized] private MaterialPropertyBlock _block;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
        /// <summary>
        /// This hands back the shared material itself, where Unity's material getter makes a copy
        /// for this renderer.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        /// <summary>
        /// Cameras are ignored here, whereas Unity reports whether any camera renders the renderer.
        /// </summary>
        public bool isVisible => _enabled && gameObject.activeInHierarchy && shadowCastingMode != ShadowCastingMode.ShadowsOnly;

        public virtual Bounds bounds
        {
            get
            {
                Mesh mesh = (this as SkinnedMeshRenderer)?.sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
                Bounds local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return Physics.ToWorld(transform, local.center, local.size);
            }
        }

        /// <summary>Null clears the renderer's block, as in Unity.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) _block = null;
            else properties.CopyTo(_block ??= new MaterialPropertyBlock());
        }
        public void GetPropertyBlock(MaterialPropertyBlock properties) => _block?.CopyTo(properties);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4 }

    /// <summary>A camera that draws nothing: it raises the render callbacks and answers the projection questions.</summary>
    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;
        private static readonly List<Camera> _all = new List<Camera>();

        public static Camera main => _all.FirstOrDefault(c => !c._destroyed && !c.gameObject._asset && c.isActiveAndEnabled && c.CompareTag("MainCamera"));
        public CameraType cameraType { get; set; } = CameraType.Game;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public RenderTexture targetTexture { get; set; }
        public float aspect => (float)pixelWidth / pixelHeight;
        public int pixelWidth => targetTexture?.width ?? Screen.width;
        public int pixelHeight => targetTexture?.height ?? Screen.height;

        internal override void OnAttached() => _all.Add(this);
        internal override void OnRemoved() => _all.Remove(this);

        /// <summary>Each enabled camera "renders" once a frame: only its callbacks run.</summary>
        internal static void RenderAll()
        {
            foreach (Camera c in _all.ToList())
            {
                if (c._destroyed || c.gameObject._asset || !c.isActiveAndEnabled) continue;
                try
                {
                    onPreRender?.Invoke(c);
                    onPostRender?.Invoke(c);
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>A point of the view (0..1 across, 0..1 up, z metres ahead) in the world.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 local;
            if (orthographic)
                local = new Vector3((position.x - 0.5f) * 2f * orthographicSize * aspect, (position.y - 0.5f) * 2f * orthographicSize, position.z);
            else
            {
                float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
                local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            }
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 v = ScreenToViewportPoint(pos);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            Vector3 origin = orthographic ? near : transform.position;
            Vector3 direction = orthographic ? transform.forward : near - transform.position;
            return new Ray(origin, direction);
        }
    }
}
