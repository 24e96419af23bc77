// Plain stand-in for the Unity engine (UnityEngine and UnityEngine.UI), which no registry serves:
// it holds the values that src/ and NativeMesh set and does no rendering. Camera.Render,
// Texture2D.ReadPixels and Apply do nothing; a texture keeps only its size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad * 0.5f;
            float length = MathF.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            float s = length > 0 ? MathF.Sin(half) / length : 0;
            return new Quaternion { x = axis.x * s, y = axis.y * s, z = axis.z * s, w = MathF.Cos(half) };
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color magenta => new Color(1, 0, 1);
        public static Color blue => new Color(0, 0, 1);
        public static Color yellow => new Color(1, 1, 0);
        public static Color cyan => new Color(0, 1, 1);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = MathF.Max(0, MathF.Min(1, t));
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>Destroys a game object with its children, so GameObject.Find no longer sees them.</summary>
        public static void Destroy(Object obj)
        {
            // Unity delays destruction until the end of the frame and also destroys components and
            // assets. Here only game objects are handled, and they leave the Find list at once.
            if (obj is GameObject gameObject)
            {
                gameObject.DestroyWithChildren();
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Mesh : Object
    {
        public Rendering.IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Color[] colors { get; set; } = Array.Empty<Color>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector4[] uv { get; private set; } = Array.Empty<Vector4>();
        public int vertexCount => vertices.Length;

        /// <summary>
        /// The channel is ignored and each call replaces the last, whereas Unity keeps a separate
        /// UV set for each channel.
        /// </summary>
        public void SetUVs(int channel, Vector4[] uvs) => uv = uvs;

        /// <summary>
        /// Does nothing here, whereas Unity recomputes the mesh bounds from its vertices.
        /// </summary>
        public void RecalculateBounds()
        {
        }
    }

    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Object
    {
        public static RenderTexture active { get; set; }
        public int width { get; }
        public int height { get; }

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// Only the rect is kept; the texture and pivot are dropped, unlike Unity, whose sprite
        /// refers to both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> _live = new();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, where Unity gives a new object a plain
            // Transform. Image.rectTransform relies on this cast.
            transform = new RectTransform { gameObject = this };
            lock (_live)
            {
                _live.Add(this);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // The component is not recorded on the object, so nothing can look it up again; Unity
            // attaches it, so GetComponent finds it.
            return new T { gameObject = this };
        }

        public static GameObject Find(string name)
        {
            lock (_live)
            {
                // Matches the exact name of any live object. Unity returns only active objects and
                // reads a name with slashes as a path through the hierarchy.
                return _live.Find(x => x.name == name);
            }
        }

        internal void DestroyWithChildren()
        {
            foreach (var child in transform.children.ToArray())
            {
                child.gameObject.DestroyWithChildren();
            }
            lock (_live)
            {
                _live.Remove(this);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = new Quaternion { w = 1 };

        /// <summary>
        /// Only the child lists change. By default, Unity also adjusts the local values so that the
        /// world position stays put.
        /// </summary>
        public void SetParent(Transform parent)
        {
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    public class Camera : Component
    {
        public bool orthographic { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        public float nearClipPlane { get; set; }

        public void Render()
        {
        }
    }

    public class Canvas : Component
    {
        public RenderMode renderMode { get; set; }
        public float planeDistance { get; set; }
        public Camera worldCamera { get; set; }

        /// <summary>The size of the camera's target texture, as a screen-space camera canvas has.</summary>
        public Rect pixelRect
        {
            get
            {
                var target = worldCamera?.targetTexture;
                return target == null ? default : new Rect(0, 0, target.width, target.height);
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;

        public void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
    }
}
