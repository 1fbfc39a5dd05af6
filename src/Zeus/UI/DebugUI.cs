using UnityEngine;

namespace Zeus.UI
{
	/// <summary>
	/// The debug overlay over the screens; UIManager shows it in builds that are not production.
	/// </summary>
	public class DebugUI : MonoBehaviour
	{
	}
}
