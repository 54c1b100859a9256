// Host-side frame driver standing in for Unity's player loop (not a Unity API), and Unity's Time.
// Step(dt) runs one frame: pending Start, fixed steps (FixedUpdate, 2D trigger pass, WaitForFixedUpdate),
// Update, coroutines, LateUpdate, WaitForEndOfFrame, deferred Destroy, then Input.OnFrameEnd().
// Messages are found by reflection (private too, base classes too) and cached per type. Exceptions thrown
// by game code are logged, as Unity does, and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static bool InFixedStep;
        internal static float DeltaTimeValue;

        public static float deltaTime
        {
            get { return InFixedStep ? fixedDeltaTime : DeltaTimeValue; }
        }

        public static float unscaledDeltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static float realtimeSinceStartup { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> PendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache = new Dictionary<(Type, string), MethodInfo>();
        private static float _fixedAccumulator;

        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.DeltaTimeValue = deltaTime * Time.timeScale;
            Time.time += Time.DeltaTimeValue;
            Time.realtimeSinceStartup += deltaTime;

            SendToAll(null);
            _fixedAccumulator += Time.DeltaTimeValue;
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.InFixedStep = true;
                SendToAll("FixedUpdate");
                Physics2D.Simulate();
                ResumeCoroutines(0);
                Time.InFixedStep = false;
            }

            SendToAll("Update");
            ResumeCoroutines(1);
            SendToAll("LateUpdate");
            ResumeCoroutines(2);
            RunDueDestroys();
            Input.OnFrameEnd();
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (int steps = Mathf.CeilToInt(seconds / deltaTime - 1e-3f); steps > 0; steps--)
                Step(deltaTime);
        }

        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (!go.Destroyed && go.transform.parent == null)
                    DestroyNow(go);
            }

            foreach (GameObject go in Objects)
            {
                go.Destroyed = true;
                foreach (Component component in go.Components)
                    component.Destroyed = true;
            }

            Objects.Clear();
            Coroutines.Clear();
            PendingDestroys.Clear();
            Physics2D.Clear();
            _fixedAccumulator = 0f;
            Time.frameCount = 0;
            Time.DeltaTimeValue = Time.unscaledDeltaTime = 0f;
            Time.time = Time.realtimeSinceStartup = 0f;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
        }

        // Calls the message on every enabled behaviour of every active object (null: only pending Starts).
        private static void SendToAll(string message)
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.Destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component component in go.Components.ToArray())
                {
                    if (message == "LateUpdate" && component is TrailRenderer)
                    {
                        SendMessage(component, message);
                        continue;
                    }
                    if (!(component is MonoBehaviour behaviour) || behaviour.Destroyed || !behaviour.EnabledValue
                        || !go.activeInHierarchy)
                        continue;
                    if (!behaviour.Started)
                    {
                        behaviour.Started = true;
                        if (SendMessage(behaviour, "Start") is IEnumerator routine)
                            StartCoroutine(behaviour, routine, null);
                    }

                    if (message != null && !behaviour.Destroyed && behaviour.EnabledValue && go.activeInHierarchy)
                        SendMessage(behaviour, message);
                }
            }
        }

        internal static MethodInfo FindMessage(Type type, string message)
        {
            if (MessageCache.TryGetValue((type, message), out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public
                                                          | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == message)
                    {
                        found = method;
                        break;
                    }
                }
            }

            MessageCache[(type, message)] = found;
            return found;
        }

        internal static object SendMessage(object target, string message, object argument = null)
        {
            MethodInfo method = FindMessage(target.GetType(), message);
            if (method == null)
                return null;
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // A GameObject became active or inactive in the hierarchy: Awake/OnEnable or OnDisable down its children.
        internal static void ActiveInHierarchyChanged(GameObject go, bool active)
        {
            if (active)
            {
                if (!go.activeInHierarchy || go.Destroyed)
                    return;
                foreach (Component component in go.Components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && !behaviour.Awoken && go.activeInHierarchy)
                    {
                        behaviour.Awoken = true;
                        SendMessage(behaviour, "Awake");
                    }
                }

                foreach (Component component in go.Components.ToArray())
                {
                    if (component is Behaviour behaviour)
                        EnabledChanged(behaviour);
                }

                foreach (Transform child in go.transform.Children.ToArray())
                {
                    if (child.gameObject.activeSelf)
                        ActiveInHierarchyChanged(child.gameObject, true);
                }
            }
            else
            {
                foreach (Component component in go.Components.ToArray())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        Disable(behaviour);
                        StopCoroutines(behaviour);
                    }
                }

                foreach (Transform child in go.transform.Children.ToArray())
                {
                    if (child.gameObject.activeSelf)
                        ActiveInHierarchyChanged(child.gameObject, false);
                }
            }
        }

        // Brings OnEnable/OnDisable in line with the behaviour's enabled flag and its object's state.
        internal static void EnabledChanged(Behaviour component)
        {
            if (!(component is MonoBehaviour behaviour) || behaviour.Destroyed)
                return;
            if (behaviour.EnabledValue && behaviour.gameObject.activeInHierarchy)
            {
                if (behaviour.EnabledCalled)
                    return;
                if (!behaviour.Awoken)
                {
                    behaviour.Awoken = true;
                    SendMessage(behaviour, "Awake");
                }

                behaviour.EnabledCalled = true;
                SendMessage(behaviour, "OnEnable");
            }
            else
            {
                Disable(behaviour);
            }
        }

        private static void Disable(MonoBehaviour behaviour)
        {
            if (!behaviour.EnabledCalled)
                return;
            behaviour.EnabledCalled = false;
            SendMessage(behaviour, "OnDisable");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                return null;
            if (owner.Destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the the game object '" + owner.name
                                 + "' is inactive!");
                return null;
            }

            var coroutine = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
            coroutine.Stack.Push(routine);
            Coroutines.Add(coroutine);
            Resume(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            coroutine.Done = true;
            Coroutines.Remove(coroutine);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (ReferenceEquals(coroutine.Owner, owner))
                    StopCoroutine(coroutine);
            }
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        private static void Resume(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                IEnumerator top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(coroutine);
                    return;
                }

                if (coroutine.Done)
                    return;
                if (!moved)
                {
                    coroutine.Stack.Pop();
                    if (coroutine.Stack.Count > 0)
                        continue;
                    StopCoroutine(coroutine);
                    foreach (Coroutine waiter in Coroutines.ToArray())
                    {
                        if (waiter.Waiting == coroutine && !waiter.Done)
                            Resume(waiter);
                    }

                    return;
                }

                object yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    coroutine.Stack.Push(nested);
                    continue;
                }

                coroutine.Waiting = yielded;
                coroutine.YieldFrame = Time.frameCount;
                coroutine.ResumeTime = yielded is WaitForSeconds wait ? Time.time + wait.Seconds : 0f;
                if (!(yielded is CustomYieldInstruction || yielded is AsyncOperation || yielded is Coroutine)
                    || !IsReady(yielded, coroutine))
                    return;
            }
        }

        private static bool IsReady(object yielded, Coroutine coroutine)
        {
            switch (yielded)
            {
                case WaitForSeconds _:
                    return Time.time >= coroutine.ResumeTime;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.Done;
                case WaitForFixedUpdate _:
                case WaitForEndOfFrame _:
                    return false;
                default:
                    return true;
            }
        }

        // Phase 0: after a fixed step; 1: after Update; 2: at the end of the frame.
        private static void ResumeCoroutines(int phase)
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                object waiting = coroutine.Waiting;
                int waitPhase = waiting is WaitForFixedUpdate ? 0 : waiting is WaitForEndOfFrame ? 2 : 1;
                if (coroutine.Done || waitPhase != phase
                    || phase == 1 && (coroutine.YieldFrame >= Time.frameCount || !IsReady(waiting, coroutine)))
                    continue;
                Resume(coroutine);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDueDestroys()
        {
            for (int i = 0; i < PendingDestroys.Count; i++)
            {
                if (PendingDestroys[i].Value > Time.time)
                    continue;
                Object obj = PendingDestroys[i].Key;
                PendingDestroys.RemoveAt(i--);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.Destroyed)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    ActiveInHierarchyChanged(go, false);
                Transform parent = go.transform.parent;
                if (parent != null)
                    parent.Children.Remove(go.transform);
                go.transform.ParentRef = null;
                DestroyHierarchy(go);
            }
            else if (obj is Component component && !(obj is Transform))
            {
                if (component is MonoBehaviour behaviour)
                {
                    Disable(behaviour);
                    StopCoroutines(behaviour);
                    if (behaviour.Awoken)
                        SendMessage(behaviour, "OnDestroy");
                }

                component.Destroyed = true;
                component.gameObject.Components.Remove(component);
            }
            else if (!(obj is Component))
            {
                obj.Destroyed = true;
            }
        }

        private static void DestroyHierarchy(GameObject go)
        {
            foreach (Component component in go.Components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    StopCoroutines(behaviour);
                    if (behaviour.Awoken)
                        SendMessage(behaviour, "OnDestroy");
                }
            }

            go.Destroyed = true;
            foreach (Component component in go.Components)
                component.Destroyed = true;
            Objects.Remove(go);
            foreach (Transform child in go.transform.Children.ToArray())
                DestroyHierarchy(child.gameObject);
        }
    }
}
