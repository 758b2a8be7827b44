// Stand-in for the Unity player loop (not a Unity API; the host drives it): Engine.Step runs one
// frame (input, mouse messages, Start, Update, Invoke, coroutines, tweens, destroys, scene load),
// plus the lifecycle messages (Awake, OnEnable, Start, OnDisable, OnDestroy), Instantiate's tree
// copy, the scene and Resources registries and a SynchronizationContext on the loop's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static int deferDepth;
        static bool stepping;

        /// <summary>Exceptions thrown by game code that the loop caught and logged, as Unity does.</summary>
        public static int ExceptionCount;
        public static Exception LastException;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;

        // ---------------- frame loop ----------------

        /// <summary>Runs one frame of dt seconds on the calling thread (which becomes the loop's thread).</summary>
        public static void Step(float dt)
        {
            if (stepping) throw new InvalidOperationException("Engine.Step called from inside a frame");
            stepping = true;
            try
            {
                InstallContext();
                if (pendingScene != null) LoadPendingScene();
                Time.deltaTime = dt;
                Time.time += dt;
                Time.frameCount++;
                Input.BeginFrame();
                context.RunPending();
                SendMouseEvents();
                RunStarts();
                // Update is the only per-frame message sent, unlike Unity, which also calls
                // LateUpdate after Update and FixedUpdate on its fixed timestep.
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (mb.started && mb.notified && !mb.destroyed) CallMessage(mb, "Update");
                RunInvokes();
                RunCoroutines();
                DG.Tweening.DOTween.Tick(dt);
                RunDestroys();
                if (pendingScene != null) LoadPendingScene();
            }
            finally { stepping = false; }
        }

        /// <summary>Steps frames of dt seconds until the given time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            float end = Time.time + seconds - dt * 0.5f;
            do Step(dt); while (Time.time < end);
        }

        /// <summary>Runs build with Awake/OnEnable held back, then wakes every active object, as a scene load does.</summary>
        public static void Build(Action build)
        {
            deferDepth++;
            try { build(); }
            finally { deferDepth--; }
            foreach (GameObject go in roots.ToArray()) Reconcile(go);
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || !mb.notified || mb.destroyed) continue;
                    mb.started = true;
                    any = true;
                    MethodInfo m = Lookup(mb.GetType(), "Start");
                    if (m == null) continue;
                    object r = Call(mb, m, null);
                    if (r is IEnumerator e) StartCoroutine(mb, e);
                }
                if (!any) return;
            }
        }

        /// <summary>Destroys every object (DontDestroyOnLoad too) and clears timers, coroutines, tweens, queued input and time.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToArray()) DestroyNow(go);
            roots.Clear();
            invokes.Clear();
            runners.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            activeScene = "";
            activeSceneIndex = -1;
            mouseTarget = null;
            DG.Tweening.DOTween.KillAll();
            DG.Tweening.DOTween.running.Clear();
            Input.Reset();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            ExceptionCount = 0;
            LastException = null;
            QuitRequested = false;
        }

        // ---------------- components and lifecycle ----------------

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        /// <summary>Brings Awake/OnEnable/OnDisable up to date for go and (if deep) its children.</summary>
        internal static void Reconcile(GameObject go, bool deep = true)
        {
            if (go == null) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (active && deferDepth == 0)
                {
                    if (!mb.awoken)
                    {
                        mb.awoken = true;
                        CallMessage(mb, "Awake");
                    }
                    if (mb.enabledFlag && !mb.notified && go.activeInHierarchy && !mb.destroyed)
                    {
                        mb.notified = true;
                        CallMessage(mb, "OnEnable");
                    }
                }
                if (mb.notified && (!go.activeInHierarchy || !mb.enabledFlag))
                {
                    mb.notified = false;
                    CallMessage(mb, "OnDisable");
                    if (!go.activeInHierarchy) StopCoroutines(mb);
                }
            }
            if (deep)
                foreach (Transform t in go.trans.children.ToArray()) Reconcile(t.go, true);
        }

        static readonly Dictionary<(Type, string, bool), MethodInfo> methodCache = new Dictionary<(Type, string, bool), MethodInfo>();

        /// <summary>Instance method of that name (any access, base classes too), no parameters or (if oneArg) one.</summary>
        internal static MethodInfo FindMethod(Type type, string name, bool oneArg)
        {
            var key = (type, name, oneArg);
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out MethodInfo cached)) return cached;
                MethodInfo found = null, fallback = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        if (n == (oneArg ? 1 : 0)) { found = m; break; }
                        if (n <= 1 && fallback == null) fallback = m;
                    }
                found = found ?? fallback;
                methodCache[key] = found;
                return found;
            }
        }
        static MethodInfo Lookup(Type type, string name)
        {
            MethodInfo m = FindMethod(type, name, false);
            return m != null && m.GetParameters().Length == 0 ? m : null;
        }

        static void CallMessage(MonoBehaviour mb, string name)
        {
            MethodInfo m = Lookup(mb.GetType(), name);
            if (m != null) Call(mb, m, null);
        }

        /// <summary>Calls game code; an exception is logged and the loop goes on, as in Unity.</summary>
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                if (args == null && m.GetParameters().Length == 1) args = new object[] { null };
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            catch (Exception e) { Report(e); }
            return null;
        }
        internal static void Report(Exception e)
        {
            ExceptionCount++;
            LastException = e;
            Debug.LogException(e);
        }
        internal static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Report(e); }
        }

        /// <summary>Every object of the scene (and DontDestroyOnLoad), depth first, roots in order.</summary>
        internal static List<GameObject> AllObjects(bool activeOnly)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in roots.ToArray())
                if (!activeOnly || root.activeInHierarchy) Walk(root, activeOnly, list);
            return list;
        }
        static void Walk(GameObject go, bool activeOnly, List<GameObject> list)
        {
            if (go.destroyed || (activeOnly && !go.activeSelfFlag)) return;
            list.Add(go);
            foreach (Transform c in go.trans.children) Walk(c.go, activeOnly, list);
        }

        // ---------------- Instantiate ----------------

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, typeof(Object), new Dictionary<object, object>());
                copy.objName = original.objName + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone;
            deferDepth++;
            try
            {
                clone = CloneTree(src, map, pairs);
                foreach (var (s, d) in pairs) CopyFields(s, d, CopyStop(s), map);
                clone.objName = src.objName + "(Clone)";
                Transform t = clone.trans;
                if (parent != null)
                {
                    t.parentT = parent;
                    parent.children.Add(t);
                }
                else roots.Add(clone);
                if (pos.HasValue)
                {
                    t.position = pos.Value;
                    t.rotation = rot.Value;
                }
                else if (worldStays || parent == null)
                {
                    t.position = src.trans.position;
                    t.rotation = src.trans.rotation;
                }
            }
            finally { deferDepth--; }
            Reconcile(clone);
            return original is Component ? (Object)map[original] : clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(src.objName, false);
            go.activeSelfFlag = src.activeSelfFlag;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.trans] = go.trans;
            pairs.Add((src.trans, go.trans));
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component d = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, d);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform child in src.trans.children)
            {
                GameObject cc = CloneTree(child.go, map, pairs);
                cc.trans.parentT = go.trans;
                go.trans.children.Add(cc.trans);
            }
            return go;
        }

        static Type CopyStop(Component c)
        {
            return c is MonoBehaviour ? typeof(MonoBehaviour) : c is Behaviour ? typeof(Behaviour) : typeof(Component);
        }

        /// <summary>
        /// Copies the instance fields (public and private) declared below stopType. References to
        /// objects of the copied tree point at their clones; arrays and lists get copies. Other
        /// class values (dictionaries, delegates, plain classes) are not shared: they stay as the
        /// new component's constructor made them.
        /// </summary>
        static void CopyFields(object src, object dst, Type stopType, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledFlag = sb.enabledFlag;
            for (Type t = src.GetType(); t != null && t != stopType && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Transform))
                {
                    Transform st = (Transform)src, dt = (Transform)dst;
                    dt.localPosition = st.localPosition;
                    dt.localRotation = st.localRotation;
                    dt.localScale = st.localScale;
                    break;
                }
                // Every declared instance field is copied here, including private ones without
                // SerializeField, unlike Unity's Instantiate, which copies only serialized fields,
                // so such a field there keeps its initializer value in the clone. Fields holding
                // [Serializable] plain classes are the reverse: Unity copies them, but here they
                // stay as the new component's constructor made them.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(src);
                    if (!Copyable(v)) continue;
                    f.SetValue(dst, Remap(v, map));
                }
            }
        }
        static bool Copyable(object v)
        {
            if (v == null) return true;
            Type t = v.GetType();
            return t.IsValueType || v is string || v is Object || t.IsArray || v is IList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }
        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object && map.TryGetValue(v, out object m)) return m;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) nl.Add(Remap(e, map));
                return nl;
            }
            return v;
        }

        // ---------------- prefabs and Resources ----------------

        /// <summary>
        /// A new object kept outside the scene, as a prefab asset: it is never found, woken or
        /// updated; Instantiate copies it into the scene. Children parented under it (add their
        /// components after parenting, or inside Build) belong to it.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name, false);
            go.isAsset = true;
            return go;
        }

        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        /// <summary>Makes Resources.Load(path) return asset.</summary>
        public static void RegisterResource(string path, Object asset) { resources[path] = asset; }
        internal static Object LoadResource(string path)
        {
            resources.TryGetValue(path, out Object o);
            return o;
        }

        // ---------------- scenes ----------------

        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static string pendingScene;
        internal static string activeScene = "";
        internal static int activeSceneIndex = -1;

        /// <summary>Registers the builder SceneManager.LoadScene(name) runs; registration order gives the build index.</summary>
        public static void RegisterScene(string name, Action build)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i >= 0) scenes[i] = (name, build);
            else scenes.Add((name, build));
        }

        internal static void RequestScene(string name) { pendingScene = name; }
        internal static void RequestScene(int index)
        {
            if (index < 0 || index >= scenes.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded"); return; }
            pendingScene = scenes[index].name;
        }

        /// <summary>Loads a pending SceneManager.LoadScene now (Step does this at frame end).</summary>
        public static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            int index = scenes.FindIndex(s => s.name == name);
            if (index < 0) { Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder registered"); return; }
            foreach (GameObject go in roots.ToArray())
                if (!go.dontDestroy) DestroyNow(go);
            activeScene = name;
            activeSceneIndex = index;
            Build(scenes[index].build);
        }

        internal static void MarkDontDestroy(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.trans.root.go.dontDestroy = true;
        }

        // ---------------- Destroy ----------------

        static readonly List<(float time, Object obj)> destroyQueue = new List<(float, Object)>();

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj == null) return;
            destroyQueue.Add((t > 0 ? Time.time + t : float.NegativeInfinity, obj));
        }

        static void RunDestroys()
        {
            var due = destroyQueue.FindAll(d => d.time <= Time.time);
            destroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead."); return; }
            if (obj is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                Walk(go, false, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.notified) { mb.notified = false; CallMessage(mb, "OnDisable"); }
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) CallMessage(mb, "OnDestroy");
                Transform t = go.trans;
                if (t.parentT != null) t.parentT.children.RemoveAll(x => ReferenceEquals(x, t));
                else roots.RemoveAll(x => ReferenceEquals(x, go));
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components) Forget(c);
                    g.destroyed = true;
                }
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (mb.notified) { mb.notified = false; CallMessage(mb, "OnDisable"); }
                    if (mb.awoken) CallMessage(mb, "OnDestroy");
                }
                comp.go.components.RemoveAll(x => ReferenceEquals(x, comp));
                Forget(comp);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.RemoveAll(b => ReferenceEquals(b, mb));
                invokes.RemoveAll(i => ReferenceEquals(i.target, mb));
                StopCoroutines(mb);
            }
            c.destroyed = true;
        }

        // ---------------- Invoke ----------------

        class InvokeEntry { public MonoBehaviour target; public string method; public float time; }
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay)
        {
            invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + Math.Max(0f, delay) });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method) { return invokes.Exists(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method)); }

        static void RunInvokes()
        {
            List<InvokeEntry> due = invokes.FindAll(i => i.time <= Time.time);
            due.Sort((a, b) => a.time.CompareTo(b.time));
            foreach (InvokeEntry e in due)
            {
                if (!invokes.Remove(e)) continue;
                if (e.target.destroyed) continue;
                MethodInfo m = Lookup(e.target.GetType(), e.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
                else Call(e.target, m, null);
            }
        }

        // ---------------- coroutines ----------------

        class Runner
        {
            public MonoBehaviour owner;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle = new Coroutine();
            public object wait;
            public int frame;
            public float until;
        }
        static readonly List<Runner> runners = new List<Runner>();

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Runner r = new Runner { owner = mb };
            r.stack.Push(routine);
            runners.Add(r);
            Advance(r);
            return r.handle;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Runner r in runners)
                if (ReferenceEquals(r.owner, mb)) r.handle.stopped = true;
        }

        static void Advance(Runner r)
        {
            while (!r.handle.stopped)
            {
                IEnumerator top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); r.handle.stopped = true; break; }
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) break;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.wait = y;
                r.frame = Time.frameCount;
                if (y is WaitForSeconds w) r.until = Time.time + w.seconds;
                return;
            }
            r.handle.done = true;
        }

        static void RunCoroutines()
        {
            foreach (Runner r in runners.ToArray())
            {
                if (r.handle.stopped || r.handle.done) continue;
                if (r.frame >= Time.frameCount) continue;
                object w = r.wait;
                if (w is WaitForSeconds && Time.time < r.until) continue;
                if (w is Coroutine co && !co.done && !co.stopped) continue;
                Advance(r);
            }
            runners.RemoveAll(r => r.handle.stopped || r.handle.done);
        }

        // ---------------- mouse and touch input ----------------

        static GameObject mouseTarget;

        /// <summary>
        /// Queues a mouse press and release at a world point (through Camera.main): the next Step
        /// sends OnMouseDown to the front-most collider there (smallest z, then the latest
        /// made), the Step after sends OnMouseUp and OnMouseUpAsButton.
        /// </summary>
        public static void Click(Vector2 worldPoint)
        {
            Camera cam = Camera.main;
            Vector3 screen = cam != null ? cam.WorldToScreenPoint(new Vector3(worldPoint.x, worldPoint.y, 0)) : (Vector3)worldPoint;
            QueueMouse(screen, true);
            QueueMouse(screen, false);
        }
        /// <summary>Queues the mouse state (screen position, left button) for one coming frame.</summary>
        public static void QueueMouse(Vector3 screenPosition, bool pressed) { Input.mouseQueue.Enqueue((screenPosition, pressed)); }
        /// <summary>Queues the touches of one coming frame (no touches in frames with none queued).</summary>
        public static void QueueTouches(params Touch[] touches) { Input.touchQueue.Enqueue(touches); }

        static void SendMouseEvents()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Collider2D c = FrontCollider();
                mouseTarget = c != null ? c.gameObject : null;
                if (mouseTarget != null) SendMouse(mouseTarget, "OnMouseDown");
            }
            if (Input.GetMouseButtonUp(0) && mouseTarget != null)
            {
                GameObject target = mouseTarget;
                mouseTarget = null;
                if (target == null) return;
                SendMouse(target, "OnMouseUp");
                Collider2D c = FrontCollider();
                if (c != null && c.gameObject == target) SendMouse(target, "OnMouseUpAsButton");
            }
        }

        static Collider2D FrontCollider()
        {
            Camera cam = Camera.main;
            if (cam == null) return null;
            Vector3 p = cam.ScreenToWorldPoint(Input.mousePosition);
            Collider2D best = null;
            foreach (Collider2D c in Physics2D.OverlapPointAll(p))
            {
                if (best == null) { best = c; continue; }
                float z = c.transform.position.z, bz = best.transform.position.z;
                if (z < bz || (z == bz && c.instanceId > best.instanceId)) best = c;
            }
            return best;
        }

        static void SendMouse(GameObject go, string message)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled) CallMessage(mb, message);
        }

        // ---------------- SynchronizationContext ----------------

        static readonly LoopContext context = new LoopContext();
        static int loopThread = -1;

        static void InstallContext()
        {
            loopThread = Thread.CurrentThread.ManagedThreadId;
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Installs the loop's SynchronizationContext on the calling thread before the first Step.</summary>
        public static void Init() { InstallContext(); }

        /// <summary>Post queues the callback for the next Step; Send from another thread queues it and waits, on the loop's thread it runs at once.</summary>
        sealed class LoopContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback cb, object state, ManualResetEventSlim done)> queue = new Queue<(SendOrPostCallback, object, ManualResetEventSlim)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Enqueue((d, state, null));
            }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == loopThread) { d(state); return; }
                using (ManualResetEventSlim done = new ManualResetEventSlim(false))
                {
                    lock (queue) queue.Enqueue((d, state, done));
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() { return this; }

            public void RunPending()
            {
                while (true)
                {
                    (SendOrPostCallback cb, object state, ManualResetEventSlim done) item;
                    lock (queue)
                    {
                        if (queue.Count == 0) return;
                        item = queue.Dequeue();
                    }
                    try { item.cb(item.state); }
                    catch (Exception e) { Report(e); }
                    finally { item.done?.Set(); }
                }
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal bool done, stopped;
    }
}
