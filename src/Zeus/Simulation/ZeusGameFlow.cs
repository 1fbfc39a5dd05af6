/*
 * Tracks whether a match has started or finished and which factions have finished preloading, and
 * when the game ends posts the tower counts as JSON to a match endpoint by running curl, unless
 * the flow was built as local. Init should come before NotifyGameOver so the posted match id and
 * endpoint are set; otherwise the empty id and "localhost" from the constructor are used.
 */
using System;
using System.Diagnostics; //Process
using System.Text; //StringBuilder
using System.Text.RegularExpressions;
using WyrmTale; // Json
using log4net;

namespace Zeus.Simulation{
	public class ZeusGameFlow{
		private static ILog logger = LogManager.GetLogger(typeof(ZeusGameFlow));

		private string MatchID;
		private string EndpointURL;
		private readonly bool isLocal;
		private readonly bool[] preloadComplete;

		public ZeusGameFlow(bool isLocal)
		{
			MatchID = string.Empty;
			EndpointURL = "localhost";
			this.isLocal = isLocal;
			// One flag per Faction enum value, indexed by the faction's numeric value.
			preloadComplete = new bool[Enum.GetValues(typeof( Zeus.Messaging.Faction)).Length];
		}

		public bool IsGameStarted{
			get;
			private set;
		}
		
		public bool IsGameFinished{
			get;
			private set;
		}

		public void Init(string matchid, string endpointurl)
		{
			MatchID = matchid;
			EndpointURL = endpointurl;
		}
		
		public void NotifyGameStarted(){
			IsGameStarted = true;
		}

		public bool NotifyPreloadComplete(Zeus.Messaging.Faction faction){
			preloadComplete[(sbyte)faction] = true;
			// Returns true only once both Player1 and Player2 have reported, whatever order they
			// arrive in.
			return preloadComplete[(int)Zeus.Messaging.Faction.Player1] && preloadComplete[(int)Zeus.Messaging.Faction.Player2];
		}

		public void NotifyGameOver(int player1Towers, int player2Towers){
			IsGameStarted = false;
			IsGameFinished = true;

			if(!isLocal){
				string apiKey = "YOUR_API_KEY";

				JSON json = new JSON();
				json["matchId"] = MatchID;
				json["numTowersDestroyedByPlayerA"] = player1Towers;
				json["numTowersDestroyedByPlayerB"] = player2Towers;
				json["apiKey"] = apiKey;
				
				string jsonStr = json.serialized;
				
				Uri endpointUri;
				// The https scheme is prefixed here, so the stored endpoint is a host and path
				// without a scheme.
				if(!Uri.TryCreate("https://" + EndpointURL, UriKind.Absolute, out endpointUri) || endpointUri.Scheme != Uri.UriSchemeHttps){
					logger.ErrorFormat("Invalid endpoint url for match {0}, not sending match result", MatchID);
					return;
				}
				
				StringBuilder commandText = new StringBuilder(endpointUri.AbsoluteUri);
				commandText.Append(" --data-ascii ");
				commandText.Append("\"");
				// Doubles any backslashes before each quote and escapes the quote, so the JSON
				// stays one quoted argument: {"a":1} becomes {\"a\":1}.
				commandText.Append(Regex.Replace(jsonStr, "(\\\\*)\"", m => m.Groups[1].Value + m.Groups[1].Value + "\\\""));
				commandText.Append("\"");
				commandText.Append(" 2>&1 | tee logs/curl.log");
				
				string commandArg = commandText.ToString();
				
				// Masks the key so it does not reach the log.
				logger.InfoFormat("Sending match result {0}", commandArg.Replace(apiKey, "****"), new Exception("From stacktrace"));
				
				try{
					Process proc = new Process();
					proc.StartInfo.UseShellExecute = true;
					proc.StartInfo.FileName = "/usr/bin/curl";
					proc.StartInfo.Arguments = commandArg;
					proc.StartInfo.CreateNoWindow = true;
					proc.StartInfo.RedirectStandardInput = false;
					proc.StartInfo.RedirectStandardOutput = false;
					proc.StartInfo.RedirectStandardError = false;
					proc.Start();
					// Blocks the caller until curl exits.
					proc.WaitForExit();
					proc.Close();
				}catch(Exception e){
					logger.Error("Well, fuck you too ", e);
				}
			}
		}	
		
		public void Reset(){
			IsGameStarted = false;
			IsGameFinished = false;
		}

		public void ForceGameEnd()
		{
			IsGameFinished = true;
			IsGameStarted = true;
		}
	} // ZeusGameFlow
} // Zeus.Simulation
