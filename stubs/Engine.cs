// Stand-in for the game engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): only the
// members that the game's scripts call, plus EngineLoop, the stand-in's own frame runner. There is no
// rendering and no sound here: a flag or a log line stands for them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object o)
        {
            if (!ReferenceEquals(o, null))
            {
                EngineLoop.doomed.Add(o);
            }
        }

        /// <summary>
        /// Casts to GameObject, so passing a component here throws. Unity instead keeps that
        /// component's GameObject across loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            ((GameObject)o).kept = true;
        }

        // Copies the original's components (not its children) onto a new object under the parent.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.activeSelf = original.activeSelf;
            copy.transform.parent = parent;
            foreach (Component c in original.components.Skip(1))
            {
                Component clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour m)
                {
                    m.started = false;
                }
                copy.components.Add(clone);
                EngineLoop.Added(clone);
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        internal bool kept;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            EngineLoop.Objects.Add(this);
        }

        // A child of an inactive object is inactive.
        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only sets the flag. Unlike Unity, neither OnEnable nor OnDisable is called.
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            EngineLoop.Added(c);
            return c;
        }

        public static GameObject Find(string name)
        {
            return EngineLoop.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Runs the routine up to its first yield at once.
        public void StartCoroutine(IEnumerator routine)
        {
            EngineLoop.Step(new EngineLoop.Routine { owner = this, body = routine });
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 forward
        {
            // Always the world z axis, whatever the object's rotation. Unity gives the rotated
            // forward direction.
            get { return new Vector3(0, 0, 1); }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // Walks a copy, so that the children may be destroyed or moved meanwhile.
        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Atan(float f)
        {
            return (float)Math.Atan(f);
        }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        // The maximum is excluded.
        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1, 1, 1, 1); }
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    // A simulated clock: it moves only when EngineLoop runs frames.
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 1/60 second here. In Unity, deltaTime is the measured time of
        /// the last frame.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 60;
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Stays true until Stop is called. Unity sets isPlaying to false when a clip that does
            // not loop reaches its end.
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Only logs, and no pixels are copied into the texture. Unity reads them from the
            // screen.
            Debug.Log("ReadPixels " + source.width + "x" + source.height);
        }

        /// <summary>
        /// Empty here. Unity uploads the changed pixels.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes whatever the display, unlike Unity, which reports the real screen.
        /// </summary>
        public static int width { get; } = 1080;
        public static int height { get; } = 1920;
    }

    // The ints are kept in a file in persistentDataPath, so a setting survives a restart.
    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;
        static string loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
        }

        static Dictionary<string, int> Values
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                        : new Dictionary<string, int>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return Values.TryGetValue(key, out int value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            // Kept only in memory until Save. Unity also writes PlayerPrefs when the application
            // quits, but Quit here does not.
            Values[key] = value;
        }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, IPhonePlayer }

    public static class Application
    {
        // Set by the start or a test.
        public static string persistentDataPath;

        public static RuntimePlatform platform
        {
            get
            {
                // Never IPhonePlayer: always the desktop player of the host system, unlike Unity,
                // which reports the platform the build runs on.
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
                    : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static void Quit()
        {
            EngineLoop.quit = true;
        }
    }

    public static class SystemInfo
    {
        // This machine's memory in megabytes.
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); }
        }
    }

    public enum KeyCode { None, Escape }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return key == EngineLoop.keyDown;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    // The stand-in's own frame runner, in the order of the engine's player loop.
    public static class EngineLoop
    {
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static bool quit;
        public static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static KeyCode keyDown;
        internal static string pendingScene;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        // The frame now running, or the next one between frames.
        static int frame;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int readyFrame;
            public float wakeAt;
            public bool endOfFrame;
        }

        // Drops every object, those kept across loads too: a fresh start of the program.
        public static void Reset()
        {
            foreach (GameObject o in Objects.ToArray())
            {
                Kill(o);
            }
            routines.Clear();
            doomed.Clear();
            pendingScene = null;
            keyDown = KeyCode.None;
            quit = false;
        }

        public static void PressKey(KeyCode key)
        {
            keyDown = key;
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds && !quit; t += Time.deltaTime)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            if (pendingScene != null)
            {
                Load(pendingScene);
            }
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (!m.started && Live(m))
                {
                    m.started = true;
                    Call(m, "Start");
                }
            }
            // Only Start, Update and OnGUI are called, with OnGUI once a frame. Unlike Unity,
            // FixedUpdate, LateUpdate, OnEnable, OnDisable and OnDestroy never run here.
            CallStarted("Update");
            Resume(false);
            CallStarted("OnGUI");
            Resume(true);
            keyDown = KeyCode.None;
            foreach (Object o in doomed.ToArray())
            {
                Kill(o);
            }
            doomed.Clear();
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            frame++;
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour m)
            {
                behaviours.Add(m);
                // Awake runs as soon as a script is added, even on an inactive object. Unity waits
                // until the object is first active.
                Call(m, "Awake");
            }
        }

        internal static void Step(Routine r)
        {
            if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy || !r.body.MoveNext())
            {
                return;
            }
            r.endOfFrame = r.body.Current is WaitForEndOfFrame;
            // Any other yielded value, a nested IEnumerator included, only waits one frame. Unity
            // runs a yielded IEnumerator to its end first.
            r.readyFrame = r.endOfFrame ? frame : frame + 1;
            r.wakeAt = Time.time + (r.body.Current is WaitForSeconds w ? w.seconds : 0);
            routines.Add(r);
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Routine r in routines.ToArray())
            {
                if (r.endOfFrame == endOfFrame && r.readyFrame <= frame && r.wakeAt <= Time.time)
                {
                    routines.Remove(r);
                    Step(r);
                }
            }
        }

        static void Load(string scene)
        {
            pendingScene = null;
            foreach (GameObject o in Objects.ToArray())
            {
                if (o.transform.parent == null && !o.kept)
                {
                    Kill(o);
                }
            }
            Time.timeSinceLevelLoad = 0;
            Scenes[scene]();
        }

        static void Kill(Object o)
        {
            o.destroyed = true;
            if (o is GameObject g)
            {
                Objects.Remove(g);
                foreach (Transform child in g.transform)
                {
                    Kill(child.gameObject);
                }
                g.transform.parent = null;
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                    behaviours.Remove(c as MonoBehaviour);
                }
            }
        }

        static bool Live(MonoBehaviour m)
        {
            return m.enabled && !m.destroyed && m.gameObject.activeInHierarchy && !doomed.Contains(m.gameObject);
        }

        static void CallStarted(string method)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
            {
                if (m.started && Live(m))
                {
                    Call(m, method);
                }
            }
        }

        static void Call(MonoBehaviour m, string method)
        {
            MethodInfo info = m.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null && info.GetParameters().Length == 0)
            {
                ((Action)Delegate.CreateDelegate(typeof(Action), m, info))();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    /// <summary>
    /// Has no onClick event and no interactable flag, unlike Unity's Button. Only the inherited
    /// enabled flag exists.
    /// </summary>
    public class Button : Behaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Builds the scene that the start registered under this name, at the next frame.
        public static void LoadScene(string sceneName)
        {
            // A name not registered in Scenes throws at the next frame. Unity logs an error and
            // loads nothing.
            EngineLoop.pendingScene = sceneName;
        }
    }
}
