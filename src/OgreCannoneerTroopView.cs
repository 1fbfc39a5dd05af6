/*
 * Drives a two-cannon troop's missile effects, alternating between a left and a right cannon bone
 * for each shot. PlayPreLaunchEffect flips the side and spawns the charge effect on that bone.
 * PlayLaunchEffect then stops the charge effect and spawns the launch effect on the same bone, so
 * the two calls are meant to come in that order. Both bones are looked up by name on first use and
 * cached.
 */
using Dravetor.Patterns;
using UnityEngine;
using Zeus;

public class OgreCannoneerTroopView : SimTroopView
{
	private enum FiringDirection { eRight, eLeft };

	
	[Space(10)]
	[Header("Missile VFX")]
	[SerializeField] private GameObject preLaunchEffectPrefab;
	[SerializeField] private GameObject launchEffectPrefab;

	private Transform leftCannonBone  = null;
	private Transform rightCannonBone = null;

	private GameObject preLaunchEffect;
	private GameObject launchEffect;

	/// <summary>
	/// Starts on the left, so the swap in the first pre-launch call makes the first shot fire from
	/// the right cannon.
	/// </summary>
	private FiringDirection currentDirection = FiringDirection.eLeft;
	
	private void InitBones()
	{
		if (leftCannonBone == null)
		{
			leftCannonBone = Helper.FindInChildren(transform, "OgreCanLP_RIG_CannonBall_Left_SHJnt");
		}

		if(rightCannonBone == null)
		{
			rightCannonBone = Helper.FindInChildren(transform, "OgreCanLP_RIG_CannonBall_Right_SHJnt");
		}
	}

	private Transform GetCurrentCannon()
	{
		return currentDirection == FiringDirection.eRight ? rightCannonBone : leftCannonBone;
	}

	private void SwapCannon()
	{
		currentDirection = currentDirection == FiringDirection.eRight ? FiringDirection.eLeft : FiringDirection.eRight;
	}

	/// <summary>
	/// The side is swapped before the cannon is picked, so shots alternate right, left, right. Any
	/// launch effect still running is stopped and its reference dropped before the new charge
	/// effect is spawned.
	/// </summary>
	public void PlayPreLaunchEffect()
	{
		if (preLaunchEffectPrefab == null)
		{
			return;
		}

		InitBones();

		SwapCannon();

		Transform cannon = GetCurrentCannon();
		if (launchEffect != null)
		{
			ParticleSystem[] particleSystems = launchEffect.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particleSystems.Length; i++)
			{
				particleSystems[i].Stop();
			}

			launchEffect = null;
		}

		preLaunchEffect = GameObject.Instantiate(preLaunchEffectPrefab);
		preLaunchEffect.transform.SetParent(cannon);
		// SetParent keeps the world position, so the effect is moved explicitly onto the bone.
		preLaunchEffect.transform.position = cannon.position;
		
		ParticleSystem[] preLaunchParticles = preLaunchEffect.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < preLaunchParticles.Length; i++)
		{
			preLaunchParticles[i].Play();
		}
	}

	/// <summary>
	/// There is no swap here, so the effect reuses the side chosen by the last PlayPreLaunchEffect
	/// call.
	/// </summary>
	public void PlayLaunchEffect()
	{
		if(launchEffectPrefab == null)
		{
			return;
		}

		InitBones();

		if (preLaunchEffect != null)
		{
			ParticleSystem[] particleSystems = preLaunchEffect.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particleSystems.Length; i++)
			{
				particleSystems[i].Stop();
			}

			preLaunchEffect = null;
		}

		Transform cannon = GetCurrentCannon();
		
		launchEffect = GameObject.Instantiate(launchEffectPrefab);
		launchEffect.transform.SetParent(cannon);
		launchEffect.transform.position = cannon.position;

		ParticleSystem[] launchParticles = launchEffect.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < launchParticles.Length; i++)
		{
			launchParticles[i].Play();
		}
	}
}
