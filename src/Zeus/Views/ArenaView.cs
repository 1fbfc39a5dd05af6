/*
 * Starts and stops the arena's ambiance sound through Fabric's EventManager, skipping both when no
 * event name is set, and plays a one-off clash effect.
 */
using UnityEngine;
using System.Collections;

using Fabric;

namespace Zeus.Views
{
	public class ArenaView : MonoBehaviour
	{
		[SerializeField]
		private string ambianceSoundEvent = null;

		public void BringIn()
		{
			if (!string.IsNullOrEmpty(ambianceSoundEvent))
			{
				EventManager.Instance.PostEvent(ambianceSoundEvent);
			}
		}

		public IEnumerator PlayIslandClashVFX (GameObject clashVFX, float delay)
		{
			yield return new WaitForSeconds(delay);

			GameObject vfx = Instantiate(clashVFX) as GameObject;
			// Waits one particle cycle plus 0.01 s before destroying the instance.
			yield return new WaitForSeconds(vfx.GetComponent<ParticleSystem>().duration + 0.01f);

			Destroy(vfx);
		}

		public void Dismiss()
		{
			if (!string.IsNullOrEmpty(ambianceSoundEvent))
			{
				EventManager.Instance.PostEvent(ambianceSoundEvent, EventAction.StopSound);
			}
		}
		
	}
}
