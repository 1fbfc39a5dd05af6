/*
 * Picks how to show a stat that changes from a before string to an after string. Each subclass's
 * TryParse is tried in order (int, int range, float, string), and the first non-null result wins.
 * GetValue(t) then gives the text at progress t, and GetIncrease gives the change label.
 */
using UnityEngine;

public abstract class StatValueTicker
{
	public static StatValueTicker FindStatValueTickerForValue (string beforeValue, string afterValue)
	{
		StatValueTicker tickerInstance;

        tickerInstance = IntStatValueTicker.TryParse (beforeValue, afterValue);
        if (tickerInstance != null)
            return tickerInstance;

		tickerInstance = IntRangeStatValueTicker.TryParse (beforeValue, afterValue);
		if (tickerInstance != null)
			return tickerInstance;

        tickerInstance = FloatStatValueTicker.TryParse(beforeValue, afterValue);
        if (tickerInstance != null)
            return tickerInstance;

        // The string ticker's TryParse always constructs an instance, so this fallback makes the
        // method return a ticker for any input.
        tickerInstance = StringStatValueTicker.TryParse(beforeValue, afterValue);

        return tickerInstance;
	}

	public abstract string GetValue (float t);
	public abstract string GetIncrease ();
}

public class StringStatValueTicker : StatValueTicker
{
    string beforeString;
    string afterString;

    StringStatValueTicker(string before, string after)
    {
        this.beforeString = before;
        this.afterString = after;
    }

    public static StringStatValueTicker TryParse(string beforeValue, string afterValue)
    {
        return new StringStatValueTicker(beforeValue, afterValue);
    }

    public override string GetValue(float t)
    {
        // There is no blending: t up to 0.5 shows the localised before string, and anything above
        // shows the localised after string.
        return LocalisationManager.Instance.LookupString(t > 0.5f ? afterString : beforeString);
    }

    public override string GetIncrease()
    {
        // A text change has no numeric difference to display.
        return string.Empty;
    }
}
