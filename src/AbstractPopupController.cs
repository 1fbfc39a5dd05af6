using UnityEngine;

/// <summary>
/// A popup shown through PopupManager.LaunchPopup. CloseButtonPressed hands it back to the manager,
/// which takes it off the stack and calls Close.
/// </summary>
public abstract class AbstractPopupController : MonoBehaviour
{
	public delegate void popupClosing();

	/// <summary>
	/// Whether tapping the overlay (or Back) may close the popup without an answer.
	/// </summary>
	public bool CanExitWithNoResponse { get; set; }

	public bool IsPopupClosing { get; private set; }

	public void CloseButtonPressed()
	{
		if (IsPopupClosing)
		{
			return;
		}
		IsPopupClosing = true;
		PopupManager.Instance.PopupClosed(this);
		Close();
	}

	public abstract void Close();

	/// <summary>
	/// Called with false while another popup is on top, and with true when this one is on top.
	/// </summary>
	public virtual void SetInteractive(bool isInteractive)
	{
	}
}
