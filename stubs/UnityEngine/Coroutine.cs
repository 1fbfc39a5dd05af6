// Stand-in for UnityEngine.Coroutine and the yield instructions (Unity engine): a routine run over the frames,
// resumed according to what it yields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitingOn;
        float resumeAt;
        int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Finish()
        {
            done = true;
            EngineLoop.coroutines.Remove(this);
        }

        internal bool WaitsForEndOfFrame { get { return waitingOn is WaitForEndOfFrame; } }

        internal bool Ready
        {
            get
            {
                if (Time.frameCount < resumeFrame)
                {
                    return false;
                }
                if (waitingOn is WaitForSeconds)
                {
                    return Time.time >= resumeAt;
                }
                if (waitingOn is Coroutine)
                {
                    return ((Coroutine)waitingOn).done;
                }
                if (waitingOn is AsyncOperation)
                {
                    return ((AsyncOperation)waitingOn).isDone;
                }
                return true;
            }
        }

        /// <summary>Runs until the routine yields something to wait for. Nested routines run in place.</summary>
        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Finish();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    stack.Push((IEnumerator)current);
                    continue;
                }
                waitingOn = current;
                resumeFrame = Time.frameCount + 1;
                if (current is WaitForSeconds)
                {
                    resumeAt = Time.time + ((WaitForSeconds)current).seconds;
                }
                return;
            }
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield that keeps the coroutine waiting while keepWaiting is true.</summary>
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>Waits in real time, unaffected by Time.timeScale and by the fixed frame time.</summary>
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtimeSinceStartup + time;
            // Unlike Unity, this also records the end time, so EngineLoop.RunUntil sleeps between
            // frames until that time passes.
            EngineLoop.realtimeWaitUntil = Math.Max(EngineLoop.realtimeWaitUntil, until);
        }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        internal Func<bool> doneWhen;

        internal AsyncOperation(Func<bool> doneWhen)
        {
            this.doneWhen = doneWhen;
            EngineLoop.operations.Add(this);
        }

        /// <summary>
        /// Unity's AsyncOperation also reports progress and raises a completed event; this stub has
        /// only isDone.
        /// </summary>
        public bool isDone { get { return doneWhen(); } }

        /// <summary>An operation that is done from the next frame on.</summary>
        internal static AsyncOperation NextFrame()
        {
            int frame = Time.frameCount + 1;
            return new AsyncOperation(() => Time.frameCount >= frame);
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        /// <summary>
        /// Done from creation, with the asset already set; in Unity a load request may still be
        /// loading on later frames.
        /// </summary>
        internal ResourceRequest(Object asset) : base(() => true) { this.asset = asset; }

        public Object asset { get; private set; }
    }
}
