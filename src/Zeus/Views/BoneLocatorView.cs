/*
 * Exposes a read-only locator id set in the inspector.
 */
using UnityEngine;

namespace Zeus.Views
{
	public class BoneLocatorView : MonoBehaviour
	{
		[SerializeField]
		private string locatorId;
		public string LocatorId
		{
			get { return locatorId; }
		}
	}
}
