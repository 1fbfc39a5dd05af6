using System;
using UnityEngine;

/// <summary>
/// Lets the player pick a profile avatar from the listed sprite paths; accepting puts the choice on
/// the profile and signals the caller.
/// </summary>
public class AvatarSelectPopup : AbstractPopupController
{
	[SerializeField]
	private string[] avatarPaths;

	private const string prefabPath = "UIScreensTemp/Popup/AvatarSelectPopup";

	private string selectedAvatar;

	public event Action OnAcceptButtonClickSignal;

	public static AvatarSelectPopup CreatePopup()
	{
		return Instantiate(Resources.Load<AvatarSelectPopup>(prefabPath));
	}

	public void OnAvatarSelected(int index)
	{
		selectedAvatar = avatarPaths[index];
	}

	public void OnAcceptButtonClick()
	{
		if (!string.IsNullOrEmpty(selectedAvatar))
		{
			MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AvatarName = selectedAvatar;
		}
		if (OnAcceptButtonClickSignal != null)
		{
			OnAcceptButtonClickSignal();
		}
		CloseButtonPressed();
	}

	public override void Close()
	{
		Destroy(gameObject);
	}
}
