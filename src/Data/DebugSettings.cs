namespace Data
{
	/// <summary>
	/// How a match is launched: through the matchmaking server, or straight to RealtimeServerAddress.
	/// </summary>
	public class DebugSettings
	{
		public string RealtimeServerAddress;
		public bool UseMatchmakingServer = true;
	}
}
