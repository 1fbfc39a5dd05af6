// Stand-in for UnityEngine.MonoBehaviour (Unity engine): script components. Their messages (Awake, OnEnable,
// Start, Update, ...) are found by name and called by the frame loop; coroutines and Invoke run on its frames.
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        internal override void OnActivated()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            if (enabledField && !enableSent && !destroyed && owner.activeInHierarchy)
            {
                enableSent = true;
                EngineLoop.Send(this, "OnEnable");
            }
        }

        internal override void OnBehaviourDisabled()
        {
            if (enableSent)
            {
                enableSent = false;
                EngineLoop.Send(this, "OnDisable");
            }
        }

        internal override void OnDeactivated()
        {
            OnBehaviourDisabled();
            StopAllCoroutines();
        }

        /// <summary>Runs the routine up to its first yield now, then on the frames; null if the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Finish();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.coroutines.Where(c => c.owner == this).ToArray())
            {
                c.Finish();
            }
        }

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, -1f);
        }

        /// <summary>A negative repeatRate calls once. A due call is made on each frame, catching up when the rate is faster than the frames.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.invokes.Add(new EngineLoop.PendingInvoke { target = this, method = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke()
        {
            EngineLoop.invokes.RemoveAll(i => i.target == (object)this);
        }
    }
}
