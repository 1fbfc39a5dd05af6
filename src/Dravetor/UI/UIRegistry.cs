/*
 * Maps unique string IDs to UIRegisterItem components so UI code can find an item by ID or switch
 * the interactable flag of every registered Selectable at once; it is reached through the
 * UnitySingleton Instance, which creates it on first use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Dravetor.Patterns;

namespace Dravetor.UI
{
	/// <summary>
	/// This class manages a lookup dictionary of unique ids for selectables
	/// in the current screen.
	/// </summary>
	public class UIRegistry : UnitySingleton<UIRegistry>
	{
		#region Private Variables

		private Dictionary<string, UIRegisterItem> lookup =
			new Dictionary<string, UIRegisterItem>();

		#endregion 

        ///////////////////////////////////////////////////////////////////////
		// MEMBER METHODS
		///////////////////////////////////////////////////////////////////////

		public void Register(UIRegisterItem item)
		{
			// A second item with an ID already present is logged as an error and not stored, so
			// the first holder keeps the key.
			if(lookup.ContainsKey(item.ID))
			{
				Debug.LogError("A duplicate ID '" + item.ID  + "' exists. " +
					"IDs must be unique.");
				return;
			}

			lookup.Add(item.ID, item);
		}

		public void Unregister(UIRegisterItem item)
		{
			// Removal goes by the item's current ID alone.
			if( ! lookup.ContainsKey(item.ID))
			{
				Debug.LogError("ID '" + item.ID  + "' was not found.");
				return;
			}

			lookup.Remove(item.ID);
		}

		public bool HasItem(string id)
		{
			return lookup.ContainsKey(id);
		}

		public UIRegisterItem GetItemById(string id)
		{
			if( ! lookup.ContainsKey(id))
			{
				return null;
			}

			return lookup[id];
		}

		public void SetAllSelectables(bool interactable)
		{
			foreach(KeyValuePair<string, UIRegisterItem> item in lookup)
			{
				Selectable selectable = item.Value.CurrentSelectable;

				// Items without a Selectable are skipped.
				if(selectable != null)
				{
					selectable.interactable = interactable;
				}
			}
		}
	}
}
