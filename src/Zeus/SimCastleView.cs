/*
 * Presents a player's castle with a hero model that turns toward targets and plays animations and
 * audio events on request. A hero object created elsewhere is attached under the hero transform,
 * and its Animator is kept for the animation calls. Each frame the hero eases its yaw toward the
 * last LookAt target; once that target times out, it turns toward the world origin instead.
 * Inspector-set audio keys are exposed to callers, and the hero object goes back to the pool when
 * the component is disabled. The component also runs in edit mode, where the yaw snaps straight to
 * the target.
 */
using UnityEngine;
using Dravetor.Patterns;
using Fabric;

namespace Zeus
{
	[ExecuteInEditMode]
	public class SimCastleView : SimObstacleView, ICastleHero
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SimCastleView));
		/// <summary>
		/// This is how many seconds a LookAt target is held before Update clears it.
		/// </summary>
		private const float ROTATION_RESET_TIME = 5f; 
		[Header("Hero Art Setup")]
		[SerializeField]
		private Transform heroContainer;
		[SerializeField]
		private Transform hero;
		[SerializeField]
		private bool isSecondPlayer;

		[Header("Hero Configuration")]
		[SerializeField]
		private float turnFactor = 10;

		[SerializeField]
		private string defeatAnimationId = "Loose";

		private Vector2 lookAtTarget;
		private float yRotation;
		private Animator heroAnimator;
		private float rotationResetTime;
		private GameObject heroView;
		[SerializeField]
		private string musicKey;

		[SerializeField]
		private string abilityAudioKey;

		[SerializeField]
		private string destoryTowerAudioKey;

		[SerializeField]
		private string loseTowerAudioKey;

		[SerializeField]
		private string idleAudioKey;
		[SerializeField]
		private string placeUnitKey;
		[SerializeField]
		private string loseAudioKey;
		[SerializeField]
		private string winAudioKey;

		public string MusicKey
		{
			get { return musicKey; }
		}

		public string AbilityAudioKey
		{
			get { return abilityAudioKey; }
		}

		public string DestoryTowerAudioKey
		{
			get { return destoryTowerAudioKey; }
		}

		public string LoseTowerAudioKey
		{
			get { return loseTowerAudioKey; }
		}

		public string IdleAudioKey
		{
			get { return idleAudioKey; }
		}

		public string PlaceUnitKey
		{
			get{return placeUnitKey;}
		}

		public string LoseAudioKey
		{
			get { return loseAudioKey; }
		}

		public string WinAudioKey
		{
			get{return winAudioKey;}
		}

		public Transform Hero
		{
			get{ return hero; }
		}

		private void OnDrawGizmos()
		{
			if (hero != null)
			{
				Gizmos.color = Color.green;
				Gizmos.DrawWireSphere(hero.position, 0.1f);
				Gizmos.color = Color.blue;
				Gizmos.DrawWireSphere(transform.position + ProjectileOffset, 0.1f);
			}
		}



		public void OnDisable()
		{
			// The hero object is handed back only while the pool singleton still exists.
			if (heroView != null && UnitySingleton<LazyAssetPoolManager>.Instance != null)
			{
				UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(heroView);
				heroView = null;
			}
		}

		/// <summary>
		/// The countdown keeps falling after expiry, so the target stays at zero every frame until
		/// the next LookAt call.
		/// </summary>
		public void Update()
		{
			rotationResetTime -= Time.deltaTime;
			if (rotationResetTime <= 0)
			{
				lookAtTarget = Vector2.zero;
			}
			UpdatePosition();
		}

		/// <summary>
		/// The bone is searched for under the hero transform. If it is not found, the whole
		/// attached hero view is returned instead, which is null if no view is attached.
		/// </summary>
		public GameObject GetBoneOnHero(string boneName)
		{
			Transform boneTranform = Helper.FindInChildren(hero, boneName);
			if (boneTranform != null)
			{
				return boneTranform.gameObject;
			}

			logger.Error("Failed to find bone: " + boneName);
			return heroView;
		}

		/// <summary>
		/// heroView is stored even when hero is null, but then no Animator is captured and all the
		/// animation methods do nothing. The local transform is reset so the model sits exactly on
		/// the hero anchor.
		/// </summary>
		public void AttachHeroView(GameObject heroGO)
		{
			heroView = heroGO;
			if (hero != null)
			{
				heroAnimator = heroGO.GetComponent<Animator>();
				heroGO.transform.SetParent(hero);
				heroGO.transform.localScale = Vector3.one;
				heroGO.transform.localPosition = Vector3.zero;
				heroGO.transform.localRotation = Quaternion.identity;
			}
		}

		private void UpdatePosition()
		{
			if (hero != null)
			{
				// Atan2(x, y) measures the angle from the +y axis of the plane. For example, a
				// target straight along +x gives 90°, which is used as the yaw.
				float target = Mathf.Atan2(lookAtTarget.x - this.transform.position.x, lookAtTarget.y - this.transform.position.y) * Mathf.Rad2Deg;
				yRotation = Mathf.Lerp(yRotation, target, turnFactor*Time.deltaTime);
				// Outside play mode the eased value is ignored and the hero snaps to the target
				// angle.
				hero.localEulerAngles = new Vector3(0, Application.isPlaying ? yRotation : target, 0);
			}
		}

		public void LookAt(Vector2 target)
		{
 			lookAtTarget = target;
			rotationResetTime = ROTATION_RESET_TIME;
		}

		public void Idle()
		{
			if (heroAnimator != null)
			{
				heroAnimator.SetBool("isInCombat", false);
				heroAnimator.SetTrigger("Idle");
			}
		}

		public void CombatIdle()
		{
			if (heroAnimator != null)
			{
				heroAnimator.SetBool("isInCombat", true);
				heroAnimator.SetTrigger("Combat_Idle");
			}
		}

		[ContextMenu("Celebrate")]
		public void Celebrate()
		{
			if (heroAnimator != null)
			{
				heroAnimator.SetTrigger("Celebrate");
			}
		}

		[ContextMenu("Grief")]
		public void Grief()
		{
			if (heroAnimator != null)
			{
				heroAnimator.SetTrigger("Grief");
			}
		}

		/// <summary>
		/// Thresholds by example: 100 plays bottom, 200 plays mid, and 400 plays top.
		/// </summary>
		public void Point(float yGridPosition)
		{
			if (heroAnimator != null)
			{
				heroAnimator.SetBool("isInCombat", true);
				if (yGridPosition <= 180)
				{
					heroAnimator.SetTrigger("Point_Bottom");
				}
				else if (yGridPosition <= 360)
				{
					heroAnimator.SetTrigger("Point_Mid");
				}
				else
				{
					heroAnimator.SetTrigger("Point_Top");
				}
			}
		}

		public void Taunt()
		{
			if (heroAnimator != null)
			{
				heroAnimator.SetTrigger("Taunt");
			}
		}

		/// <summary>
		/// The win audio event is posted even when there is no animator.
		/// </summary>
		public void Win()
		{
			if (heroAnimator != null)
			{
				heroAnimator.Play("Win");
			}
			EventManager.Instance.PostEvent(winAudioKey);
		}

		public void Lose()
		{
			if(heroAnimator != null)
			{
				heroAnimator.Play(defeatAnimationId);
			}
			EventManager.Instance.PostEvent(loseAudioKey);
		}
		
		/// <summary>
		/// Plays whatever state name is passed in, without checking it against the other triggers.
		/// </summary>
		public void FromServer(string animationId)
		{
			if (heroAnimator != null)
			{
				heroAnimator.Play(animationId);
			}
		}

		public bool IsSecondPlayer
		{
			get { return isSecondPlayer; }
		}

	}
}
