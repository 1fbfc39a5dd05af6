using UnityEngine;

/// <summary>
/// Finds objects by name or type below a transform, searching the whole hierarchy depth first and
/// the starting object itself first.
/// </summary>
public static class Helper
{
	public static Transform FindInChildren(Transform parent, string name)
	{
		if (parent.name == name)
		{
			return parent;
		}

		for (int i = 0; i < parent.childCount; i++)
		{
			Transform found = FindInChildren(parent.GetChild(i), name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static T FindInChildren<T>(this Component parent, string name)
	{
		Transform found = FindInChildren(parent.transform, name);
		return found == null ? default(T) : found.GetComponent<T>();
	}

	public static T FindInChildren<T>(GameObject parent)
	{
		return parent.GetComponentInChildren<T>();
	}
}
