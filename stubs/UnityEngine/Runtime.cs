// Stand-in for Unity's engine runtime (UnityEngine): the host API, frame loop, life cycle, coroutines and destruction.
//
// Host-facing extras (not Unity API), all on UnityHost:
//   RunFrame(deltaTime)            one frame: time, keys, Start, Update, coroutines, scene ops, end of frame, destroys
//   RegisterScene(name, build)     scene builder for LoadScene/LoadSceneAsync; Awake/OnEnable run after it returns
//   RegisterPrefab(path, build)    prefab recipe reachable through Resources.Load(path)
//   CreatePrefab(name, build)      the same kind of prefab handle, not in Resources
//   PressKey(key)                  Input.GetKeyDown(key) is true during the next frame only
//   RegisterJavaClass(name, type)  makes new AndroidJavaClass(name) work, reaching type's static members
//   WrapJavaObject(target)         wraps a .NET object as an AndroidJavaObject
//   Reset()                        destroys everything and clears all static state of the stand-in
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityHost
    {
        public static void RunFrame(float deltaTime) => Engine.RunFrame(deltaTime);
        public static void RegisterScene(string name, Action build) => Engine.SceneBuilders[name] = build;

        public static void RegisterPrefab(string path, Func<GameObject> build) =>
            Engine.Prefabs[path] = CreatePrefab(path.Substring(path.LastIndexOf('/') + 1), build);

        public static GameObject CreatePrefab(string name, Func<GameObject> build) => new GameObject(name, build);
        public static void PressKey(KeyCode key) => Input.Press(key);

        public static void RegisterJavaClass(string javaName, Type type)
        {
            lock (Engine.JavaClasses)
                Engine.JavaClasses[javaName] = type;
        }

        public static AndroidJavaObject WrapJavaObject(object target) =>
            target == null ? null : target as AndroidJavaObject ?? new AndroidJavaObject(target, target.GetType());

        public static void Reset() => Engine.Reset();
    }

    public class YieldInstruction
    {
    }

    /// <summary>
    /// Unity's CustomYieldInstruction implements IEnumerator, and its MoveNext returns keepWaiting;
    /// this stub's does not implement IEnumerator, and Ready reads keepWaiting directly, starting
    /// the frame after the yield.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal float waitUntil;
        internal bool done;
        internal bool failed;
    }

    internal static class Engine
    {
        private const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, OnDisable = 4, OnDestroy = 5;
        /// <summary>
        /// These six are the only callbacks this stub calls. Unity also calls FixedUpdate and
        /// LateUpdate, and others such as OnApplicationPause and OnApplicationQuit; a script that
        /// relies on them gets no calls here.
        /// </summary>
        private static readonly string[] CallbackNames = { "Awake", "OnEnable", "Start", "Update", "OnDisable", "OnDestroy" };
        private static readonly Dictionary<Type, MethodInfo[]> Callbacks = new Dictionary<Type, MethodInfo[]>();
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        internal static readonly Dictionary<string, Type> JavaClasses = new Dictionary<string, Type>();
        internal static readonly List<SceneData> Scenes = new List<SceneData>();
        internal static readonly List<SceneOp> SceneOps = new List<SceneOp>();
        internal static SceneData Ddol, Active, Building;
        internal static List<Component> Pending = new List<Component>();
        internal static int BuildDepth, Frame;

        // As in Unity, an exception escaping a script's own thread (a socket callback, say) is
        // logged and the program goes on.
        static Engine()
        {
            ExceptionHandling.SetUnhandledExceptionHandler(e => { Debug.LogException(e); return true; });
        }

        internal static void Check(Object o)
        {
            if (o.destroyed)
                throw new MissingReferenceException("The object of type '" + o.GetType().Name + "' has been destroyed but you are still trying to access it.");
        }

        // Live: not a prefab handle, in a loaded scene (DontDestroyOnLoad included), active in hierarchy.
        internal static bool IsLive(GameObject g) => !g.destroyed && g.sceneData != null && g.sceneData.loaded && g.ActiveInHierarchy;

        internal static List<Object> FindObjects(Type type)
        {
            return Components.FindAll(c => !c.destroyed && type.IsInstanceOfType(c) && IsLive(c.go)).ConvertAll(c => (Object) c);
        }

        // ---- objects and components ----

        internal static SceneData CreationScene()
        {
            if (Building != null)
                return Building;
            if (Active == null)
                Scenes.Add(Active = new SceneData("Untitled"));
            return Active;
        }

        internal static void PlaceNew(GameObject go)
        {
            go.sceneData = CreationScene();
            go.sceneData.roots.Add(go);
            Objects.Add(go);
        }

        internal static void AttachTransform(GameObject go, Transform t)
        {
            t.go = go;
            t.awoken = t.enableCalled = true;
            go.tr = t;
            if (go.components.Count == 0)
                go.components.Add(t);
            else
                go.components[0] = t;
            if (go.recipe == null)
                Components.Add(t);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) || typeof(IRequiresRectTransform).IsAssignableFrom(type))
            {
                if (!(go.tr is RectTransform) && type != typeof(Transform))
                    UpgradeToRect(go);
                if (typeof(Transform).IsAssignableFrom(type))
                    return go.tr;
            }
            Component c = (Component) Activator.CreateInstance(type, true);
            c.go = go;
            c.createdFrame = Frame;
            go.components.Add(c);
            Components.Add(c);
            if (BuildDepth > 0)
            {
                c.pendingWake = true;
                Pending.Add(c);
            }
            else if (go.ActiveInHierarchy)
                Wake(c);
            return c;
        }

        // As in Unity, adding a UI component swaps the object's Transform for a RectTransform.
        private static void UpgradeToRect(GameObject go)
        {
            Transform old = go.tr;
            RectTransform r = new RectTransform { localPosition = old.localPosition, localScale = old.localScale };
            Components.Remove(old);
            AttachTransform(go, r);
            old.destroyed = true;
        }

        internal static void Reparent(Transform t, Transform p)
        {
            if (p == t.parentT)
                return;
            GameObject go = t.go;
            bool was = go.ActiveInHierarchy;
            if (t.parentT != null)
                t.parentT.children.Remove(t);
            else
                go.sceneData?.roots.Remove(go);
            t.parentT = p;
            if (p != null)
            {
                p.children.Add(t);
                SetScene(go, p.go.sceneData);
            }
            else
                go.sceneData?.roots.Add(go);
            if (was != go.ActiveInHierarchy)
                Propagate(go, !was);
        }

        private static void SetScene(GameObject go, SceneData scene)
        {
            go.sceneData = scene;
            go.tr.children.ForEach(child => SetScene(child.go, scene));
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.go;
            if (go == null || go.recipe != null || go.tr.parentT != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects.");
                return;
            }
            Ddol = Ddol ?? new SceneData("DontDestroyOnLoad");
            go.sceneData?.roots.Remove(go);
            Ddol.roots.Add(go);
            SetScene(go, Ddol);
        }

        // Runs the recipe, parents and names the copy, and only then wakes its components.
        internal static Object Instantiate(Object original, Transform parent, Vector3? position)
        {
            GameObject handle = original as GameObject;
            // This stub can instantiate only prefab handles and throws NotSupportedException
            // otherwise. Unity's Object.Instantiate copies any object, including GameObjects
            // already in a scene and single components.
            if (ReferenceEquals(handle, null) || handle.recipe == null)
                throw new NotSupportedException("Only prefab handles can be instantiated.");
            GameObject root;
            BuildDepth++;
            try
            {
                root = handle.recipe();
                root.name = handle.name + "(Clone)";
                if (parent != null)
                    Reparent(root.tr, parent);
                if (position.HasValue)
                    root.tr.position = position.Value;
            }
            finally
            {
                BuildDepth--;
            }
            FlushPending();
            return root;
        }

        // ---- life cycle ----

        // Callbacks are found by name, any access, in the type or its base classes.
        private static MethodInfo[] CallbacksOf(Type type)
        {
            MethodInfo[] found;
            if (Callbacks.TryGetValue(type, out found))
                return found;
            found = new MethodInfo[CallbackNames.Length];
            for (int i = 0; i < found.Length; i++)
                for (Type t = type; t != typeof(Component) && found[i] == null; t = t.BaseType)
                    found[i] = t.GetMethod(CallbackNames[i], Declared, null, Type.EmptyTypes, null);
            return Callbacks[type] = found;
        }

        // The first method of that name with that many parameters.
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                    if (m.Name == name && m.GetParameters().Length == parameterCount)
                        return m;
            return null;
        }

        internal static object InvokeRethrow(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // A script callback's exception is logged and the frame goes on.
        private static void Call(Component c, int which)
        {
            MethodInfo m = CallbacksOf(c.GetType())[which];
            if (m == null)
                return;
            try
            {
                InvokeRethrow(m, c, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void Wake(Component c)
        {
            c.pendingWake = false;
            if (c.awoken)
                return;
            c.awoken = true;
            Call(c, Awake);
            if (!c.destroyed && !c.enableCalled && c.Enabled && c.go.ActiveInHierarchy)
            {
                c.enableCalled = true;
                Call(c, OnEnable);
            }
        }

        internal static void FlushPending()
        {
            while (BuildDepth == 0 && Pending.Count > 0)
            {
                List<Component> list = Pending;
                Pending = new List<Component>();
                list.ForEach(c => c.pendingWake = false);
                foreach (Component c in list)
                    if (!c.destroyed && !c.awoken && c.go.ActiveInHierarchy)
                        Wake(c);
            }
        }

        // go's activeInHierarchy changed: wake or enable, or disable and stop coroutines, down the tree.
        internal static void Propagate(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || c.pendingWake || go.ActiveInHierarchy != nowActive)
                    continue;
                if (nowActive && !c.awoken)
                    Wake(c);
                else if (nowActive && c.Enabled && !c.enableCalled)
                {
                    c.enableCalled = true;
                    Call(c, OnEnable);
                }
                else if (!nowActive)
                {
                    if (c.enableCalled)
                    {
                        c.enableCalled = false;
                        Call(c, OnDisable);
                    }
                    (c as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.tr.children.ToArray())
                if (child.go.active && !child.go.destroyed)
                    Propagate(child.go, nowActive);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || !b.awoken || b.pendingWake || !b.go.ActiveInHierarchy || b.enabled == b.enableCalled)
                return;
            b.enableCalled = b.enabled;
            Call(b, b.enabled ? OnEnable : OnDisable);
        }

        // ---- destruction ----

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed && !DestroyQueue.Contains(obj))
                DestroyQueue.Add(obj);
        }

        private static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            go.tr.children.ForEach(child => CollectTree(child.go, into));
        }

        private static void ProcessDestroyQueue()
        {
            while (DestroyQueue.Count > 0)
            {
                Object[] queued = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                List<GameObject> objects = new List<GameObject>();
                List<Component> components = new List<Component>();
                foreach (Object o in queued)
                {
                    // A queued Transform is dropped without any message. Unity does not destroy a
                    // Transform either, but it logs an error that tells the caller to destroy the
                    // GameObject instead.
                    if (o.destroyed || o is Transform)
                        continue;
                    if (o is GameObject g)
                        CollectTree(g, objects);
                    else if (o is Component c)
                        components.Add(c);
                    else
                        o.destroyed = true;
                }
                DestroyNow(objects, components);
            }
        }

        // OnDisable and OnDestroy run on the whole set before any of it is marked destroyed, so
        // callbacks can still reach their siblings.
        private static void DestroyNow(List<GameObject> objects, List<Component> extra)
        {
            List<Component> all = new List<Component>(extra);
            objects.ForEach(g => all.AddRange(g.components));
            all.RemoveAll(c => c.destroyed);
            foreach (Component c in all)
                if (c.enableCalled && !(c is Transform))
                {
                    c.enableCalled = false;
                    Call(c, OnDisable);
                }
            foreach (Component c in all)
                if (c.awoken && !c.destroyed)
                    Call(c, OnDestroy);
            foreach (Component c in all)
            {
                c.destroyed = true;
                (c as MonoBehaviour)?.StopAllCoroutines();
                c.go.components.Remove(c);
            }
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                g.tr.parentT?.children.Remove(g.tr);
                g.sceneData?.roots.Remove(g);
            }
            Objects.RemoveAll(g => g.destroyed);
            Components.RemoveAll(c => c.destroyed);
        }

        // ---- scenes ----

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            Action build;
            if (!SceneBuilders.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            SceneData old = Active;
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in Scenes.ToArray())
                    UnloadNow(s, false);
            SceneData scene = new SceneData(name);
            Scenes.Add(scene);
            SceneData outer = Building;
            Building = scene;
            BuildDepth++;
            try
            {
                build();
            }
            finally
            {
                Building = outer;
                BuildDepth--;
            }
            if (mode == LoadSceneMode.Single)
                Active = scene;
            FlushPending();
            if (mode == LoadSceneMode.Single)
                SceneManager.RaiseActiveSceneChanged(old, scene);
        }

        // Destroys the scene's objects; if it was active, the first other loaded scene becomes active.
        internal static void UnloadNow(SceneData scene, bool raise)
        {
            if (!scene.loaded)
                return;
            List<GameObject> objects = new List<GameObject>();
            foreach (GameObject root in scene.roots.ToArray())
                CollectTree(root, objects);
            DestroyNow(objects, new List<Component>());
            scene.loaded = false;
            Scenes.Remove(scene);
            if (Active != scene)
                return;
            Active = Scenes.Count > 0 ? Scenes[0] : null;
            if (raise && Active != null)
                SceneManager.RaiseActiveSceneChanged(scene, Active);
        }

        // An unload happens on the next frame; a load reports progress 0.5, then builds a frame later.
        private static void AdvanceSceneOps()
        {
            foreach (SceneOp op in SceneOps.ToArray())
            {
                if (op.unload == null && op.operation.progress == 0)
                {
                    op.operation.progress = 0.5f;
                    continue;
                }
                SceneOps.Remove(op);
                if (op.unload != null)
                    UnloadNow(op.unload, true);
                else
                    LoadNow(op.name, op.mode);
                op.operation.progress = 1f;
                op.operation.isDone = true;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.go.ActiveInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, methodName = methodName };
            co.stack.Push(routine);
            owner.running.Add(co);
            Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) => EndCoroutine(co, true);

        private static void EndCoroutine(Coroutine co, bool failed)
        {
            if (co.done)
                return;
            co.done = true;
            co.failed = failed;
            co.owner.running.Remove(co);
        }

        // Runs to the next yield; a yielded IEnumerator runs as a child on the same coroutine.
        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    EndCoroutine(co, true);
                    return;
                }
                if (co.done)
                    return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                        EndCoroutine(co, false);
                    continue;
                }
                if (top.Current is IEnumerator inner)
                {
                    co.stack.Push(inner);
                    continue;
                }
                co.wait = top.Current;
                co.waitFrame = Frame;
                if (co.wait is WaitForSeconds w)
                    co.waitUntil = Time.time + w.seconds;
                return;
            }
        }

        private static bool Ready(Coroutine co)
        {
            bool nextFrame = Frame > co.waitFrame;
            if (co.wait is WaitForSeconds)
                return nextFrame && Time.time >= co.waitUntil;
            if (co.wait is Coroutine child)
            {
                // A child that failed or was stopped ends the parent too.
                if (child.done && child.failed)
                    EndCoroutine(co, true);
                return child.done;
            }
            if (co.wait is CustomYieldInstruction custom && nextFrame)
            {
                try
                {
                    return !custom.keepWaiting;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    EndCoroutine(co, true);
                    return false;
                }
            }
            // Any other yielded value, including null and an AsyncOperation, resumes the coroutine
            // on the next frame. In Unity, a coroutine that yields an AsyncOperation is held until
            // that operation is done; here it goes on even while isDone is still false.
            return nextFrame && !(co.wait is CustomYieldInstruction);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.done || (co.wait is WaitForEndOfFrame) != endOfFrame)
                    continue;
                if (co.owner.destroyed)
                    EndCoroutine(co, true);
                else if ((endOfFrame || Ready(co)) && !co.done)
                    Step(co);
            }
            Coroutines.RemoveAll(c => c.done);
        }

        // ---- frame ----

        // Components created during this frame (createdFrame == Frame) get Start and Update next frame.
        internal static void RunFrame(float deltaTime)
        {
            Frame++;
            Time.Advance(deltaTime);
            Input.BeginFrame();
            foreach (Component c in Components.ToArray())
                if (!c.started && c.enableCalled && !c.destroyed && c.createdFrame < Frame && c is MonoBehaviour)
                {
                    c.started = true;
                    Call(c, Start);
                }
            foreach (Component c in Components.ToArray())
                if (c.started && c.enableCalled && !c.destroyed && c.createdFrame < Frame)
                    Call(c, Update);
            RunCoroutines(false);
            AdvanceSceneOps();
            RunCoroutines(true);
            ProcessDestroyQueue();
            Input.EndFrame();
        }

        internal static void Reset()
        {
            DestroyNow(new List<GameObject>(Objects), new List<Component>());
            Objects.ForEach(g => g.destroyed = true);
            Components.ForEach(c => c.destroyed = true);
            Coroutines.ForEach(c => c.done = true);
            Scenes.ForEach(s => s.loaded = false);
            Objects.Clear();
            Components.Clear();
            Coroutines.Clear();
            DestroyQueue.Clear();
            SceneBuilders.Clear();
            Prefabs.Clear();
            lock (JavaClasses)
                JavaClasses.Clear();
            Scenes.Clear();
            SceneOps.Clear();
            Ddol = Active = Building = null;
            Pending = new List<Component>();
            BuildDepth = Frame = 0;
            Time.Reset();
            Input.Reset();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Application.Reset();
            SceneManager.Reset();
        }
    }
}
