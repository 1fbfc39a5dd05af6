// Stand-in for the EPS in-house SDK (EPS.PrefabLink): a placeholder that holds its prefab and hands out an instance of it in its place.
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
            GameObject instance = Instantiate(prefab);
            instance.transform.SetParent(transform.parent, false);
            return instance;
        }
    }
}
