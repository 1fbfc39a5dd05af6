using UnityEngine;
using Data;

public class NewsButtonController : MonoBehaviour 
{
	GameObject notificationBadge;

	void Awake()
	{
		// Expects the badge to be the first child; GetChild throws if there are no children.
		notificationBadge = gameObject.transform.GetChild(0).gameObject;
		if (notificationBadge != null)
		{
			notificationBadge.SetActive(MonoSingletonAuto<NewsManager>.Instance.NewNewsWaiting());
		}

		// Registers after the badge state is set, so the news manager can later update it through
		// SetBadgeState.
		MonoSingletonAuto<NewsManager>.Instance.RegisterButtonController(this);
	}

	/// <summary>
	/// Updates whether the notification is on or not.
	/// </summary>
	/// <param name="state"></param>
	public void SetBadgeState(bool state)
	{
		if (notificationBadge != null)
			notificationBadge.SetActive(state);
	}

}
