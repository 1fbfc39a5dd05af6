// Stand-in for the EPS in-house SDK (EPS.PrefabLink): a placeholder that holds its prefab and hands out an instance of it in its place.
// A link with no prefab set (as on a blank prefab placeholder) holds a blank placeholder prefab.
using UnityEngine;

namespace EPS
{
    public class PrefabLink : MonoBehaviour
    {
        [SerializeField]
        private GameObject prefab;

        void Awake()
        {
            gameObject.SetActive(false);
        }

        public GameObject GetPrefabInstance()
        {
            if (prefab == null)
            {
                prefab = Instantiation.Placeholder(name);
            }
            GameObject instance = Instantiate(prefab);
            instance.transform.SetParent(transform.parent, false);
            return instance;
        }
    }
}
