/*
 * Records which prefab an instance came from. After a scene load, an instance not sitting idle in
 * the pool is handed back to the pool manager.
 */
using UnityEngine;

namespace Dravetor.Patterns
{
    public class LazyAssetItem : MonoBehaviour
    {
        public GameObject Prefab { get; set; }

        void OnDestroy()
        {
            this.Prefab = null;
        }

        void OnLevelWasLoaded()
        {
            if(!UnitySingleton<LazyAssetPoolManager>.Instance.IsInstanceInPool(this.gameObject))
            {
                UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(this.gameObject);
            }
        }
    }
}
