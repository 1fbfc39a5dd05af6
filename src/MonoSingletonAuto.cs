using UnityEngine;

/// <summary>
/// A component of which one instance lives for the whole run. Instance finds it, or makes it on a new
/// object kept across scene loads.
/// </summary>
public class MonoSingletonAuto<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
				if (instance == null)
				{
					var holder = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(holder);
					instance = holder.AddComponent<T>();
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// Whether the instance exists, without making it.
	/// </summary>
	public static bool ValidInstance()
	{
		return instance != null;
	}
}
