// The frame loop of the Unity engine stand-in: the one entry Unity itself does not have. The player and the
// tests call it to run frames: Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end-of-frame
// coroutines, then the destroys due; and to feed input, a key press or a tap, each held for one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Game time each frame advances by (before Time.timeScale).</summary>
        public static float FrameDeltaTime = 1f / 30f;

        internal static readonly List<Object> liveObjects = new List<Object>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static float realtimeWaitUntil;
        internal static int requestsInFlight;
        internal static bool quitting;
        static bool quitSent;
        static float fixedTime;
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        static readonly Queue<KeyValuePair<KeyCode?, bool>> fed = new Queue<KeyValuePair<KeyCode?, bool>>();

        internal class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float rate;
        }

        public static void RunFrame()
        {
            if (quitting)
            {
                SendQuit();
                return;
            }
            Time.frames++;
            // Every frame adds the same FrameDeltaTime, whatever real time has passed; in Unity
            // deltaTime follows the real length of each frame.
            Time.frameDelta = FrameDeltaTime * Time.timeScale;
            Time.gameTime += Time.frameDelta;
            Time.unscaledGameTime += FrameDeltaTime;
            KeyValuePair<KeyCode?, bool> input = fed.Count > 0 ? fed.Dequeue() : default(KeyValuePair<KeyCode?, bool>);
            Input.Feed(input.Key, input.Value);
            foreach (AsyncOperation operation in operations.ToArray())
            {
                if (operation.isDone)
                {
                    operations.Remove(operation);
                }
            }

            MonoBehaviour[] behaviours = liveObjects.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            Time.inFixedUpdate = true;
            while (fixedTime + Time.fixedDeltaTime <= Time.gameTime)
            {
                fixedTime += Time.fixedDeltaTime;
                SendToRunning(behaviours, "FixedUpdate");
            }
            Time.inFixedUpdate = false;
            SendToRunning(behaviours, "Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && !c.WaitsForEndOfFrame && c.Ready)
                {
                    c.Step();
                }
            }
            RunInvokes();
            SendToRunning(behaviours, "LateUpdate");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.WaitsForEndOfFrame)
                {
                    c.Step();
                }
            }
            foreach (KeyValuePair<Object, float> due in pendingDestroys.Where(d => d.Value <= Time.gameTime).ToArray())
            {
                pendingDestroys.Remove(due);
                DestroyNow(due.Key);
            }
            if (quitting)
            {
                SendQuit();
            }
        }

        /// <summary>A key is pressed and let go: Input reports it on the next frame not taken by earlier input.</summary>
        public static void PressKey(KeyCode key)
        {
            fed.Enqueue(new KeyValuePair<KeyCode?, bool>(key, false));
        }

        /// <summary>The screen is tapped: Input reports a touch and a left click on the next frame not taken by
        /// earlier input.</summary>
        public static void Tap()
        {
            fed.Enqueue(new KeyValuePair<KeyCode?, bool>(null, true));
        }

        /// <summary>The player's window gains or loses focus: each running behaviour gets OnApplicationFocus.</summary>
        public static void SetFocus(bool focused)
        {
            foreach (MonoBehaviour b in liveObjects.OfType<MonoBehaviour>().ToArray())
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    Send(b, "OnApplicationFocus", focused);
                }
            }
        }

        static void SendQuit()
        {
            if (quitSent)
            {
                return;
            }
            quitSent = true;
            foreach (MonoBehaviour b in liveObjects.OfType<MonoBehaviour>().ToArray())
            {
                Send(b, "OnApplicationQuit");
            }
            PlayerPrefs.Save();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !quitting; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Runs frames until done() holds (true) or maxFrames have run or the application quit (false).
        /// While real time or real I/O is awaited, it sleeps a little between frames.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                {
                    return true;
                }
                if (quitting)
                {
                    return false;
                }
                RunFrame();
                if (requestsInFlight > 0 || Time.realtimeSinceStartup < realtimeWaitUntil)
                {
                    Thread.Sleep(2);
                }
            }
            return done();
        }

        /// <summary>Destroys every object and clears coroutines, invokes, time, scenes and the quit state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in liveObjects.OfType<GameObject>().Where(g => g.transform.parent == null).ToArray())
            {
                DestroyNow(go);
            }
            foreach (Object o in liveObjects.ToArray())
            {
                o.destroyed = true;
            }
            liveObjects.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            invokes.Clear();
            operations.Clear();
            realtimeWaitUntil = 0f;
            fixedTime = 0f;
            quitting = false;
            quitSent = false;
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            PlayerPrefs.Unload();
            Instantiation.ForgetAssets();
            fed.Clear();
            Input.Feed(null, false);
        }

        static void SendToRunning(MonoBehaviour[] behaviours, string message)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    Send(b, message);
                }
            }
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke invoke in invokes.ToArray())
            {
                while (invokes.Contains(invoke) && invoke.due <= Time.gameTime)
                {
                    if (invoke.target.destroyed)
                    {
                        invokes.Remove(invoke);
                        break;
                    }
                    if (invoke.rate > 0f)
                    {
                        invoke.due += invoke.rate;
                    }
                    else
                    {
                        invokes.Remove(invoke);
                    }
                    Send(invoke.target, invoke.method);
                }
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, Type[] parameters)
        {
            var key = new KeyValuePair<Type, string>(type, name + parameters.Length);
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                }
                messages[key] = method;
            }
            return method;
        }

        /// <summary>Calls the named message if the behaviour has it; an exception is logged, as Unity logs it.
        /// A message returning IEnumerator runs as a coroutine.</summary>
        internal static void Send(MonoBehaviour target, string name, params object[] args)
        {
            MethodInfo method = FindMessage(target.GetType(), name, args.Select(a => a.GetType()).ToArray());
            if (method == null)
            {
                return;
            }
            try
            {
                var routine = method.Invoke(target, args) as IEnumerator;
                if (routine != null)
                {
                    target.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Destroys an object now: OnDisable and OnDestroy as Unity sends them, then it equals null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            // A Transform passed here matches none of the branches below, so nothing happens;
            // Unity refuses to destroy a Transform and logs an error.
            var go = obj as GameObject;
            var component = obj as Component;
            if (go != null)
            {
                if (go.activeInHierarchy)
                {
                    go.Activate(false);
                }
                var all = go.GetComponentsInChildren<Component>(true);
                foreach (MonoBehaviour b in all.OfType<MonoBehaviour>())
                {
                    if (b.awoken && !b.destroyed)
                    {
                        Send(b, "OnDestroy");
                    }
                }
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                foreach (Component c in all)
                {
                    Forget(c.gameObject);
                    Forget(c);
                }
            }
            else if (component != null && !(component is Transform))
            {
                var b = component as MonoBehaviour;
                if (b != null)
                {
                    b.OnDeactivated();
                    if (b.awoken)
                    {
                        Send(b, "OnDestroy");
                    }
                }
                component.gameObject.components.Remove(component);
                Forget(component);
            }
            else if (component == null)
            {
                Forget(obj);
            }
        }

        static void Forget(Object obj)
        {
            obj.destroyed = true;
            liveObjects.Remove(obj);
            var b = obj as MonoBehaviour;
            if (b != null)
            {
                invokes.RemoveAll(i => i.target == (object)b);
                coroutines.RemoveAll(c => c.owner == (object)b);
            }
        }
    }
}
