/*
 * Keeps this object on a troop view's position each frame until the time given to Init runs out or
 * the view is gone, then destroys the object.
 */
using UnityEngine;

// Keeps an emitter on a troop view for a limited time.

public class FollowCombatantEmitter : MonoBehaviour
{
    private Zeus.SimTroopView view;

    private float playtimeSeconds;

    public void Init(Zeus.SimTroopView view, float playtimeSeconds)
    {
        this.view = view;
        this.playtimeSeconds = playtimeSeconds;
    }

	void Start()
	{
	}

	void Update()
	{
        playtimeSeconds -= Time.deltaTime;
        // Unity's overloaded null check also treats a destroyed view as null.
        if (playtimeSeconds < 0f || view == null)
        {
            Destroy(gameObject);
            return;
        }

        gameObject.transform.position = view.gameObject.transform.position;
	}
}
