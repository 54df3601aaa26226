// Stand-in for the Unity engine's object model, values and frame loop: a plain, headless
// replacement written from the plugin's calls. It renders nothing and simulates no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private static int nextId;
        private int id = ++nextId;
        internal bool destroyed;
        public string name = "";

        public int GetInstanceID() { return id; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return id; }

        /// <summary>
        /// Destruction is immediate here: children, the object list and OnDestroy are handled at
        /// once. Unity instead defers Destroy to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
                go.transform.SetParent(null, false);
                GameObject.all.Remove(go);
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour behaviour) behaviour.Call("OnDestroy");
                    c.destroyed = true;
                }
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour) behaviour.Call("OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        /// <summary>Active scene objects only: prefabs sit under an inactive holder.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.all)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            // Clones get no Awake call here, unlike Unity, which runs Awake on the components of
            // an instantiated active object.
            GameObject copy = CloneTree(original as GameObject, map);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            foreach (Object clone in map.Values) Remap(clone, map);
            return copy as T;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original, null);
            Transform t = (copy as GameObject).transform;
            t.localPosition = position;
            t.localRotation = rotation;
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = (GameObject)source.Copy(map);
            copy.components = new List<Component>();
            foreach (Component c in source.components)
            {
                Component clone = (Component)c.Copy(map);
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = null;
            GameObject.all.Add(copy);
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private Object Copy(Dictionary<Object, Object> map)
        {
            Object copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            map[this] = copy;
            return copy;
        }

        /// <summary>References into the cloned hierarchy are pointed at their copies, as Unity does.</summary>
        private static void Remap(Object clone, Dictionary<Object, Object> map)
        {
            for (Type type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Object value = field.GetValue(clone) as Object;
                    Object target;
                    if ((object)value != null && map.TryGetValue(value, out target)) field.SetValue(clone, target);
                }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            all.Add(this);
            Transform transform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (Type type in types) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>
        /// Only the flag changes: no OnEnable, OnDisable or first-time Awake runs, as Unity would
        /// do on activation.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            // Awake runs at once even when the object is inactive, whereas Unity waits until the
            // object first becomes active.
            if (component is MonoBehaviour behaviour) behaviour.Call("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) if (c is T t) found.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner.transform; } }
        public new string name { get { return owner.name; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    /// <summary>Rotation is not applied: points move by position and scale alone.</summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        private Vector3 local;
        public Quaternion localRotation;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } }
        public virtual Vector3 localPosition { get { return local; } set { local = value; } }
        public Vector3 position { get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); } }
        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        /// <summary>
        /// worldPositionStays is ignored and the local position is always kept. Unity, given true,
        /// would change the local position to keep the world position.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = value;
            if (value != null) value.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + Vector3.Scale(localScale, point);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 offset = inParent - localPosition;
            return new Vector3(offset.x / localScale.x, offset.y / localScale.y, offset.z / localScale.z);
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }
    }

    public class MonoBehaviour : Component
    {
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal void Call(string message)
        {
            string key = GetType().FullName + "." + message;
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
                methods[key] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null) method.Invoke(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            coroutine.Advance();
            if (!coroutine.done) Frames.running.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null) coroutine.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;

        /// <summary>Runs to the next yield; every yield waits one frame.</summary>
        internal void Advance()
        {
            // Only the owner's destruction ends a coroutine here. Unity also stops coroutines when
            // their GameObject is deactivated.
            if (!done && (owner.destroyed || !routine.MoveNext())) done = true;
        }
    }

    /// <summary>The stand-in's frame loop: one Step is one frame.</summary>
    public static class Frames
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        public static void Step()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Time.unscaledTime += Time.deltaTime;
            // Update is called on every active MonoBehaviour, because this stub has no enabled
            // flag to skip by, unlike Unity.
            foreach (GameObject go in GameObject.all.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour behaviour && !behaviour.destroyed) behaviour.Call("Update");
            foreach (Coroutine coroutine in running.ToArray()) coroutine.Advance();
            running.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.1 s, so ten Steps advance time by one second, whereas Unity measures
        /// deltaTime anew each frame.
        /// </summary>
        public const float deltaTime = 0.1f;
        public static int frameCount;
        public static float time;
        public static float unscaledTime;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static int RoundToInt(float value) { return (int)Math.Round(value); }
        public static int FloorToInt(float value) { return (int)Math.Floor(value); }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public float sqrMagnitude { get { return x * x + y * y; } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
        public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    /// <summary>Rotation is not applied in this world, so every rotation is the same value.</summary>
    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
        public static Quaternion Euler(float x, float y, float z) { return identity; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
    }

    public struct Bounds
    {
        public Vector3 min, max;

        public Vector3 center { get { return (min + max) * 0.5f; } }
        public Vector3 extents { get { return (max - min) * 0.5f; } }

        public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class ColorUtility
    {
        /// <summary>Reads "#RRGGBB" and "#RRGGBBAA"; anything else is refused.</summary>
        public static bool TryParseHtmlString(string text, out Color color)
        {
            color = Color.clear;
            uint value;
            // Unity's parser also accepts the short #RGB and #RGBA forms and colour names such as
            // red; this one refuses them.
            if (text == null || !text.StartsWith("#") || (text.Length != 7 && text.Length != 9) ||
                !uint.TryParse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value)) return false;
            if (text.Length == 7) value = (value << 8) | 0xFF;
            color = new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }
    }
}
