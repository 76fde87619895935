// Stand-in for the engine: the player loop (lifecycle messages, frames, fixed steps, destruction).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<ScriptableObject> s_scriptableObjects = new List<ScriptableObject>();
        static readonly List<Animator> s_animators = new List<Animator>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static int s_deferDepth;
        static readonly List<GameObject> s_deferred = new List<GameObject>();
        static readonly HashSet<GameObject> s_deferredSet = new HashSet<GameObject>();

        class Invocation
        {
            public MonoBehaviour m_target;
            public string m_method;
            public float m_time;
            public float m_repeat;
        }

        internal static void Reset()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_transform.m_parent == null)
                {
                    try
                    {
                        go.DestroyNow();
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                    }
                }
            }
            foreach (ScriptableObject so in s_scriptableObjects.ToArray())
            {
                so.m_destroyed = true;
            }
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_scriptableObjects.Clear();
            s_animators.Clear();
            s_pendingDestroy.Clear();
            s_invokes.Clear();
            s_deferDepth = 0;
            s_deferred.Clear();
            s_deferredSet.Clear();
        }

        internal static void LogException(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            EngineHost.Exceptions.Add(e);
            Console.WriteLine("Exception: " + e);
        }

        // ---- Objects

        internal static void RegisterGameObject(GameObject go)
        {
            s_gameObjects.Add(go);
            if (s_deferDepth > 0 && s_deferredSet.Add(go))
            {
                s_deferred.Add(go);
            }
        }

        internal static void UnregisterGameObject(GameObject go)
        {
            s_gameObjects.Remove(go);
        }

        internal static List<GameObject> AllGameObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_gameObjects)
            {
                if (!go.m_destroyed && !go.IsAsset)
                {
                    list.Add(go);
                }
            }
            return list;
        }

        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (ScriptableObject so in s_scriptableObjects.ToArray())
                {
                    if (!so.m_destroyed && type.IsInstanceOfType(so))
                    {
                        yield return so;
                    }
                }
            }
            foreach (GameObject go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c.m_destroyed || !type.IsInstanceOfType(c))
                    {
                        continue;
                    }
                    if (!includeInactive && c is Behaviour && !((Behaviour)c).m_enabled && false)
                    {
                        continue;
                    }
                    yield return c;
                }
            }
        }

        // ---- Lifecycle

        internal static void BeginDeferred()
        {
            s_deferDepth++;
        }

        internal static void EndDeferred()
        {
            if (--s_deferDepth > 0)
            {
                return;
            }
            GameObject[] pending = s_deferred.ToArray();
            s_deferred.Clear();
            s_deferredSet.Clear();
            foreach (GameObject go in pending)
            {
                if (go.activeInHierarchy)
                {
                    ActivateComponents(go);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.m_gameObject;
            if (go.IsAsset)
            {
                return;
            }
            if (s_deferDepth > 0)
            {
                if (s_deferredSet.Add(go))
                {
                    s_deferred.Add(go);
                }
                return;
            }
            if (go.activeInHierarchy)
            {
                Awaken(c);
                Behaviour b = c as Behaviour;
                if (b != null && b.m_enabled && !b.m_destroyed && go.activeInHierarchy)
                {
                    Enable(b);
                }
            }
        }

        static void Awaken(Component c)
        {
            if (c.m_awoken || c.m_destroyed)
            {
                return;
            }
            c.m_awoken = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                s_behaviours.Add(mb);
                Messages.Invoke(mb, "Awake", null);
            }
        }

        static void Enable(Behaviour b)
        {
            if (b.m_enabledInLoop || b.m_destroyed)
            {
                return;
            }
            b.m_enabledInLoop = true;
            if (b is Animator)
            {
                s_animators.Add((Animator)b);
            }
            if (b is MonoBehaviour)
            {
                Messages.Invoke(b, "OnEnable", null);
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.m_enabledInLoop)
            {
                return;
            }
            b.m_enabledInLoop = false;
            s_animators.Remove(b as Animator);
            if (b is MonoBehaviour)
            {
                Messages.Invoke(b, "OnDisable", null);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_gameObject == null || !b.m_gameObject.activeInHierarchy || s_deferDepth > 0)
            {
                return;
            }
            if (b.m_enabled)
            {
                Awaken(b);
                Enable(b);
            }
            else
            {
                Disable(b);
            }
        }

        static void ActivateComponents(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                Awaken(c);
                Behaviour b = c as Behaviour;
                if (b != null && b.m_enabled && go.activeInHierarchy)
                {
                    Enable(b);
                }
            }
        }

        internal static void ActivateHierarchy(GameObject go)
        {
            if (go.IsAsset)
            {
                return;
            }
            if (s_deferDepth > 0)
            {
                AddDeferredTree(go);
                return;
            }
            ActivateRecursive(go);
        }

        static void AddDeferredTree(GameObject go)
        {
            if (s_deferredSet.Add(go))
            {
                s_deferred.Add(go);
            }
            foreach (Transform child in go.m_transform.m_children)
            {
                AddDeferredTree(child.m_gameObject);
            }
        }

        static void ActivateRecursive(GameObject go)
        {
            if (!go.m_activeSelf || go.m_destroyed)
            {
                return;
            }
            ActivateComponents(go);
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    ActivateRecursive(child.m_gameObject);
                }
            }
        }

        internal static void DeactivateHierarchy(GameObject go)
        {
            DeactivateRecursive(go, true);
        }

        static void DeactivateRecursive(GameObject go, bool root)
        {
            if (!root && !go.m_activeSelf)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b == null)
                {
                    continue;
                }
                Disable(b);
                MonoBehaviour mb = b as MonoBehaviour;
                if (mb != null)
                {
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                DeactivateRecursive(child.m_gameObject, false);
            }
        }

        internal static void ComponentDestroyed(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                Disable(b);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.StopAllCoroutines();
                CancelInvoke(mb, null);
                if (mb.m_awoken)
                {
                    Messages.Invoke(mb, "OnDestroy", null);
                }
                s_behaviours.Remove(mb);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        // ---- Invoke

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            s_invokes.Add(new Invocation { m_target = target, m_method = method, m_time = Time.time + time, m_repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_invokes.RemoveAll(i => i.m_target == (object)target && (method == null || i.m_method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return s_invokes.Exists(i => i.m_target == (object)target && (method == null || i.m_method == method));
        }

        static void RunInvokes()
        {
            foreach (Invocation inv in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(inv) || Time.time < inv.m_time)
                {
                    continue;
                }
                if (Object.IsNull(inv.m_target))
                {
                    s_invokes.Remove(inv);
                    continue;
                }
                if (inv.m_repeat > 0.0f)
                {
                    inv.m_time += inv.m_repeat;
                }
                else
                {
                    s_invokes.Remove(inv);
                }
                Messages.Invoke(inv.m_target, inv.m_method, null);
            }
        }

        // ---- Frames

        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_started && mb.isActiveAndEnabled)
                {
                    Messages.Invoke(mb, message, null);
                }
            }
        }

        internal static void BroadcastAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
                {
                    Messages.Invoke(mb, message, arg == null ? null : new[] { arg });
                }
            }
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (!mb.m_started && mb.isActiveAndEnabled)
                    {
                        mb.m_started = true;
                        any = true;
                        Messages.Invoke(mb, "Start", null);
                    }
                }
            }
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.IsReady(phase))
                {
                    c.Advance();
                }
            }
        }

        static void ProcessDestroys()
        {
            List<KeyValuePair<Object, float>> due = s_pendingDestroy.FindAll(p => p.Value <= Time.time);
            s_pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> p in due)
            {
                if (!Object.IsNull(p.Key))
                {
                    try
                    {
                        p.Key.DestroyNow();
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                    }
                }
            }
        }

        internal static void Step(float frameTime)
        {
            Time.BeginFrame(frameTime);
            Input.BeginFrame();
            SceneManager.ProcessPending();
            RunStarts();
            float scaledDelta = Time.deltaTime;
            while (Time.timeScale > 0.0f && Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixedStep();
                Broadcast("FixedUpdate");
                Physics.Step();
                ResumeCoroutines(Coroutine.Wait.FixedUpdate);
            }
            Time.EndFixedSteps(scaledDelta);
            Broadcast("Update");
            ResumeCoroutines(Coroutine.Wait.Frame);
            RunInvokes();
            // The animators play their controllers' states after the scripts' Update, as the engine's do.
            foreach (Animator animator in s_animators.ToArray())
            {
                if (animator.m_enabledInLoop)
                {
                    animator.StepStates();
                }
            }
            RunStarts();
            Broadcast("LateUpdate");
            // End-of-frame coroutines resume straight after LateUpdate, since this loop renders
            // nothing, whereas Unity resumes them after the frame has been rendered.
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            ProcessDestroys();
            Input.EndFrame();
        }
    }
}
