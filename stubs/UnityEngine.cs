// Stand-in for the Unity engine, the host of the game's scripts; it is not rebuilt. It holds only
// the members that src/ calls, plus what the host's part needs to run them as Unity does: Host
// (scene registry, frame loop, touches), AddComponent, SetActive, FindObjectsOfType,
// CircleCollider2D.radius, TouchPhase.Stationary and Random.InitState.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661
namespace UnityEngine
{
    public class Object
    {
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        internal virtual bool alive { get { return true; } }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || !a.alive, bNull = (object)b == null || !b.alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>
        /// Unlike Unity, the clone here is active even when the original is not, and the original's
        /// children are not cloned; only public instance fields are copied, and the rotation is
        /// ignored.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            Dictionary<object, object> map = new Dictionary<object, object> { [original] = clone, [original.transform] = clone.transform };
            foreach (Component c in original.components)
            {
                map[c] = clone.Attach(c.GetType());
            }
            foreach (Component c in original.components)
            {
                foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object v = f.GetValue(c);
                    f.SetValue(map[c], v != null && map.ContainsKey(v) ? map[v] : v);
                }
            }
            clone.transform.position = position;
            clone.transform.localScale = original.transform.localScale;
            clone.transform.parent = parent;
            clone.Wake();
            return clone;
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return Instantiate(original, original.transform.position, Quaternion.identity, parent);
        }

        /// <summary>
        /// Here the object counts as destroyed, and equal to null, at once, while Unity waits until
        /// the end of the frame; passing a component throws here, where Unity removes just that
        /// component.
        /// </summary>
        public static void Destroy(Object obj) { ((GameObject)obj).destroyed = true; }

        public static void DestroyImmediate(Object obj) { Destroy(obj); }

        public static void DontDestroyOnLoad(Object target) { ((GameObject)target).kept = true; }

        // Components of T on live, active objects.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.alive && g.active).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool destroyed, kept;

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        internal override bool alive { get { return !destroyed && ((object)transform.parent == null || transform.parent.gameObject.alive); } }
        internal bool active { get { return activeSelf && ((object)transform.parent == null || transform.parent.gameObject.active); } }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Attach(typeof(T));
            if (activeSelf)
            {
                Wake();
            }
            return c;
        }

        /// <summary>
        /// Only Awake runs on activation here; Unity also calls OnEnable, and OnDisable on
        /// deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
            {
                Wake();
            }
        }

        internal Component Attach(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        internal void Wake()
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToArray())
            {
                b.awoken = true;
                b.Call("Awake");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        internal override bool alive { get { return gameObject.alive; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal Transform parent;
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float resume;
        }

        static List<Routine> routines = new List<Routine>();
        internal bool awoken, started;

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }

        public static void print(object message) { Console.WriteLine(message); }

        // Runs the named IEnumerator method up to its first yield, then a step a frame (Host.Frame).
        public void StartCoroutine(string methodName, object value)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Routine r = new Routine { owner = this, steps = (IEnumerator)m.Invoke(this, new[] { value }) };
            routines.Add(r);
            Step(r);
        }

        static void Step(Routine r)
        {
            if (!r.steps.MoveNext())
            {
                routines.Remove(r);
                return;
            }
            WaitForSeconds wait = r.steps.Current as WaitForSeconds;
            r.resume = Time.time + (wait == null ? 0 : wait.seconds);
        }

        internal static void StepAll()
        {
            // Coroutines stop here only when their owner is destroyed; Unity also stops them when
            // the object is deactivated.
            routines.RemoveAll(r => !r.owner.alive);
            foreach (Routine r in routines.Where(r => Time.time > r.resume).ToArray())
            {
                Step(r);
            }
        }

        internal static void StopAll() { routines.Clear(); }
    }

    // The host's part: the scenes it can load, and the frames it runs.
    public static class Host
    {
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        // One frame: time moves on, Start once, Update on every live behaviour, then the coroutines.
        public static void Frame(params Touch[] touches)
        {
            Input.touches = touches;
            Time.time += Time.deltaTime;
            GameObject.all.RemoveAll(g => !g.alive);
            MonoBehaviour[] live = Object.FindObjectsOfType<MonoBehaviour>();
            // Start and Update run here whatever a behaviour's enabled flag says; Unity calls
            // neither on a disabled behaviour.
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in live.Where(b => b.alive && b.gameObject.active))
            {
                b.Call("Update");
            }
            MonoBehaviour.StepAll();
            Input.touches = new Touch[0];
        }

        // Takes every object out, kept ones too, as when the player quits.
        public static void Clear()
        {
            foreach (GameObject g in GameObject.all)
            {
                g.destroyed = true;
            }
            GameObject.all.Clear();
            MonoBehaviour.StopAll();
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public Vector2 normalized { get { return magnitude > 1e-5f ? this * (1 / magnitude) : zero; } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(float d, Vector2 a) { return new Vector2(d * a.x, d * a.y); }
        public static Vector2 operator *(Vector2 a, float d) { return d * a; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black { get { return new Color(0, 0, 0, 1); } }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// The seed feeds System.Random, so a given seed yields other numbers than it does in
        /// Unity.
        /// </summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }

        // The upper bound is left out.
        public static int Range(int min, int max) { return rng.Next(min, max); }

        // The upper bound is taken in.
        public static float Range(float min, float max) { return min + (max - min) * (float)(rng.Next() / (double)(int.MaxValue - 1)); }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// The frame time is fixed here, while Unity's varies with each real frame.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
    }

    public enum TouchPhase { Began, Stationary, Ended }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        internal static Touch[] touches = new Touch[0];

        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    // Touches come in world units, so a screen point is its world point.
    public class Camera
    {
        public static Camera main = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public struct RaycastHit2D
    {
        public Transform transform;

        public static implicit operator bool(RaycastHit2D hit) { return hit.transform != null; }
    }

    public class CircleCollider2D : Component
    {
        public float radius = 0.5f;

        internal bool Meets(Vector2 a, Vector2 b)
        {
            Vector2 c = transform.position, d = b - a;
            float len2 = d.x * d.x + d.y * d.y;
            float t = len2 > 0 ? Math.Clamp(((c.x - a.x) * d.x + (c.y - a.y) * d.y) / len2, 0, 1) : 0;
            return (a + t * d - c).magnitude <= radius * Mathf.Max(transform.localScale.x, transform.localScale.y);
        }
    }

    public static class Physics2D
    {
        // Only the point test (direction zero) is used: the collider whose circle holds the point.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return LinecastAll(origin, origin).FirstOrDefault();
        }

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end)
        {
            // Hits come in object creation order here; Unity sorts them by distance.
            return Object.FindObjectsOfType<CircleCollider2D>().Where(c => c.Meets(start, end)).Select(c => new RaycastHit2D { transform = c.transform }).ToArray();
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color;
    }

    public class LineRenderer : Component
    {
        internal Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class DistanceJoint2D : Component
    {
        public float distance;
    }

    public class AudioClip : Object { }

    // The sound device is not rebuilt: a clip played is its name on a line of standard output.
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) { Console.WriteLine(clip.name); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Every object not kept with DontDestroyOnLoad goes; then the host builds the scene.
        public static void LoadScene(string sceneName)
        {
            // Here the old scene goes and the new one is built during the call; Unity finishes the
            // load in the next frame.
            foreach (GameObject g in GameObject.all.Where(g => !g.kept))
            {
                g.destroyed = true;
            }
            GameObject.all.RemoveAll(g => !g.alive);
            Host.scenes[sceneName]();
        }
    }
}
