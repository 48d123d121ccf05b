// Stand-in for the Unity engine: the frame loop that a Unity player runs. EngineLoop is the stand-in's own entry
// (Unity has no such class): host/ and the tests call Step() once a frame, Pause() and Quit() for the application
// messages. A frame calls Start before a behaviour's first Update, then Update, resumes coroutines, LateUpdate,
// resumes the coroutines waiting for the end of the frame, and destroys what Destroy marked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Nothing in this stub runs FixedUpdate or a physics step. So a coroutine that yields
    /// WaitForFixedUpdate falls to the default case of IsReady and resumes in the next frame's
    /// coroutine pass, after Update. Unity resumes it after FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal bool m_done;
        internal object m_waitFor;
        internal int m_readyFrame;
        internal float m_resumeTime;
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
    }

    public static class Time
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
    }

    public static class EngineLoop
    {
        /// <summary>Unscaled game time of one frame.</summary>
        public static float FrameTime = 1f / 30f;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_toDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool s_inEndOfFrame;
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static double s_lastStep;

        internal static void Register(GameObject go) { s_objects.Add(go); }

        internal static IEnumerable<GameObject> LiveObjects() { return s_objects.Where(o => !o.m_destroyed).ToList(); }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            // While a request waits for its answer a frame takes no less than its real time, as on a device: a
            // caller that steps frames faster sees the server answer within the game time it really takes.
            double early = s_lastStep + FrameTime - s_clock.Elapsed.TotalSeconds;
            if (WWW.AnyPending && early > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(early));
            s_lastStep = s_clock.Elapsed.TotalSeconds;
            Time.frameCount++;
            // deltaTime is always FrameTime times timeScale, however long the frame really took.
            // With FrameTime 1/30 and timeScale 1, each Step adds about 0.0333 to time. Unity
            // measures deltaTime from the real length of the frame.
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            // No FixedUpdate message is sent before Update here, unlike Unity's player loop, which
            // calls FixedUpdate on its fixed clock.
            foreach (MonoBehaviour mb in ActiveBehaviours().Where(b => !b.m_started).ToList())
            {
                if (mb.m_destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                mb.m_started = true;
                Invoke(mb, "Start", null);
            }
            foreach (MonoBehaviour mb in ActiveBehaviours().Where(b => b.m_started).ToList())
                if (!mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Invoke(mb, "Update", null);
            foreach (Behaviour b in LiveObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.m_components.OfType<Behaviour>()).ToList())
                if (b.enabled && !(b is MonoBehaviour)) b.Tick(Time.deltaTime);
            foreach (Coroutine c in s_coroutines.ToList())
                if (!c.m_done && c.m_readyFrame <= Time.frameCount && IsReady(c.m_waitFor, c)) Advance(c);
            foreach (MonoBehaviour mb in ActiveBehaviours().Where(b => b.m_started).ToList())
                if (!mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Invoke(mb, "LateUpdate", null);
            s_inEndOfFrame = true;
            foreach (Coroutine c in s_coroutines.ToList())
                if (!c.m_done && c.m_waitFor is WaitForEndOfFrame && c.m_readyFrame <= Time.frameCount) Advance(c);
            s_inEndOfFrame = false;
            foreach (Object o in s_toDestroy.ToList()) DestroyNow(o);
            s_toDestroy.Clear();
        }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour, as the player does when it loses or regains focus.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in ActiveBehaviours().ToList()) Invoke(mb, "OnApplicationPause", paused);
        }

        /// <summary>Sends OnApplicationQuit to every active behaviour and saves PlayerPrefs, as the player does on quit.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in ActiveBehaviours().ToList()) Invoke(mb, "OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>Destroys every object and stops every coroutine: a fresh player, for tests.</summary>
        public static void Reset()
        {
            foreach (GameObject go in LiveObjects()) if (go.transform.parent == null) DestroyNow(go);
            s_objects.Clear();
            s_coroutines.Clear();
            s_toDestroy.Clear();
            Time.time = 0;
            Time.timeScale = 1f;
            PlayerPrefs.Reload();
        }

        internal static void UnloadScene()
        {
            foreach (GameObject go in LiveObjects())
                if (go.transform.parent == null && !go.m_dontDestroyOnLoad) DestroyNow(go);
        }

        private static IEnumerable<MonoBehaviour> ActiveBehaviours()
        {
            return LiveObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.m_components.OfType<MonoBehaviour>());
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return s_methods[(type, name)] = found;
        }

        /// <summary>Calls a message method (Awake, Update, OnClick, ...) if the behaviour has one; an exception is logged, as Unity does.</summary>
        internal static bool Invoke(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Wake(Behaviour b)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Invoke(mb, "Awake", null);
            }
            if (mb.enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy) Invoke(mb, "OnEnable", null);
        }

        internal static void ActivationChanged(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_components.ToList())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (active) Wake(mb);
                else if (mb.m_awoken)
                {
                    if (mb.enabled) Invoke(mb, "OnDisable", null);
                    StopAllCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.m_children.ToList())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject);
        }

        internal static void DestroyAtEndOfFrame(Object obj) { s_toDestroy.Add(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_components.ToList()) DestroyComponent(c);
                go.transform.parent?.m_children.Remove(go.transform);
                go.m_destroyed = true;
                s_objects.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.m_awoken)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy) Invoke(mb, "OnDisable", null);
                Invoke(mb, "OnDestroy", null);
                StopAllCoroutines(mb);
            }
            c.m_destroyed = true;
        }

        /// <summary>Copies a GameObject with its children and components; fields that point inside the copied hierarchy point into the copy.</summary>
        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.ShallowCopy();
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Value is Component && !(p.Value is Transform)).ToList())
            {
                for (Type t = pair.Value.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(pair.Value) is Object target && map.TryGetValue(target, out Object mapped))
                            f.SetValue(pair.Value, mapped);
            }
            if (copy.activeInHierarchy) ActivationChanged(copy);
            return original is Component ? map[original] : copy;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.localRotation = source.transform.localRotation;
            foreach (Component c in source.m_components.Skip(1))
            {
                // MemberwiseClone shares every list, array and other reference-typed field between
                // the original component and its copy, so adding to a list on one changes the
                // other. Unity's Instantiate gives the copy its own copies of serialized lists and
                // arrays.
                var clone = (Component)c.ShallowCopy();
                if (clone is Behaviour b) b.m_awoken = b.m_started = false;
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.m_children)
                CloneHierarchy(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c != null && !c.m_done) Finish(c);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines.Where(c => c.m_owner == owner).ToList()) StopCoroutine(c);
        }

        private static bool IsReady(object waitFor, Coroutine c)
        {
            switch (waitFor)
            {
                case WaitForSeconds _: return Time.time >= c.m_resumeTime;
                case WaitForEndOfFrame _: return false;
                case Coroutine child: return child.m_done;
                case WWW www: return www.isDone;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        /// <summary>Runs a coroutine to its next yield and records what it waits for.</summary>
        private static void Advance(Coroutine c)
        {
            object current;
            try
            {
                if (!c.m_routine.MoveNext())
                {
                    Finish(c);
                    return;
                }
                current = c.m_routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(c);
                return;
            }
            if (c.m_done) return;
            if (current is IEnumerator nested) current = StartCoroutine(c.m_owner, nested);
            c.m_waitFor = current;
            c.m_readyFrame = current is WaitForEndOfFrame && !s_inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
            if (current is WaitForSeconds wait) c.m_resumeTime = Time.time + wait.m_seconds;
            if (current is Coroutine child && !child.m_done) child.m_waiters.Add(c);
        }

        /// <summary>Ends a coroutine (run out, failed or stopped); the coroutines waiting for it resume at once.</summary>
        private static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_coroutines.Remove(c);
            (c.m_routine as IDisposable)?.Dispose();
            foreach (Coroutine waiter in c.m_waiters.ToList())
                if (!waiter.m_done && waiter.m_waitFor == c) Advance(waiter);
        }
    }
}
