/*
 * Animates a displayed "min - max" stat from its before range to its after range. TryParse builds
 * an instance only when both strings are two integers joined by a dash. GetValue interpolates each
 * end separately for a progress t, and GetIncrease reports the change of each end.
 */
using UnityEngine;

public class IntRangeStatValueTicker : StatValueTicker
{
	private int beforeMinValue;
	private int beforeMaxValue;
	private int afterMinValue;
	private int afterMaxValue;

	private IntRangeStatValueTicker(int beforeMin, int beforeMax, int afterMin, int afterMax)
	{
		beforeMinValue = beforeMin;
		beforeMaxValue = beforeMax;
		afterMinValue = afterMin;
		afterMaxValue = afterMax;
	}

	public static IntRangeStatValueTicker TryParse(string beforeValue, string afterValue)
	{
		var beforeComponents = beforeValue.Split('-');
		// Any minus sign adds another dash, so a range with a negative number gives more than two
		// parts and returns null.
		if (beforeComponents.Length != 2)
			return null;

		var afterComponents = afterValue.Split('-');
		if (afterComponents.Length != 2)
			return null;

		int beforeMin, beforeMax, afterMin, afterMax;
		// Trim allows spaces around the dash, so "10 - 20" parses like "10-20".
		if (!int.TryParse(beforeComponents[0].Trim(), out beforeMin))
			return null;
		if (!int.TryParse(beforeComponents[1].Trim(), out beforeMax))
			return null;
		if (!int.TryParse(afterComponents[0].Trim(), out afterMin))
			return null;
		if (!int.TryParse(afterComponents[1].Trim(), out afterMax))
			return null;

		return new IntRangeStatValueTicker(beforeMin, beforeMax, afterMin, afterMax);
	}

	public override string GetValue(float t)
	{
		// Mathf.Lerp clamps t to 0..1; going from 10-20 to 14-30 at t 0.5 gives "12 - 25".
		int minValue = Mathf.RoundToInt(Mathf.Lerp(beforeMinValue, afterMinValue, t));
		int maxValue = Mathf.RoundToInt(Mathf.Lerp(beforeMaxValue, afterMaxValue, t));
		return string.Format("{0:G} - {1:G}", minValue, maxValue);
	}
	
	public override string GetIncrease()
	{
		var increaseMin = afterMinValue - beforeMinValue;
		var increaseMax = afterMaxValue - beforeMaxValue;
		// No plus sign is added: 10-20 to 14-30 gives "4 - 10".
		return string.Format("{0:G} - {1:G}", increaseMin, increaseMax);
	}
}
