/*
 * Writes error messages to the log4net logger named after DebugLog.
 */
using log4net;

public static class DebugLog
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(DebugLog));

	public static void Error(string message)
	{
		Logger.Error(message);
	}
}
