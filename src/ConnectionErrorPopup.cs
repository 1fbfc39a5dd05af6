using UnityEngine;

/// <summary>
/// Tells the player the game server can't be reached; its button closes it.
/// </summary>
public class ConnectionErrorPopup : AbstractPopupController
{
	private const string prefabPath = "UIScreensTemp/Popup/ConnectionErrorPopup";

	public static ConnectionErrorPopup Launch()
	{
		return Instantiate(Resources.Load<ConnectionErrorPopup>(prefabPath));
	}

	public void OnOkButtonPressed()
	{
		CloseButtonPressed();
	}

	public override void Close()
	{
		Destroy(gameObject);
	}
}
