/*
 * Draws a horizontal bar in world space from left-cap, stretched-middle and right-cap pieces for
 * both the background and the fill, driven by a progress value from 0 to 1. Init and SetFill set
 * the progress and call DoLayout, which shows or hides the bar and level badge, places the pieces
 * and resets colours to full opacity. Because DoLayout resets opacity, any value set through Alpha
 * lasts only until the next layout, so set Alpha after filling. The attribute makes the component
 * also run in the editor.
 */
using UnityEngine;

using TMPro;

[ExecuteInEditMode]
public class InWorldProgressBar : ProgressBar
{
	//These two constants are supposed to make the values more like screen-space pixels
	const float PIXEL_TO_WORLD_UNIT = 0.01f;
	const float ANIMATION_SCALE_FACTOR = 2.0f;
	const float ANIMATION_TIME_FACTOR = 0.4f;

	[Space(20), Header("In World Progress Bar")]
	[SerializeField] private Transform leftProgress = null;
	[SerializeField] private Transform middleProgress = null;
	[SerializeField] private Transform rightProgress = null;
	[SerializeField] private SpriteRenderer[] progressBarRenderers = null;
	[SerializeField] private SpriteRenderer[] backgroundRenderers = null;

	[Header("Background")]
	[SerializeField] private Transform leftBackground = null;
	[SerializeField] private Transform middleBackground = null;
	[SerializeField] private Transform rightBackground = null;
	[SerializeField] private Transform bar = null;

	[Header("LevelStats")]
	[SerializeField] private Transform levelBackground = null;
	[SerializeField] private Transform levelNumber = null;
	[SerializeField] private Sprite[] levelImages = null;
	[SerializeField] private Sprite shieldImage = null;

	[Space(10), Header("Optional Counter Text")]
	[SerializeField] private TextMeshPro textMeshProCounter = null;
	[SerializeField] private bool playScaleAnimationOnEmpty = false;

	[Space(10), Header("Overall Presentation")]
	[SerializeField] private float sizeInPixels = 30.0f;
	[SerializeField] private Color barTint = Color.white;
	[SerializeField, Range(0.0f, 1.0f)] private float progress = 1.0f;
	[SerializeField] private bool isFriendly = true;
	[SerializeField] private bool makeVisibleOnFill = true;
	[SerializeField] private float visibleTime = 3.0f;

	public bool MakeVisibleOnFill { set { makeVisibleOnFill = value; } }
	/// <summary>
	/// Last opacity passed to the Alpha setter; DoLayout repaints at full opacity without changing
	/// this field.
	/// </summary>
	float alpha = 1.0f;
	public float Alpha
	{
		get
		{
			return alpha;
		}
		set
		{
			alpha = value;
			if(progressBarRenderers != null)
			{
				for(int i = 0; i < progressBarRenderers.Length; i++)
				{
					// Keeps the tint's colour but swaps in the new opacity, so a half-transparent
					// tint becomes fully opaque when alpha is 1.
					progressBarRenderers[i].color = new Color(barTint.r, barTint.g, barTint.b, alpha);
				}
				for(int i = 0; i < backgroundRenderers.Length; i++)
				{
					// Background pieces are always painted white, so only their opacity changes.
					backgroundRenderers[i].color = new Color(1.0f, 1.0f, 1.0f, alpha);
				}
			}

			if(textMeshProCounter != null)
			{
				// Only the counter's opacity changes; its colour from SetCounterColour is kept.
				textMeshProCounter.color = new Color(textMeshProCounter.color.r, 
					textMeshProCounter.color.g, textMeshProCounter.color.b, alpha);
			}
		}
	}

	public void Init(int level, bool shielded)
	{
		// Starts full, which for a friendly bar hides the fill and level badge at once.
		progress = 1.0f;
		DoLayout();
		Alpha = 1.0f;

		// A level of -1 or one past the sprite array leaves the current number sprite unchanged.
		if(level > -1 && level < levelImages.Length)
		{
			SpriteRenderer r = levelNumber.gameObject.GetComponent<SpriteRenderer>();
			Sprite s = levelImages[level];
			
			if(r != null && s != null)
			{
				r.sprite = s;
			}
		}

		// The shield sprite replaces the level background sprite; a later call with shielded false
		// does not put the old sprite back.
		if(shielded && shieldImage != null)
		{
			SpriteRenderer r = levelBackground.gameObject.GetComponent<SpriteRenderer>();

			if(r)
				r.sprite = shieldImage;
		}
	}

	//Sets the counter text when the bar fill is empty (for special things like nexusses)
	//Please note that no colour reset happens when this is called.
	public void SetCounter(int counter)
	{
		if(textMeshProCounter != null)
			textMeshProCounter.SetText(counter.ToString());
	}

	public void SetCounterColour(Color colour)
	{
		if(textMeshProCounter != null)
		{
			// Takes the new colour but keeps the counter's current opacity.
			textMeshProCounter.color = new Color(colour.r, colour.g, colour.b, textMeshProCounter.color.a);
		}
	}

	public override void SetFill(float fillAmount)
	{
		// Values outside 0 to 1 are clamped, e.g. 1.3 becomes 1 and -0.2 becomes 0.
		progress = Mathf.Clamp01(fillAmount);
		DoLayout();
	}


	DG.Tweening.Tween visibilityTween = null;
	DG.Tweening.Tween emptyTween = null;
	Vector3 originalScale;
	void DoLayout()
	{
		if(leftProgress.gameObject == null || middleProgress.gameObject == null || rightProgress.gameObject == null)
			       return;

		// Looking at the situation in the game, we need to show/hide the progress bar;
		// the progress bar will only activate when progress.
		bool showBar = progress < 1.0f;
		
		// Friendly bars hide both the bar and the level background when full and show both
		// otherwise. Other bars always show the level background and show the bar only below full,
		// changing it only when its state differs.
		if(isFriendly)
		{
			if (progress >= 1.0f)
			{
				if (levelBackground != null)
				{
					levelBackground.gameObject.SetActive(false);
				}
				if (bar != null)
				{
					bar.gameObject.SetActive(false);
				}
			}
			else
			{
				if (levelBackground != null)
				{
					levelBackground.gameObject.SetActive(true);
				}
				if (bar != null)
				{
					bar.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			if (bar != null && showBar != bar.gameObject.activeSelf)
			{
				bar.gameObject.SetActive(showBar);
			}

			if (levelBackground != null)
			{
				levelBackground.gameObject.SetActive(true);
			}
		}
	
	    // The middle's x scale is in pixel units while positions are converted to world units, so
	    // the caps sit at the middle's ends.
	    middleBackground.localScale = new Vector3(sizeInPixels, 1, 1);
        
		// With sizeInPixels 30 the half width is 0.15 world units, so the caps sit at -0.15 and
		// 0.15.
		float half_widthWorldUnits = sizeInPixels * 0.5f * PIXEL_TO_WORLD_UNIT;
        leftBackground.localPosition = new Vector3(-half_widthWorldUnits, 0, 0);
		rightBackground.localPosition = new Vector3(half_widthWorldUnits, 0, 0);

		// With size 30 and progress 0.5 the fill middle is scaled to 15 and centred at -0.075,
		// halfway between the left cap and the right cap at 0.
		middleProgress.localScale = new Vector3(sizeInPixels * progress, 1, 1);
        middleProgress.localPosition = new Vector3(half_widthWorldUnits * progress - half_widthWorldUnits, 0, 0);

		leftProgress.localPosition = new Vector3(-half_widthWorldUnits, 0, 0);
		float rightPositionX = half_widthWorldUnits * 2.0f * progress;
        // The right fill cap moves from the left edge at progress 0 to the right edge at progress
        // 1.
        rightProgress.localPosition = new Vector3(-half_widthWorldUnits + rightPositionX, 0, 0);

		if(progressBarRenderers != null)
		{
			for(int i = 0; i < progressBarRenderers.Length; i++)
			{
				// Restores the full tint, including the tint's own alpha, replacing any value set
				// through Alpha.
				progressBarRenderers[i].color = barTint;
			}
		}
		if(backgroundRenderers != null)
		{
			for(int i = 0; i < backgroundRenderers.Length; i++)
			{
				backgroundRenderers[i].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
		}

		if(textMeshProCounter != null)
		{
			textMeshProCounter.color = new Color(textMeshProCounter.color.r, 
				textMeshProCounter.color.g, textMeshProCounter.color.b, 1.0f);
		}
	}
}
