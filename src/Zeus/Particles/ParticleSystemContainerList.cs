/*
 * Calls Emit on each ParticleSystemContainer in its serialized array, in array order; a null array
 * emits nothing.
 */
using UnityEngine;

namespace Zeus.Particles
{
	public class ParticleSystemContainerList : MonoBehaviour 
    {
        [SerializeField]
        private ParticleSystemContainer[] particleSystems;

		public void Emit()
		{
            if(this.particleSystems != null)
            {
                for(var i = 0; i < this.particleSystems.Length; i++)
                {
                    this.particleSystems[i].Emit();
                }
            }
        }
	}
}
