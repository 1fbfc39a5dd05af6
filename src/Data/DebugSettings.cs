namespace Data
{
	/// <summary>
	/// How a match is launched: through the matchmaking server, or straight to RealtimeServerAddress (the GameServer on this machine by default).
	/// </summary>
	public class DebugSettings
	{
		public string RealtimeServerAddress = "127.0.0.1";
		public bool UseMatchmakingServer = true;
	}
}
