// Stand-in for the Unity engine (headless, not Unity): the player loop. Engine is the host's side:
// the player registers scene builders, sets the input state and steps frames; the rest is Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<(string name, bool additive, AsyncOperation op)> sceneLoads = new List<(string, bool, AsyncOperation)>();
        static readonly List<Action> endOfFrame = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static List<GameObject> loading;
        static int cloning;
        static bool inEndOfFrame;

        internal static float time, deltaTime, unscaledTime, fixedTime;
        internal static int frameCount;
        internal static bool inFixed;

        // input state the host sets between frames
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), prevKeys = new HashSet<KeyCode>();
        internal static readonly bool[] mouse = new bool[3], prevMouse = new bool[3];
        internal static Vector3 mousePosition, prevMousePosition;
        internal static Vector2 scroll;
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static GameObject hoveredUI;
        static GameObject mouseDownHit, lastHover;

        internal static readonly List<string> gui = new List<string>();
        public static IReadOnlyList<string> GuiTexts { get; private set; } = new string[0];
        // the texture Cursor.SetCursor set last; null is the system cursor
        public static Texture2D CursorTexture { get; internal set; }
        public static string DataPath { get; set; } = "Assets";
        public static bool QuitRequested { get; internal set; }

        #region host API
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void LoadScene(string name)
        {
            LoadNow(name, false);
            RunStarts();
        }

        // a template outside the scene, for Instantiate
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.isAssetRoot = true;
            return go;
        }

        // a ScriptableObject whose fields are set before its OnEnable runs
        public static T Asset<T>(Action<T> init = null) where T : Object
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            init?.Invoke(asset);
            if (asset is ScriptableObject)
            {
                Send(asset, "Awake");
                Send(asset, "OnEnable");
            }
            return asset;
        }

        public static void SetLayer(int index, string name) => LayerMask.names[index] = name;
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
        public static void SetMouseButton(int button, bool down) => mouse[button] = down;
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void Scroll(float delta) => scroll = new Vector2(0, delta);
        public static void SetAxis(string name, float value) => axes[name] = value;

        // the pointer enters or leaves a UI element; like Unity's, the event reaches the element and its parents
        public static void PointerEnter(GameObject ui)
        {
            hoveredUI = ui;
            for (var t = ui.transform; t != null; t = t.parent)
                foreach (var h in t.GetComponents<EventSystems.IPointerEnterHandler>()) Guard(() => h.OnPointerEnter(new EventSystems.PointerEventData()));
        }
        public static void PointerExit(GameObject ui)
        {
            if (hoveredUI == ui) hoveredUI = null;
            for (var t = ui.transform; t != null; t = t.parent)
                foreach (var h in t.GetComponents<EventSystems.IPointerExitHandler>()) Guard(() => h.OnPointerExit(new EventSystems.PointerEventData()));
        }

        // one frame of the player loop
        public static void Step(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
            unscaledTime += dt;
            RunStarts();
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                inFixed = true;
                Call("FixedUpdate");
                Physics.Triggers();
                inFixed = false;
            }
            SendMouseEvents();
            Call("Update");
            ResumeCoroutines(false);
            Call("LateUpdate");
            // what Update and LateUpdate destroyed is gone before rendering and end-of-frame coroutines
            ProcessDestroy();
            foreach (var cam in Object.FindObjectsOfType<Camera>())
                if (cam.enabled) cam.PostRender();
            gui.Clear();
            Call("OnGUI");
            GuiTexts = gui.ToArray();
            inEndOfFrame = true;
            ResumeCoroutines(true);
            inEndOfFrame = false;
            var actions = endOfFrame.ToArray();
            endOfFrame.Clear();
            foreach (var a in actions) Guard(a);
            ProcessDestroy();
            var loads = sceneLoads.ToArray();
            sceneLoads.Clear();
            foreach (var (name, additive, op) in loads)
            {
                LoadNow(name, additive);
                if (op != null) op.done = true;
            }
            prevKeys.Clear();
            prevKeys.UnionWith(keys);
            Array.Copy(mouse, prevMouse, mouse.Length);
            prevMousePosition = mousePosition;
            scroll = Vector2.zero;
        }

        // OnApplicationQuit, then the whole scene goes
        public static void Quit()
        {
            Call("OnApplicationQuit");
            DestroyAll();
            QuitRequested = true;
        }

        // a fresh engine: the scene is destroyed and time, input and queues start over
        public static void Reset()
        {
            DestroyAll();
            startQueue.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            sceneLoads.Clear();
            endOfFrame.Clear();
            keys.Clear();
            prevKeys.Clear();
            axes.Clear();
            Array.Clear(mouse);
            Array.Clear(prevMouse);
            mousePosition = prevMousePosition = Vector3.zero;
            hoveredUI = mouseDownHit = lastHover = null;
            time = unscaledTime = fixedTime = deltaTime = 0;
            frameCount = 0;
            QuitRequested = false;
            Camera.onPostRender = null;
            CursorTexture = null;
        }
        #endregion

        #region lifecycle
        internal static IEnumerable<GameObject> ActiveObjects() => objects.Where(g => g.Live).ToArray();

        internal static void Created(GameObject go)
        {
            objects.Add(go);
            loading?.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour b) behaviours.Add(b);
            if (loading == null && cloning == 0 && c.gameObject.Live) Wake(c);
        }

        static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b.destroyed) return;
            if (!b.awoken && b.gameObject.Live)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.enableCalled && b.gameObject.Live)
            {
                b.enableCalled = true;
                Send(b, "OnEnable");
            }
            if (!b.started && !startQueue.Contains(b)) startQueue.Add(b);
        }

        static void Wake(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Wake(c);
        }

        static void Sleep(GameObject g)
        {
            foreach (var b in g.components.OfType<MonoBehaviour>().ToArray())
            {
                coroutines.RemoveAll(c => c.owner == b);
                if (!b.enableCalled) continue;
                b.enableCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool before)
        {
            if (loading != null || cloning > 0 || go.Live == before) return;
            foreach (var g in go.Descendants().ToArray())
            {
                if (before) Sleep(g);
                else if (g.Live) Wake(g);
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || !b.awoken || loading != null || !b.gameObject.Live) return;
            if (b.enabled) Wake(b);
            else if (b.enableCalled)
            {
                b.enableCalled = false;
                Send(b, "OnDisable");
            }
        }

        static void RunStarts()
        {
            bool progress = true;
            while (progress)
            {
                progress = false;
                foreach (var b in startQueue.ToArray())
                {
                    if (b.destroyed) startQueue.Remove(b);
                    else if (b.enabled && b.gameObject.Live)
                    {
                        startQueue.Remove(b);
                        b.started = true;
                        progress = true;
                        Send(b, "Start");
                    }
                }
            }
        }

        static void Call(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && b.enabled && !b.destroyed && b.gameObject.Live) Send(b, message);
        }

        internal static void SendMessage(GameObject go, string message, params object[] args)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (b.awoken && b.enabled && !b.destroyed) Send(b, message, args);
        }

        // messages are found on the type and its base types at any access level
        static void Send(Object target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                // a message that returns IEnumerator runs as a coroutine
                if (method.Invoke(target, args) is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void AtEndOfFrame(Action action) => endOfFrame.Add(action);
        #endregion

        #region destruction and scenes
        internal static void Destroy(Object o)
        {
            if (!(o is null) && !o.destroyed && !destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        static void ProcessDestroy()
        {
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var all = go.Descendants().ToArray();
                foreach (var g in all) if (g.Live) Sleep(g);
                foreach (var b in all.SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.awoken).ToArray()) Send(b, "OnDestroy");
                foreach (var g in all)
                {
                    foreach (var c in g.components) c.destroyed = true;
                    behaviours.RemoveAll(b => b.holder == g);
                    objects.Remove(g);
                    g.destroyed = true;
                }
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    coroutines.RemoveAll(r => r.owner == b);
                    if (b.enableCalled) Send(b, "OnDisable");
                    if (b.awoken) Send(b, "OnDestroy");
                    behaviours.Remove(b);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyAll()
        {
            foreach (var g in objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(g);
            ProcessDestroy();
        }

        internal static void RequestLoad(string name, bool additive, AsyncOperation op) => sceneLoads.Add((name, additive, op));

        static void LoadNow(string name, bool additive)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder is registered under that name");
                return;
            }
            if (!additive) DestroyAll();
            var created = loading = new List<GameObject>();
            try { build(); }
            finally { loading = null; }
            // like a loaded scene: every active object wakes once all of them exist
            foreach (var g in created)
                if (g.Live) Wake(g);
        }
        #endregion

        #region instantiate
        internal static T Instantiate<T>(T original, Transform parent, (Vector3 position, Quaternion rotation)? pose) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Object from, Object to)>();
            GameObject root;
            cloning++;
            try
            {
                root = Clone(source, parent, map, pairs);
                foreach (var (from, to) in pairs)
                {
                    if (from is Transform ft)
                    {
                        var tt = (Transform)to;
                        tt.localPosition = ft.localPosition;
                        tt.localRotation = ft.localRotation;
                        tt.localScale = ft.localScale;
                        if (ft is RectTransform fr) ((RectTransform)tt).sizeDelta = fr.sizeDelta;
                    }
                    else Serialization.CopyFields(from, to, map);
                }
                root.name = source.name + "(Clone)";
                if (pose != null)
                {
                    root.transform.position = pose.Value.position;
                    root.transform.rotation = pose.Value.rotation;
                }
            }
            finally { cloning--; }
            if (loading == null && root.Live)
                foreach (var g in root.Descendants(false).ToArray()) Wake(g);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Object, Object)> pairs)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : null)
            {
                layer = source.layer,
                tag = source.tag,
                isActive = source.isActive
            };
            if (parent != null)
            {
                go.transform.parentTransform = parent;
                parent.children.Add(go.transform);
            }
            map[source] = go;
            map[source.transform] = go.transform;
            pairs.Add((source.transform, go.transform));
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                if (copy is MonoBehaviour b) behaviours.Add(b);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children.ToArray())
                Clone(child.gameObject, go.transform, map, pairs);
            return go;
        }
        #endregion

        #region coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            if (!owner.gameObject.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        // every one of the owner's coroutines when routine is null
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine) =>
            coroutines.RemoveAll(c => c.owner == owner && (routine == null || c.root == routine));

        static void Advance(Coroutine c)
        {
            try
            {
                while (true)
                {
                    var top = c.stack.Peek();
                    if (!top.MoveNext())
                    {
                        c.stack.Pop();
                        if (c.stack.Count > 0) continue;
                        c.done = true;
                        coroutines.Remove(c);
                        return;
                    }
                    c.wait = top.Current;
                    c.frame = frameCount + 1;
                    switch (c.wait)
                    {
                        case IEnumerator nested:
                            c.stack.Push(nested);
                            continue;
                        case WaitForSeconds w:
                            c.until = time + w.seconds;
                            break;
                        case WaitForSecondsRealtime w:
                            c.until = unscaledTime + w.seconds;
                            break;
                        case WaitForEndOfFrame _:
                            if (!inEndOfFrame) c.frame = frameCount;
                            break;
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static bool Ready(Coroutine c, bool endOfFramePhase)
        {
            if (c.frame > frameCount) return false;
            if (c.wait is WaitForEndOfFrame) return endOfFramePhase;
            if (endOfFramePhase) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return time >= c.until;
                case WaitForSecondsRealtime _: return unscaledTime >= c.until;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void ResumeCoroutines(bool endOfFramePhase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || !coroutines.Contains(c)) continue;
                if (c.owner.destroyed || !c.owner.gameObject.Live) coroutines.Remove(c);
                else if (Ready(c, endOfFramePhase)) Advance(c);
            }
        }
        #endregion

        // OnMouse messages to the collider under the pointer, seen from Camera.main
        static void SendMouseEvents()
        {
            GameObject hit = null;
            var cam = Camera.main;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(mousePosition), out var h))
                hit = h.collider.GetComponentInParent<Rigidbody>()?.gameObject ?? h.collider.gameObject;
            if (Input.GetMouseButtonDown(0))
            {
                mouseDownHit = hit;
                if (hit != null) SendMessage(hit, "OnMouseDown");
            }
            else if (!Input.GetMouseButton(0))
            {
                if (mouseDownHit != null)
                {
                    if (hit == mouseDownHit) SendMessage(hit, "OnMouseUpAsButton");
                    SendMessage(mouseDownHit, "OnMouseUp");
                }
                mouseDownHit = null;
            }
            else if (mouseDownHit != null) SendMessage(mouseDownHit, "OnMouseDrag");
            if (hit != lastHover)
            {
                if (lastHover != null) SendMessage(lastHover, "OnMouseExit");
                if (hit != null) SendMessage(hit, "OnMouseEnter");
            }
            lastHover = hit;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int frame;
        internal float until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone => done;
        /// <summary>
        /// Progress stays 0.9 until the load finishes; allowSceneActivation is ignored, so setting
        /// it false doesn't hold the load at 0.9 as it does in Unity.
        /// </summary>
        public float progress => done ? 1 : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class Time
    {
        public static float time => Engine.time;
        public static float deltaTime => Engine.inFixed ? fixedDeltaTime : Engine.deltaTime;
        public static float unscaledDeltaTime => Engine.deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount => Engine.frameCount;
    }

    public static class Application
    {
        public static string dataPath => Engine.DataPath;
        /// <summary>
        /// Always true, whereas Unity gives false outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Only sets the flag; unlike Unity, no OnApplicationQuit is sent here, that comes from
        /// Engine.Quit.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes, unlike Unity, which reports the real screen or window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// The context object is dropped; Unity uses it to link the message to that object.
        /// </summary>
        public static void Log(object message, Object context) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
        /// <summary>
        /// Draw nothing, unlike Unity, which shows the ray or line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    // there are no assets to load here
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Values are numbered in order from zero, unlike Unity's KeyCode, whose values are fixed
        /// codes, so casting ints to keys gives other keys.
        /// </summary>
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key) && !Engine.prevKeys.Contains(key);
        public static bool GetMouseButton(int button) => Engine.mouse[button];
        public static bool GetMouseButtonDown(int button) => Engine.mouse[button] && !Engine.prevMouse[button];
        public static bool GetMouseButtonUp(int button) => !Engine.mouse[button] && Engine.prevMouse[button];
        public static Vector3 mousePosition => Engine.mousePosition;
        public static Vector2 mouseScrollDelta => Engine.scroll;
        public static bool anyKey => Engine.keys.Count > 0 || Engine.mouse.Any(b => b);

        public static float GetAxis(string axisName)
        {
            float Keys(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt) =>
                (GetKey(plus) || GetKey(plusAlt) ? 1 : 0) - (GetKey(minus) || GetKey(minusAlt) ? 1 : 0);
            switch (axisName)
            {
                // Keys give exactly -1, 0 or 1 at once; Unity's default input axes ramp toward
                // these values by their sensitivity and gravity.
                case "Horizontal": return Keys(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Keys(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return (Engine.mousePosition.x - Engine.prevMousePosition.x) * 0.1f;
                case "Mouse Y": return (Engine.mousePosition.y - Engine.prevMousePosition.y) * 0.1f;
                default: return Engine.axes.TryGetValue(axisName, out var v) ? v : 0;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    // scenes are built by the builders the host registers
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName, false, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Engine.RequestLoad(sceneName, mode == LoadSceneMode.Additive, op);
            return op;
        }
    }
}
