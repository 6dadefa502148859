// Part of the Unity stand-in: cameras (projection maths), renderers, materials, meshes, textures and sprites keep their values (see README, stubs/).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A camera looking along its transform's forward (+z) axis; nothing is drawn, the projection is computed.</summary>
    public sealed class Camera : Behaviour
    {
        private const float NearClipPlane = 0.3f;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Behaviour behaviour in Lifecycle.Live)
                {
                    if (behaviour is Camera camera && camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;

        internal int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        /// <summary>
        /// The rect always spans the whole screen from the origin; in Unity it follows the camera's
        /// viewport rect.
        /// </summary>
        public Rect pixelRect => new Rect(0f, 0f, pixelWidth, pixelHeight);
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>Viewport x/y in [0, 1] across the view; z is the distance along the camera's forward axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : local.z * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            float ndcX = halfWidth != 0f ? local.x / halfWidth : 0f;
            float ndcY = halfHeight != 0f ? local.y / halfHeight : 0f;
            return new Vector3((ndcX + 1f) * 0.5f, (ndcY + 1f) * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float ndcX = pixelWidth > 0 ? position.x / pixelWidth * 2f - 1f : 0f;
            float ndcY = pixelHeight > 0 ? position.y / pixelHeight * 2f - 1f : 0f;
            Quaternion rotation = transform.rotation;
            if (orthographic)
            {
                Vector3 offset = new Vector3(ndcX * orthographicSize * aspect, ndcY * orthographicSize, NearClipPlane);
                return new Ray(transform.position + rotation * offset, rotation * Vector3.forward);
            }

            float tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 direction = rotation * new Vector3(ndcX * tan * aspect, ndcY * tan, 1f);
            return new Ray(transform.position + direction * NearClipPlane, direction);
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        /// <summary>One id per property name for the run.</summary>
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id))
                {
                    id = Ids.Count + 1;
                    Ids[name] = id;
                }

                return id;
            }
        }
    }

    /// <summary>Property values by shader property id.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        public void Clear() => Values.Clear();
        public void SetFloat(int nameID, float value) => Values[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Values[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Values[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Values[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => Values[nameID] = value;
        public void SetMatrix(string name, Matrix4x4 value) => SetMatrix(Shader.PropertyToID(name), value);
    }

    /// <summary>
    /// A material: the property values set on it. There are no shaders (or material assets) to declare others, so a
    /// property exists once a value is set (the setters are how authoring code or a test gives a material its properties).
    /// </summary>
    public class Material : Object
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) => Values[nameID] = value;
        public void SetColor(string name, Color value) => Values[Shader.PropertyToID(name)] = value;

        public bool HasProperty(int nameID) => Values.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public Color GetColor(string name) => Values.TryGetValue(Shader.PropertyToID(name), out object value) && value is Color c ? c : default;
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;

        /// <summary>Copies the renderer's property values into the block.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            foreach (KeyValuePair<int, object> pair in this.properties.Values)
            {
                properties.Values[pair.Key] = pair.Value;
            }
        }

        /// <summary>Replaces the renderer's property values with the block's (null clears them).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            this.properties.Clear();
            if (properties == null)
            {
                return;
            }

            foreach (KeyValuePair<int, object> pair in properties.Values)
            {
                this.properties.Values[pair.Key] = pair.Value;
            }
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Mesh data as set; bounds are computed from the vertices.</summary>
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        /// <summary>
        /// Assigning triangles leaves bounds as they were until RecalculateBounds is called; Unity
        /// recalculates the bounding volume whenever a triangle array is assigned.
        /// </summary>
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Color[] colors { get; set; } = Array.Empty<Color>();
        public Vector3[] normals { get; private set; } = Array.Empty<Vector3>();
        public Bounds bounds { get; private set; }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = default;
                return;
            }

            var result = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 vertex in vertices)
            {
                result.Encapsulate(vertex);
            }

            bounds = result;
        }

        /// <summary>Vertex normals as the normalised sum of the adjacent triangles' normals.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 normal = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                sums[a] += normal;
                sums[b] += normal;
                sums[c] += normal;
            }

            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }

            normals = sums;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A texture's pixels in memory.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        /// <summary>
        /// textureFormat and mipChain are ignored: pixels are always held as Color32 with no mip
        /// levels, while Unity allocates the given format and, with mipChain, its mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("Array size must match the texture's width * height.", nameof(colors));
            }

            Array.Copy(colors, pixels, colors.Length);
        }

        /// <summary>Uploads to the GPU in Unity; there is none, the pixels stay in memory.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public sealed class Texture3D : Texture
    {
    }

    public struct SecondarySpriteTexture
    {
        public string name;
        public Texture2D texture;
    }

    /// <summary>A sprite's geometry and texture as set by whoever creates it.</summary>
    public sealed class Sprite : Object
    {
        public Vector2[] vertices { get; set; } = Array.Empty<Vector2>();
        public ushort[] triangles { get; set; } = Array.Empty<ushort>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Bounds bounds { get; set; }
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Vector2 pivot { get; set; }
        public float pixelsPerUnit { get; set; } = 100f;
        public SecondarySpriteTexture[] secondaryTextures { get; set; } = Array.Empty<SecondarySpriteTexture>();

        /// <summary>Copies the secondary textures into the array; answers how many were copied.</summary>
        public int GetSecondaryTextures(SecondarySpriteTexture[] secondaryTexture)
        {
            int count = Math.Min(secondaryTexture.Length, secondaryTextures.Length);
            Array.Copy(secondaryTextures, secondaryTexture, count);
            return count;
        }
    }

    public enum LineAlignment
    {
        View = 0,
        TransformZ = 1
    }

    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = Array.Empty<Vector3>();

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        /// <summary>Copies as many positions as both the array and positionCount hold.</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));


        public bool useWorldSpace { get; set; } = true;
        public LineAlignment alignment { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float widthMultiplier { get; set; } = 1f;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public Vector2 textureScale { get; set; } = Vector2.one;
        public bool loop { get; set; }
    }

    public enum TextAnchor
    {
        MiddleCenter = 4
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1
    }

    public class Font : Object
    {
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public enum ScaleMode
    {
        ScaleToFit = 2
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;

        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    /// <summary>Editor scene-view drawing: nothing is shown in a player; the colour is kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    /// <summary>The collider's outline paths as set; nothing collides (physics is the game's ECS).</summary>
    public sealed class PolygonCollider2D : Behaviour
    {
        private Vector2[][] paths = Array.Empty<Vector2[]>();

        public Vector2 offset { get; set; }

        public int pathCount
        {
            get => paths.Length;
            set => Array.Resize(ref paths, Math.Max(0, value));
        }

        public Vector2[] GetPath(int index) => (Vector2[])(paths[index] ?? Array.Empty<Vector2>()).Clone();

        public void SetPath(int index, Vector2[] points) => paths[index] = (Vector2[])points.Clone();
    }
}
