using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Zeus.Particles
{
    /// <summary>
    /// Minimal container of a particle system which gives us the ability to
    /// change the sort order
    /// </summary>
    public class ParticleSystemContainer : MonoBehaviour
    {
        [SerializeField]
        private GameObject prefab;

        public int SortingOrder { get; set; }

        private ParticleSystemGroup instance;

        [ContextMenu("Emit")]
        public void Emit()
        {
            // Emitted under this transform; then every renderer is given SortingOrder, overriding
            // the height-based order the manager set.
            this.instance = ParticleManager.Instance.Instantiate(this.prefab, this.transform, Vector3.zero, Vector3.one);
            Renderer[] renderComponents = this.instance.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < renderComponents.Length; i++)
            {
                renderComponents[i].sortingOrder = this.SortingOrder;
            }
        }

        // Clean up particle behaviour when we deactivate. We want to remove all unit spawn effects as some
        // particles are children of their container and hence will have the ambient environment layered on top
        private void OnDisable()
        {
            // Only the last emitted instance is tracked, so earlier emissions are not stopped
            // here.
            if(this.instance != null)
            {
                this.instance.Stop(true, ParticleSystemStopBehavior.StopEmitting, true);
                this.instance = null;
            }
        }
    }
}
