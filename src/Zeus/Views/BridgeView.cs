/*
 * Plays the bridge intro: BringIn hides both bridges and their dust anchors, posts the intro
 * sound, and after startDelay re-shows the bridges and plays the Animator state. The two OnBringIn
 * methods each reveal one anchor and spawn a dust effect under it, and nothing happens for a null
 * anchor.
 */
using UnityEngine;
using Fabric;

namespace Zeus.Views
{
	public class BridgeView : MonoBehaviour
	{
		[SerializeField]
		private GameObject topBridge = null;
		[SerializeField]
		private GameObject bottomBridge = null;
		[SerializeField]
		private string animationId = "Bridges_Intro";
		[SerializeField]
		private GameObject bridgeDustPrefab = null;
		[SerializeField]
		private Transform bridgeTop = null;
		[SerializeField]
		private Transform bridgeBottom = null;

		[Header("SFX")]
		[SerializeField]
		private string sfxId = "gameintro";
		
		public void BringIn(float startDelay)
		{
			topBridge.SetActive(false);
			bottomBridge.SetActive(false);
			if(bridgeTop != null)
				bridgeTop.gameObject.SetActive(false);
			if(bridgeBottom != null)
				bridgeBottom.gameObject.SetActive(false);

			if (!string.IsNullOrEmpty(sfxId))
			{
				EventManager.Instance.PostEvent(sfxId);
			}

			// Invoke looks the method up by name, so renaming PlayAnimation breaks this call
			// without a compile error.
			Invoke("PlayAnimation", startDelay);
		}

		public void OnBringInFirstBridge(float dummy)
		{
			if(bridgeTop!=null)
			{
				bridgeTop.gameObject.SetActive(true);
				var clone = GameObject.Instantiate(bridgeDustPrefab);
				clone.transform.SetParent(bridgeTop);
				// Zero position and unit scale center the dust on the anchor after reparenting.
				clone.transform.localPosition = Vector3.zero;
				clone.transform.localScale = Vector3.one;
			}
		}
		public void OnBringInSecondBridge(float dummy)
		{
			if(bridgeBottom != null)
			{
				bridgeBottom.gameObject.SetActive(true);
				var clone = GameObject.Instantiate(bridgeDustPrefab);
				clone.transform.SetParent(bridgeBottom);
				clone.transform.localPosition = Vector3.zero;
				clone.transform.localScale = Vector3.one;
			}
		}

		private void PlayAnimation()
		{
			topBridge.SetActive(true);
			bottomBridge.SetActive(true);

			Animator animator = GetComponent<Animator>();
			if(animator != null)
			{
				animator.Play(animationId);
			}
		}
	}
}
