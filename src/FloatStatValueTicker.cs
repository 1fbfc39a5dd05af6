/*
 * Animates a numeric stat between two values for display: TryParse turns two strings into floats,
 * and the overrides give the interpolated value and the difference.
 */
using Zeus.UI;
using UnityEngine.UI;
using UnityEngine;

public class FloatStatValueTicker : StatValueTicker
{
    float beforeValue;
    float afterValue;
    
    private FloatStatValueTicker(float before, float after)
    {
        beforeValue = before;
        afterValue = after;
    }

    /// <summary>
    /// Returns null if either string fails to parse, so callers must check the result.
    /// </summary>
    public static FloatStatValueTicker TryParse(string beforeValue, string afterValue )
    {
        float before, after;

        var beforeSuccess = float.TryParse(beforeValue, out before);
        if (!beforeSuccess)
            return null;

        var afterSuccess = float.TryParse(afterValue, out after);

        if (!afterSuccess)
            return null;

        return new FloatStatValueTicker(before, after);
    }

    public override string GetValue(float t)
    {
        // Mathf.Lerp clamps t to 0–1; for 10 to 12.5 at t = 0.5 this shows "11.25".
        return Mathf.Lerp(beforeValue, afterValue, t).ToString("0.##");
    }

    public override string GetIncrease()
    {
        return (afterValue - beforeValue).ToString("0.##");
    }
}
