/// <summary>
/// The source revision this build was made from, shown on the debug menu.
/// </summary>
public static class GlobalVersion
{
	public const string Version = "00000000";
}
