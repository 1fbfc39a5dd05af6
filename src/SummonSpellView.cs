/*
 * Plays a timed summon visual. Init attaches particle effects to the hand and sceptre bones and,
 * when a summoning prefab is assigned, places one at the grid cell's world position. Update counts
 * TimeRemaining down each frame. When it reaches zero, Update spawns the summon effect once and
 * stops the earlier particles. Five seconds after that it raises onEffectEnded once. Init reads
 * both bones, Position and IsSecondPlayer, so they must be set before it is called.
 */
using System;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Simulation;

public class SummonSpellView : MonoBehaviour
{
	[SerializeField]
	private GameObject SummonEffectPrefab;

	[SerializeField]
	private GameObject HandEffectPrefab;

	[SerializeField]
	private GameObject SceptreEffectPrefab;

	[SerializeField]
	private GameObject SummoningEffectPrefab;

	private GameObject handParticleEffect;

	private GameObject sceptreParticleEffect;

	private GameObject summonEffect;

	private GameObject summoningParticleEffect;

	/// <summary>
	/// Set once the summon effect has spawned, so the spawn branch runs only on the first frame at
	/// or below zero.
	/// </summary>
	private bool spawnEffectShown;

	public event Action<SummonSpellView> onEffectEnded;

	public int Id
	{
		get;
		set;
	}

	public float TimeRemaining
	{
		get;
		set;
	}

	public GridVector Position
	{
		get;
		set;
	}

	public GameObject HandBone
	{
		get;
		set;
	}

	public GameObject SceptreBone
	{
		get;
		set;
	}

	public bool IsSecondPlayer
	{
		get;
		set;
	}

	public void Init()
	{
		sceptreParticleEffect = UnityEngine.Object.Instantiate(SceptreEffectPrefab);
		// Parenting to the bone makes the effect follow the animated hand or sceptre, and the
		// position copy snaps it onto the bone.
		sceptreParticleEffect.transform.SetParent(SceptreBone.transform);
		sceptreParticleEffect.transform.position = SceptreBone.transform.position;
		handParticleEffect = UnityEngine.Object.Instantiate(HandEffectPrefab);
		handParticleEffect.transform.SetParent(HandBone.transform);
		handParticleEffect.transform.position = HandBone.transform.position;
		// The summoning prefab is optional; when it is absent the field stays null, and Update
		// checks for that.
		if (SummoningEffectPrefab != null)
		{
			summoningParticleEffect = UnityEngine.Object.Instantiate(SummoningEffectPrefab);
			summoningParticleEffect.transform.SetParent(base.transform);
			summoningParticleEffect.transform.position = MapHelper.GridToWorldPosition(Position, IsSecondPlayer);
		}
	}

	private void Update()
	{
		// TimeRemaining keeps falling past zero, and the later end check relies on that.
		TimeRemaining -= Time.deltaTime;
		if (TimeRemaining <= 0f && !spawnEffectShown)
		{
			summonEffect = UnityEngine.Object.Instantiate(SummonEffectPrefab);
			summonEffect.transform.SetParent(base.transform);
			summonEffect.transform.position = MapHelper.GridToWorldPosition(Position, IsSecondPlayer);
			ParticleSystem[] componentsInChildren = sceptreParticleEffect.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].Stop();
			}
			componentsInChildren = handParticleEffect.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].Stop();
			}
			if (summoningParticleEffect != null)
			{
				componentsInChildren = summoningParticleEffect.GetComponentsInChildren<ParticleSystem>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].Stop();
				}
			}
			spawnEffectShown = true;
		}
		// For example, a start value of 2 spawns the effect after about 2 seconds and ends it
		// after about 7 seconds; clearing the event keeps handlers from firing again.
		if (TimeRemaining <= -5f && this.onEffectEnded != null)
		{
			this.onEffectEnded(this);
			this.onEffectEnded = null;
		}
	}
}
