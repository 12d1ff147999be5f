/*
 * Stand-in for the Unity engine, which is not on this machine: only the members that the mod, the
 * game's stand-in types and the example host call. Objects live in one list instead of a scene.
 * OnEnable and OnDisable are sent when a behaviour becomes active in the hierarchy or stops being
 * so, and Frames.Run, the one call Unity does not have, plays a frame: it advances Time, then
 * sends Start to new behaviours, Update and LateUpdate to every active one. An exception thrown by
 * a message is printed and the frame goes on, as Unity logs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);

        /// <summary>
        /// Copies the object and its components under the parent; the copies' behaviours start
        /// fresh and are enabled there. Children are not copied.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent) => original.CopyUnder(parent);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// A RectTransform in the list takes the place of the plain Transform.
        /// </summary>
        public GameObject(string name, params Type[] components)
            : this(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform), name)
        {
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) Attach(type);
            transform.Refresh();
        }

        private GameObject(Type transformType, string name)
        {
            this.name = name;
            transform = (Transform)Attach(transformType);
            All.Add(this);
        }

        internal GameObject CopyUnder(Transform parent)
        {
            GameObject copy = new GameObject(transform.GetType(), name) { activeSelf = activeSelf };
            foreach (Component component in components.Where(c => c != transform)) copy.Attach(component.Copy());
            copy.transform.SetParent(parent, false);
            return copy;
        }

        internal Component Attach(Type type) => Attach((Component)Activator.CreateInstance(type));

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Attach(typeof(T));
            transform.Refresh();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            activeSelf = value;
            transform.Refresh();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position;

        /// <summary>
        /// Positions are kept as they are given, so worldPositionStays changes nothing here.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parent) parent.children.Remove(this);
            parent = newParent;
            if (newParent) newParent.children.Add(this);
            Refresh();
        }

        /// <summary>
        /// Finds a direct child by name.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);

        internal void Refresh()
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList()) behaviour.Refresh();
            foreach (Transform child in children.ToList()) child.Refresh();
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal bool live, started;

        internal override Component Copy()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy.live = copy.started = false;
            return copy;
        }

        internal void Refresh()
        {
            if (live == gameObject.activeInHierarchy) return;
            live = !live;
            Send(live ? "OnEnable" : "OnDisable");
        }

        internal void Send(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                    ?.Invoke(this, null);
            }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }
    }

    public static class Frames
    {
        public static void Run(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> behaviours = GameObject.All.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.live).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour behaviour in behaviours.Where(b => b.live)) behaviour.Send(message);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            GameObject.All.SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float sqrMagnitude => x * x + y * y;
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum TextureFormat { RGBA32 }

    public enum FilterMode { Bilinear, Point }

    public sealed class Texture2D : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
        internal byte[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Decodes the image into the texture and resizes it to fit; false when the bytes do not
        /// decode, leaving the texture as it was.
        /// </summary>
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            texture.width = image.Width;
            texture.height = image.Height;
            texture.pixels = image.Data;
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public sealed class CanvasRenderer : Component { }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public bool preserveAspect;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }
}
