/*
 * Converts remaining time into a gem cost, rounding up: 25 minutes at 10 minutes per gem costs 3
 * gems.
 */
using System;

public static class CurrencyUtils
{
	public static int GetGemCostForTime(TimeSpan remainingTime)
	{
		return UnityEngine.Mathf.CeilToInt((float)(remainingTime.TotalMinutes / MetaConstsManager.metaConsts.minutesPerGemConversion));
	}
}
