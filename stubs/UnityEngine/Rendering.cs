// Stand-in for the Unity engine: cameras with real projection maths, and plain rendering (materials
// keep what is set on them, textures have sizes but no pixels, Blit draws nothing). Once a frame each
// enabled camera calls OnRenderImage on its enabled components, so image effects run their code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        Matrix4x4? _projection;

        public Camera()
        {
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            cullingMask = -1;
            backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        }

        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; }
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Always the screen's width over height and read-only, whereas Unity lets a camera's
        /// aspect be set.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The enabled camera whose object is tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }

        public Matrix4x4 projectionMatrix
        {
            get { return _projection ?? Perspective(); }
            set { _projection = value; }
        }

        public void ResetProjectionMatrix() { _projection = null; }

        Matrix4x4 Perspective()
        {
            float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float n = nearClipPlane, far = farClipPlane;
            return new Matrix4x4
            {
                m00 = f / aspect,
                m11 = f,
                m22 = -(far + n) / (far - n),
                m23 = -2f * far * n / (far - n),
                m32 = -1f
            };
        }

        /// <summary>The projection with its near plane replaced by the given camera-space plane.</summary>
        public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane)
        {
            Matrix4x4 m = projectionMatrix;
            Matrix4x4 inverse = Matrix4x4.Inverse(m);
            var q = inverse * new Vector4(Math.Sign(clipPlane.x), Math.Sign(clipPlane.y), 1f, 1f);
            Vector4 c = clipPlane * (2f / Vector4.Dot(clipPlane, q));
            m.m20 = c.x - m.m30;
            m.m21 = c.y - m.m31;
            m.m22 = c.z - m.m32;
            m.m23 = c.w - m.m33;
            return m;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float x = local.x * f / aspect / local.z, y = local.y * f / local.z;
            return new Vector3((x + 1f) / 2f * Screen.width, (y + 1f) / 2f * Screen.height, local.z);
        }

        internal static void RenderAll()
        {
            foreach (Camera camera in Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray())
            {
                var source = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
                foreach (MonoBehaviour effect in camera.gameObject._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!effect._destroyed && effect.enabled && effect._started)
                    {
                        System.Reflection.MethodInfo method = Host.FindMethod(effect.GetType(), "OnRenderImage", 2);
                        if (method != null)
                        {
                            Host.Invoke(effect, method, new object[] { source, camera.targetTexture });
                        }
                    }
                }
            }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always true here, whereas Unity reports whether the shader can run on the current
        /// hardware.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Any name gives a new shader here, whereas Unity returns null when no shader of that name
        /// exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>Keeps the values set on it.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// The shader is ignored here, whereas Unity builds the material from it.
        /// </summary>
        public Material(Shader shader) { }

        public void SetColor(string name, Color value) { _values[name] = value; }
        public void SetFloat(string name, float value) { _values[name] = value; }
        public void SetVector(string name, Vector4 value) { _values[name] = value; }
        public void SetTexture(string name, Texture value) { _values[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public float GetFloat(string name) { return Get<float>(name); }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public Texture GetTexture(string name) { return Get<Texture>(name); }

        T Get<T>(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) ? (T)value : default(T);
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        static int _temporaries;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            antiAliasing = 1;
        }

        public RenderTextureFormat format { get; private set; }
        public int antiAliasing { get; set; }

        /// <summary>How many temporaries are held and not yet released.</summary>
        public static int TemporaryCount { get { return _temporaries; } }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            _temporaries++;
            return new RenderTexture(width, height, depthBuffer, format);
        }

        /// <summary>
        /// Only lowers the count and ignores the texture, whereas Unity returns the texture to its
        /// pool for reuse.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { _temporaries--; }
    }

    /// <summary>Draws nothing.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Ignores all its arguments and gives an empty sprite, whereas Unity builds the sprite
        /// from the texture region.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    /// <summary>Keeps its arrays.</summary>
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }

        public void MarkDynamic() { }
        public void Optimize() { }
        /// <summary>
        /// Computes nothing here, whereas Unity fills the mesh's normals from its triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        bool _enabled = true;
        Material _material;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public Material material
        {
            get { return _material ?? (_material = new Material(Shader.Find("Diffuse"))); }
            set { _material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Draws nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
