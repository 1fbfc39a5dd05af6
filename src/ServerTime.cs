using System;

/// <summary>
/// A moment on the server's clock, sent as Unix seconds.
/// </summary>
public class ServerTime
{
	private readonly DateTime time;

	public ServerTime(long unixSeconds)
	{
		time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixSeconds);
	}

	public DateTime Time()
	{
		return time;
	}

	/// <summary>
	/// Compared with the server's clock as the client last saw it, not the device's.
	/// </summary>
	public bool IsInThePast()
	{
		return time < MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
	}

	public override string ToString()
	{
		return time.ToString("u");
	}
}
