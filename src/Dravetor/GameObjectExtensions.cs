/*
 * Hands a GameObject to the pool manager singleton, which pools or destroys it.
 */
using UnityEngine;
using Dravetor.Patterns;

namespace Dravetor
{
    public static class GameObjectExtensions
    {
        public static void PoolDestroyAndReturn(this GameObject gameObject)
        {
            UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(gameObject);
        }
    }
}
