// Stand-in for the Unity engine's player loop and its static services: the frame loop with
// messages found by name (Awake, Start, Update, physics messages, OnAnimatorIK), coroutines and
// Invoke, Instantiate/Destroy, scenes (SceneManager), Time, Input fed by the host program,
// Cursor, Screen, Application, PlayerPrefs kept in a file, and Debug to the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host program's handle on the engine: scenes, frames and input.</summary>
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly HashSet<Object> dying = new HashSet<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static int building;
        static bool buildingPrefab;
        static string sceneToLoad;
        internal static int activeScene = -1;
        public static bool quit;
        /// <summary>Runs after a scene has loaded and woken.</summary>
        public static event Action<string> SceneLoaded;

        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) Kill(g);
            objects.Clear();
            pendingDestroy.Clear();
            dying.Clear();
            scenes.Clear();
            sceneToLoad = null;
            activeScene = -1;
            quit = false;
            Time.time = 0f;
            Input.Clear();
            SceneLoaded = null;
        }

        public static void AddScene(string name, Action build) => scenes.Add((name, build));
        public static IEnumerable<string> SceneNames => scenes.Select(s => s.name);

        /// <summary>Objects made inside are prefabs: never live, only cloned.</summary>
        public static GameObject Prefab(Func<GameObject> make)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            try { return make(); } finally { buildingPrefab = was; }
        }

        internal static void Register(GameObject g)
        {
            if (buildingPrefab) { g.isPrefab = true; return; }
            objects.Add(g);
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed && !g.isPrefab).ToList();

        internal static IEnumerable<Component> LiveComponents(Type type, bool includeInactive) =>
            LiveObjects().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components)
                .Where(c => type.IsInstanceOfType(c) && !c.destroyed && !dying.Contains(c.gameObject));

        public static IEnumerable<T> Find<T>(bool includeInactive = false) where T : Component =>
            LiveComponents(typeof(T), includeInactive).Cast<T>();

        // ---- messages ----

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return methods[(type, name)] = m;
        }

        internal static void Send(Component c, string name, params object[] args)
        {
            if (c.destroyed) return;
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void SendToObject(GameObject g, string name, params object[] args)
        {
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                if (b.isActiveAndEnabled) Send(b, name, args);
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour b && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
        }

        internal static void WakeIfLive(Component c)
        {
            if (building == 0 && !c.gameObject.isPrefab && c.gameObject.activeInHierarchy) Awake(c);
        }

        internal static void WakeHierarchy(GameObject g)
        {
            if (building > 0 || g.isPrefab) return;
            foreach (Transform t in g.transform.Walk().ToList())
                if (t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components.ToList()) Awake(c);
        }

        // ---- scenes ----

        internal static void LoadScene(string name) => sceneToLoad = name;

        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        /// <summary>Loads a scene at once; a script's load waits for the end of the frame.</summary>
        public static void Load(string name)
        {
            int index = SceneIndex(name);
            if (index < 0) { Debug.LogError("Scene '" + name + "' is not in the build"); return; }
            foreach (GameObject g in objects.ToList())
                if (!g.persistent && !g.destroyed && g.transform.parent == null) Kill(g);
            objects.RemoveAll(g => g.destroyed);
            activeScene = index;
            int first = objects.Count;
            building++;
            try { scenes[index].build(); } finally { building--; }
            foreach (GameObject g in objects.Skip(first).ToList())
                if (g.activeInHierarchy)
                    foreach (Component c in g.components.ToList()) Awake(c);
            Debug.Log("Loaded scene " + name);
            SceneLoaded?.Invoke(name);
        }

        // ---- frames ----

        public static void Frame()
        {
            // Unlike Unity, this loop sends no LateUpdate; Unity calls it after Update and
            // coroutines each frame.
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            Physics.Step();

            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour b in live)
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (MonoBehaviour b in live)
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");

            foreach (MonoBehaviour b in LiveBehaviours())
                foreach (MonoBehaviour.Routine r in b.routines.ToList())
                    if (!r.endOfFrame && r.resumeAt <= Time.time) Step(b, r);

            // OnAnimatorIK goes once with layer 0 to the object of every enabled Animator, while
            // Unity sends it for each layer that has IK Pass set.
            foreach (Animator a in LiveComponents(typeof(Animator), false).Cast<Animator>().ToList())
                if (a.enabled) SendToObject(a.gameObject, "OnAnimatorIK", 0);

            foreach (MonoBehaviour b in LiveBehaviours())
                foreach (MonoBehaviour.Routine r in b.routines.ToList())
                    if (r.endOfFrame) Step(b, r);

            EndFrame();
            Input.EndFrame();
        }

        static List<MonoBehaviour> LiveBehaviours() =>
            LiveObjects().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => !b.destroyed).ToList();

        internal static void Step(MonoBehaviour b, MonoBehaviour.Routine r)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy && r.body != null) { b.routines.Remove(r); return; }
            if (r.invokeName != null)
            {
                if (r.repeat < 0) b.routines.Remove(r);
                else r.resumeAt += r.repeat;
                Send(b, r.invokeName);
                return;
            }
            r.endOfFrame = false;
            bool more;
            try { more = r.body.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { b.routines.Remove(r); return; }
            // A yielded Coroutine or IEnumerator is not awaited here: like null, it resumes the
            // routine half a frame's time later, so at the next frame, whereas Unity waits for the
            // nested routine to end.
            object y = r.body.Current;
            if (y is WaitForSeconds w) r.resumeAt = Time.time + w.seconds;
            else if (y is WaitForEndOfFrame) r.endOfFrame = true;
            else r.resumeAt = Time.time + Time.deltaTime / 2f;
        }

        static void EndFrame()
        {
            foreach (var p in pendingDestroy.Where(p => p.at <= Time.time).ToList())
            {
                pendingDestroy.Remove(p);
                Kill(p.obj);
            }
            objects.RemoveAll(g => g.destroyed);
            dying.Clear();
            if (sceneToLoad != null)
            {
                string s = sceneToLoad;
                sceneToLoad = null;
                Load(s);
            }
        }

        // ---- create and destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.destroyed) return;
            pendingDestroy.Add((obj, Time.time + t));
            if (t <= 0f) dying.Add(obj);
        }

        static void Kill(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                // OnDisable is not sent before OnDestroy here, unlike Unity.
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList()) Send(b, "OnDestroy");
                foreach (Transform child in g.transform.children.ToList()) Kill(child.gameObject);
                g.transform.parent?.children.Remove(g.transform);
                foreach (Component c in g.components) c.destroyed = true;
                Physics.Forget(g);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object obj)
        {
            GameObject g = obj is Component c ? c.gameObject : obj as GameObject;
            if (g != null) g.transform.Walk().ToList().ForEach(t => t.gameObject.persistent = true);
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>();
            building++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            finally { building--; }
            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, false);
            else clone.transform.SetParent(null, false);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            WakeHierarchy(clone);
            return original is Component ? (Object)map[original] : clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject g = new GameObject(src.name) { tag = src.tag, layer = src.layer, activeSelfValue = src.activeSelfValue };
            map[src] = g;
            if (src.transform is RectTransform srt) g.AddComponent<RectTransform>().sizeDelta = srt.sizeDelta;
            map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(g.transform, false);
            return g;
        }

        static bool Copied(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
            || t.IsArray && Copied(t.GetElementType())
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Copied(t.GetGenericArguments()[0])
            || t.IsSerializable && !t.IsGenericType && !t.IsArray;

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out object m)) return m;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object o in list) copy.Add(Remap(o, map));
                return copy;
            }
            // A [Serializable] class instance is returned as it is, so the clone shares it with
            // the source, whereas Unity copies such fields by value.
            return v;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field of a copyable type is copied, private non-serialized
                    // ones included, while Unity's Instantiate copies only serialized fields
                    // (public or [SerializeField]).
                    if (f.IsInitOnly || f.Name == "awoken" || f.Name == "started" || !Copied(f.FieldType)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Each frame is a fixed step of one sixtieth of a second, while Unity measures the real
        /// time between frames. There is no timeScale, so scaled and unscaled time are the same.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float unscaledDeltaTime => deltaTime;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 304, LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(),
            queuedDown = new HashSet<KeyCode>(), releaseAfter = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>(), queuedAxes = new Dictionary<string, float>();

        internal static void Clear() { held.Clear(); down.Clear(); queuedDown.Clear(); releaseAfter.Clear(); axes.Clear(); queuedAxes.Clear(); }

        /// <summary>Host program: the key goes down at the next frame; with once, it is up again after it.</summary>
        public static void Press(KeyCode key, bool once)
        {
            queuedDown.Add(key);
            if (once) releaseAfter.Add(key);
        }
        public static void Release(KeyCode key) => held.Remove(key);
        public static void SetAxis(string axis, float value) => queuedAxes[axis] = value;

        internal static void BeginFrame()
        {
            down.Clear();
            foreach (KeyCode k in queuedDown) if (held.Add(k)) down.Add(k);
            queuedDown.Clear();
            axes.Clear();
            foreach (var a in queuedAxes) axes[a.Key] = a.Value;
            queuedAxes.Clear();
        }

        internal static void EndFrame()
        {
            foreach (KeyCode k in releaseAfter) held.Remove(k);
            releaseAfter.Clear();
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// This gives exactly the value the host set for this frame, or 0 otherwise, with none of
        /// the smoothing or input manager axes of Unity.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static bool fullScreen = true;
        /// <summary>
        /// This is always 1920 by 1080, whatever the display, while Unity reports the monitor's
        /// resolution.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class Application
    {
        /// <summary>
        /// The version is fixed here, not read from the project's settings as in Unity.
        /// </summary>
        public static string version = "1.0";
        /// <summary>
        /// This only logs and raises Engine.quit for the host program, while Unity ends the player.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.quit = true;
        }
        /// <summary>
        /// This only logs the address, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Open URL: " + url);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string Path => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ??
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".angels-vs-skeletons-prefs");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != Path)
                {
                    loadedFrom = Path;
                    values = new Dictionary<string, string>();
                    if (File.Exists(Path))
                        foreach (string line in File.ReadAllLines(Path))
                        {
                            int i = line.IndexOf('=');
                            if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                }
                return values;
            }
        }

        /// <summary>
        /// Each set rewrites the whole file at once, while Unity keeps values in memory until
        /// PlayerPrefs.Save or quit, in its own store for each platform.
        /// </summary>
        static void Set(string key, string value)
        {
            Values[key] = value;
            File.WriteAllLines(Path, Values.Select(p => p.Key + "=" + p.Value));
        }

        static string Get(string key) => Values.TryGetValue(key, out string v) ? v : null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static float GetFloat(string key, float defaultValue = 0f) =>
            float.TryParse(Get(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), out int i) ? i : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
    }

    public static class Debug
    {
        public static event Action<string> Logged;
        static void Write(string s)
        {
            Console.WriteLine(s);
            Logged?.Invoke(s);
        }
        public static void Log(object message) => Write(message?.ToString());
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogException(Exception e) => Write("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene
        {
            buildIndex = Engine.activeScene,
            name = Engine.SceneNames.ElementAtOrDefault(Engine.activeScene)
        };
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
