/*
 * Base class for spell views that move from an origin to a target. Subclasses implement Init and
 * TriggerEffect and call CountDuration each frame to accumulate elapsed seconds. They use
 * GetLerpValue to place trails along the path once the charge phase is over. NotifyEffectEnded
 * raises onEffectEnded once and then drops every subscriber.
 */
using System;
using UnityEngine;
using log4net;

namespace Zeus
{
	public abstract class TargetedSpellView : MonoBehaviour
	{
		public struct SpellViewTarget
		{
			public Vector3 origin;

			public Vector3 target;

			/// <summary>
			/// Added to the flight fraction, so a trail can run ahead of or behind the main
			/// progress.
			/// </summary>
			public float positionOffset;

			public Transform trail;
		}

		private static readonly ILog logger = LogManager.GetLogger(typeof(TargetedSpellView));

		protected float ellapsedDuration;

		public event Action<TargetedSpellView, float> onEffectEnded;

		public int Id
		{
			get;
			set;
		}

		public Simulation.GridVector TargetSimulationPosition
		{
			get;
			set;
		}

		public Simulation.GridVector OriginSimulationPosition
		{
			get;
			set;
		}

		public abstract void Init();

		public abstract void TriggerEffect();

		public long TimeToImpactMillis
		{
			get;
			set;
		}

		public DateTime TriggerTime
		{
			get;
			set;
		}

		public Vector3 OriginWorldPosition
		{
			get;
			set;
		}

		public Vector3 DestinationPosition
		{
			get;
			set;
		}

		public Vector3 ImpactRadius
		{
			get;
			set;
		}

		public TimeSpan ServerClientDelta
		{
			get;
			set;
		}

		public float ChargeDuration
		{
			get;
			set;
		}

		protected virtual float GetLerpValue(SpellViewTarget t)
		{
			// Charge time is excluded. With ChargeDuration 0.5, TimeToImpactMillis 1500 and 1.0s
			// elapsed, the flight has run 500 of 1000 ms, giving 0.5 plus the offset.
			float flightMillisElapsed = Mathf.Max(0f, ellapsedDuration - ChargeDuration) * 1000f;
			float flightMillisTotal = TimeToImpactMillis - ChargeDuration * 1000f;
			// A non-positive flight time becomes 1 ms to avoid dividing by zero, so progress
			// reaches 1 almost as soon as charging ends.
			if (flightMillisTotal <= 0f)
			{
				flightMillisTotal = 1f;
			}
			return Mathf.Clamp01(flightMillisElapsed / flightMillisTotal + t.positionOffset);
		}

		protected void CountDuration()
		{
			ellapsedDuration += Time.deltaTime;
		}

		protected void ToggleChildParticles(GameObject go, bool play)
		{
			ParticleSystem[] componentsInChildren = go.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (play)
				{
					componentsInChildren[i].Play();
				}
				else
				{
					componentsInChildren[i].Stop();
				}
			}
		}

		protected void NotifyEffectEnded(TargetedSpellView view, float waitTimeSeconds)
		{
			if (this.onEffectEnded != null)
			{
				this.onEffectEnded(view, waitTimeSeconds);
				// Clearing the event makes later calls do nothing.
				this.onEffectEnded = null;
			}
		}
	}
}
