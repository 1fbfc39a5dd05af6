/*
 * Flies a UI coin from one transform to another along a quadratic Bezier arc, popping its scale in
 * over the first tenth of the duration. The object stays hidden until the delayed position tween
 * starts, and then the optional start and completion callbacks fire.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Simulation;

namespace Zeus.Views
{
	public class AnimatedCoin : MonoBehaviour
	{
		private const float Z_DEPTH = -200;
		private Vector3 startPosition;
		private Vector3 targetPosition;
		private float parabolicMidpointPercentage;
		private float parabolicMidpointHeight;
		private float tweenPositionTime;

		public void AnimateTo(Transform from, Transform to, float duration, float delay, float percentage = 0.5f, float height = 1f, Action onStart = null, Action onComplete = null)
		{
			startPosition = from.position;
			targetPosition = to.position;

			parabolicMidpointPercentage = percentage;
			parabolicMidpointHeight = height;
			tweenPositionTime = 0;

			RectTransform rectTransform = transform as RectTransform;
			// Keeps local x and y but sets local z to Z_DEPTH.
			rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, rectTransform.localPosition.y, Z_DEPTH);

			rectTransform.localScale = Vector3.zero;

			gameObject.SetActive(false);
			float scaleTime = duration * 0.1f;
			rectTransform.DOScale(Vector3.one, scaleTime).SetDelay(delay);
			// Tweens a 0 to 1 parameter rather than the position, so every step recomputes the
			// point on the curve.
			DOTween.To(() => tweenPositionTime, x => 
				{
					tweenPositionTime = x;
					transform.position = GetPositionAtTime(tweenPositionTime);
				}, 1, duration).SetDelay(delay).OnStart(()=>
				{
					gameObject.SetActive(true); 
					if(onStart != null)
					{
						onStart();
					}
				}).OnComplete(()=>
				{
					if(onComplete != null)
					{
						onComplete();
					}
				});
		}

		private Vector3 GetPositionAtTime(float t, float strength = 1f)
		{
			// The control point sits at the given fraction between the ends, raised by height;
			// e.g. t = 0.5 weights start, control and target by 0.25, 0.5 and 0.25.
			Vector3 P1 = Vector3.Lerp(startPosition, targetPosition, parabolicMidpointPercentage);
			P1.y += parabolicMidpointHeight * strength;
			Vector3 v1 = (1.0f - t) * (1.0f - t) * startPosition;
			Vector3 v2 = 2.0f * t * (1.0f - t) * P1;
			Vector3 v3 = t * t * targetPosition;
			return v1 + v2 + v3;
		}
	}
}
