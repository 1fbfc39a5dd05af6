using System;

public static class EnumHelper
{
	/// <summary>
	/// The name of an enum's member from its value, or null when no member has it.
	/// </summary>
	public static string EnumName(Type enumType, int value)
	{
		return Enum.GetName(enumType, value);
	}
}
