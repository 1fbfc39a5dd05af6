/*
 * Drives a sibling ProgressBar from health values: 30 of 120 fills a quarter, and zero max health
 * leaves the bar unchanged.
 */
using UnityEngine;
using DG.Tweening;
using Zeus.Messaging;


namespace Zeus.UI
{
	[RequireComponent(typeof(ProgressBar))]
	public class UnitHealth : MonoBehaviour
	{
		private ProgressBar healthBar;

		private void Start()
		{
			healthBar = GetComponent<ProgressBar>();
		}

		private void OnHealthChanged(int currentHealth, int maxHeath)
		{
			if (healthBar && maxHeath != 0)
			{
				healthBar.SetFill((float)currentHealth / maxHeath);
			}
		}
	}
}
