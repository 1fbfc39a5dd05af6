using System.Collections;
using UnityEngine;

namespace Zeus.Particles
{
	/// <summary>
	/// The particle systems of one effect prefab, played, stopped, looped and sorted together.
	/// Setup collects them, so systems added to the object later are not part of the group.
	/// </summary>
	public class ParticleSystemGroup : MonoBehaviour
	{
		private ParticleSystem[] particleSystems = new ParticleSystem[0];

		public void Setup()
		{
			particleSystems = GetComponentsInChildren<ParticleSystem>();
		}

		/// <summary>
		/// Alive while any of its systems still plays.
		/// </summary>
		public bool IsAlive()
		{
			for (int i = 0; i < particleSystems.Length; ++i)
			{
				if (particleSystems[i] != null && particleSystems[i].isPlaying)
				{
					return true;
				}
			}
			return false;
		}

		public void Play()
		{
			for (int i = 0; i < particleSystems.Length; ++i)
			{
				particleSystems[i].Play();
			}
		}

		/// <summary>
		/// With stopLooping the systems also stop looping, so a later Play runs them once.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior, bool stopLooping)
		{
			if (stopLooping)
			{
				SetLoop(false);
			}

			for (int i = 0; i < particleSystems.Length; ++i)
			{
				particleSystems[i].Stop(withChildren, stopBehavior);
			}
		}

		public void Stop(bool withChildren)
		{
			Stop(withChildren, ParticleSystemStopBehavior.StopEmitting, true);
		}

		public void Stop(float delaySeconds, bool withChildren)
		{
			StartCoroutine(StopAfterDelay(delaySeconds, withChildren));
		}

		private IEnumerator StopAfterDelay(float delaySeconds, bool withChildren)
		{
			yield return new WaitForSeconds(delaySeconds);
			Stop(withChildren);
		}

		public void SetLoop(bool loop)
		{
			for (int i = 0; i < particleSystems.Length; ++i)
			{
				var main = particleSystems[i].main;
				main.loop = loop;
			}
		}

		public void SetSortingOrder(int sortingOrder)
		{
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; ++i)
			{
				renderers[i].sortingOrder = sortingOrder;
			}
		}
	}
}
