/*
 * Animates a whole-number stat from its before value to its after value, built only when both
 * strings parse as integers.
 */
using UnityEngine;

public class IntStatValueTicker : StatValueTicker
{
	private int beforeValue;
	private int afterValue;

	private IntStatValueTicker(int before, int after)
	{
		beforeValue = before;
		afterValue = after;
	}

	public static IntStatValueTicker TryParse(string beforeValue, string afterValue)
	{
		int before;
		if (!int.TryParse(beforeValue, out before))
			return null;

		int after;
		if (!int.TryParse(afterValue, out after))
			return null;

		return new IntStatValueTicker(before, after);
	}

	public override string GetValue(float t)
	{
		// t is clamped to 0..1 by Mathf.Lerp; 5 to 8 at t 0.5 gives 6.5, which rounds to "6".
		return Mathf.RoundToInt(Mathf.Lerp(beforeValue, afterValue, t)).ToString();
	}
	
	public override string GetIncrease()
	{
		// A drop shows as a negative number, e.g. 8 to 5 gives "-3".
		return (afterValue - beforeValue).ToString("G");
	}
}
