/*
 * Keeps a string ID and a Selectable on a component and mirrors its enabled state into the shared
 * UIRegistry: enabling adds it under its ID, disabling removes it, and changing the ID re-keys the
 * entry.
 */
using UnityEngine;
using UnityEngine.UI;
using Dravetor.Patterns;

namespace Dravetor.UI
{
	public class UIRegisterItem : MonoBehaviour 
	{
		#region Private Variables

		[Header("A Unique ID")]
		[SerializeField]
		private string id;

		[Header("The Selectable to Control")]
		[SerializeField]
		private Selectable selectable;

		#endregion

		#region Public Variables

		public string ID
		{
			get
			{
				return id;
			}

			set
			{
				// Checked with the old ID before it changes, so the entry is removed under the key
				// it was stored with and added back under the new one.
				bool wasRegistered = UIRegistry.Instance.HasItem(id);

				if(wasRegistered)
				{
					UIRegistry.Instance.Unregister(this);
				}

				id = value;

				if(wasRegistered)
				{
					UIRegistry.Instance.Register(this);
				}
			}
		}


		public Selectable CurrentSelectable
		{
			get
			{
				return selectable;
			}
		}
			
		#endregion

		///////////////////////////////////////////////////////////////////////
		// PRIVATE METHODS
		///////////////////////////////////////////////////////////////////////

		private void OnEnable()
		{
			UIRegistry.Instance.Register(this);
		}

		private void OnDisable()
		{
			UIRegistry.Instance.Unregister(this);
		}
	}

}
