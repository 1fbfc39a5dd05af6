/*
 * Singleton component that lets code without its own MonoBehaviour start and stop coroutines. They
 * run on this object and stop if it is deactivated or destroyed.
 */
using log4net;
using System.Collections.Generic;

using System.Collections;
using UnityEngine;

namespace Dravetor.Patterns
{
    [DisallowMultipleComponent]
    public class CoroutineManager : UnitySingleton<CoroutineManager>
    {
        public Coroutine BeginCoroutine(IEnumerator coroutine)
        {
            return StartCoroutine(coroutine);
        }

        public void StopCorountine(Coroutine coroutine)
        {
            StopCoroutine(coroutine);
        }
    }
}
