using System.Collections.Generic;
using log4net;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows popups one over another behind an overlay; only the top one takes input.
/// </summary>
public class PopupManager : MonoSingletonAuto<PopupManager>
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(PopupManager));

	[SerializeField]
	private Image overlay;

	private readonly List<AbstractPopupController> popups = new List<AbstractPopupController>();

	public Image Overlay
	{
		get
		{
			if (overlay == null)
			{
				var holder = new GameObject("Overlay");
				holder.transform.SetParent(transform, false);
				holder.SetActive(false);
				overlay = holder.AddComponent<Image>();
			}
			return overlay;
		}
	}

	public AbstractPopupController CurrentPopup
	{
		get { return popups.Count > 0 ? popups[popups.Count - 1] : null; }
	}

	public static void LaunchPopup(AbstractPopupController popup)
	{
		Instance.Show(popup);
	}

	private void Show(AbstractPopupController popup)
	{
		if (CurrentPopup != null)
		{
			CurrentPopup.SetInteractive(false);
		}
		Logger.InfoFormat("Popup {0} launched", popup.name);
		popup.transform.SetParent(transform, false);
		popup.transform.SetAsLastSibling();
		popups.Add(popup);
		Overlay.gameObject.SetActive(true);
		popup.SetInteractive(true);
	}

	/// <summary>
	/// The overlay behind the popups was tapped: the top popup closes if it allows that.
	/// </summary>
	public void OverlayTapped()
	{
		if (CurrentPopup != null && CurrentPopup.CanExitWithNoResponse)
		{
			CurrentPopup.CloseButtonPressed();
		}
	}

	internal void PopupClosed(AbstractPopupController popup)
	{
		popups.Remove(popup);
		if (CurrentPopup != null)
		{
			CurrentPopup.SetInteractive(true);
		}
		else
		{
			Overlay.gameObject.SetActive(false);
		}
	}
}
