// Stands in for the metagame server: guest logins, profiles and the data files, as JSON over HTTP POST on
// 127.0.0.1. State is kept in memory for the run, one profile per UID; random draws come from a seeded Random.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace MetaServer
{
	/// <summary>
	/// A request the server turns down; it travels as the ServerErrorType name with its text.
	/// </summary>
	public class ServerError : Exception
	{
		public readonly string Type;

		public ServerError(string type, string text) : base(text)
		{
			Type = type;
		}

		public static ServerError Refused(string reason)
		{
			return new ServerError("ServerRefused", "ServerRefused:" + reason);
		}
	}

	public class Card
	{
		public string IID;
		public string FID;
		public float VS;
		public int Value;
		public int ValueUsed;
		public long? LevelUpTime;
		public string[] AssignedIIDs;
	}

	public class ProfileStats
	{
		public int PlayerWinCount;
		public int FiveShieldVictories;
		public int WinStreak;
		public int HighestTrophies;
		public int CardsFound;
		public int TotalWinnings;
		public int TotalDonations;
		public string FavouriteCard;
	}

	public class Profile
	{
		public string AdminID;
		public string Name;
		public string AvatarName;
		public int TutorialStage;
		public bool IsInGame;
		public int PlayerRank;
		public int VIP;
		public int PushNotifs;
		public string FacebookID;
		public ProfileStats Stats = new ProfileStats();
	}

	public partial class Account
	{
		public string UID;
		public string AnalID;
		public string DeviceID;
		public DateTime LastSeen;
		public long LastNonce;
		public int LoginCount;
		public float Roll;
		public long BannedUntil;
		public Profile Profile = new Profile();
		public List<Card> Cards = new List<Card>();
	}

	public partial class Server
	{
		static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

		public readonly string DataDir;
		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port; } }

		/// <summary>While set and in the future, logins answer ServerMaintenance.</summary>
		public DateTime? MaintenanceEnd;
		/// <summary>Clients older than this version must update (ForcedUpdate).</summary>
		public string MinClientVersion;
		/// <summary>How long a device's login holds its profile against logins from other devices.</summary>
		public int SessionSeconds = 60;

		readonly Random random;
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly Dictionary<string, Func<Account, JsonObject, JsonObject>> operations;
		readonly Dictionary<string, JsonObject> cardDefinitions = new Dictionary<string, JsonObject>();
		readonly object gate = new object();
		HttpListener listener;
		int nextID;

		Server(string dataDir, int seed)
		{
			DataDir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
			random = new Random(seed);
			foreach (JsonObject def in JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "CardDefinitions.JSON")))["cardDefinitions"].AsArray())
			{
				cardDefinitions[(string)def["friendlyID"]] = def;
			}
			operations = new Dictionary<string, Func<Account, JsonObject, JsonObject>> {
				{ "Profile", (account, args) => new JsonObject() },
				{ "TutorialStage", TutorialStage },
			};
			AddOperations();
			AddPurchaseOperations();
		}

		/// <summary>
		/// Starts listening on 127.0.0.1 at the port (0 picks a free one) and returns at once.
		/// </summary>
		public static Server Start(int port, string dataDir = null, int seed = 1)
		{
			var server = new Server(dataDir, seed);
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			server.Port = port;
			server.listener = new HttpListener();
			server.listener.Prefixes.Add(server.Url + "/");
			server.listener.Start();
			Task.Run(server.Listen);
			return server;
		}

		public void Stop()
		{
			listener.Close();
		}

		/// <summary>
		/// The account of a UID, for an operator to look at or change (a ban, say) between requests.
		/// </summary>
		public Account FindAccount(string uid)
		{
			lock (gate)
			{
				return accounts[uid];
			}
		}

		async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.Trim('/');
			int status = 200;
			byte[] bytes;
			if (context.Request.HttpMethod == "GET" && path.StartsWith("data/"))
			{
				// A data file may name this server as {ServerURL}, as DLCInfo.JSON does for the asset bundles.
				string file = Path.Combine(DataDir, path.Substring(5));
				if (File.Exists(file) && !path.Contains(".."))
				{
					bytes = File.ReadAllBytes(file);
					if (file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
					{
						bytes = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).Replace("{ServerURL}", Url));
					}
				}
				else
				{
					status = 404;
					bytes = Encoding.UTF8.GetBytes("no data file " + path.Substring(5));
				}
			}
			else
			{
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				// A match's result comes from the realtime game server, outside any profile's session.
				JsonObject reply = path == "user" || path.StartsWith("user/") ? UserApi(context.Request, path, body)
					: path == "MatchResult" ? MatchResult(body) : Post(path, body);
				bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
				context.Response.ContentType = "application/json";
			}
			Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, path, status);
			context.Response.StatusCode = status;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// Every reply carries the server time; a good one carries the profile's whole state, a refused one
		/// the error type's name and its text.
		/// </summary>
		JsonObject Post(string operation, string body)
		{
			JsonObject reply;
			lock (gate)
			{
				try
				{
					JsonObject args = string.IsNullOrEmpty(body) ? new JsonObject() : JsonNode.Parse(body).AsObject();
					Account account;
					if (operation == "Login")
					{
						account = Login(args);
						reply = new JsonObject { ["UID"] = account.UID, ["AnalID"] = account.AnalID, ["Roll"] = account.Roll, ["LoginCount"] = account.LoginCount };
					}
					else
					{
						account = Session(args);
						Func<Account, JsonObject, JsonObject> handler;
						if (!operations.TryGetValue(operation, out handler))
						{
							throw ServerError.Refused("unknown operation " + operation);
						}
						reply = handler(account, args);
						account.LastNonce = (long)args["Nonce"];
					}
					account.LastSeen = DateTime.UtcNow;
					reply["Profile"] = JsonSerializer.SerializeToNode(account.Profile, jsonOptions);
					reply["Cards"] = JsonSerializer.SerializeToNode(account.Cards, jsonOptions);
				}
				catch (ServerError error)
				{
					reply = new JsonObject { ["ErrorType"] = error.Type, ["ErrorString"] = error.Message };
				}
			}
			reply["Time"] = Now();
			return reply;
		}

		static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		string NewID(string prefix)
		{
			return prefix + (++nextID).ToString() + random.Next(0x1000, 0xFFFF).ToString("x");
		}

		Account Login(JsonObject args)
		{
			if (MaintenanceEnd.HasValue && MaintenanceEnd.Value > DateTime.UtcNow)
			{
				throw new ServerError("ServerMaintenance", "maintenance=" + (int)Math.Ceiling((MaintenanceEnd.Value - DateTime.UtcNow).TotalSeconds));
			}
			string version = (string)args["ClientVersion"] ?? "";
			if (MinClientVersion != null && new Version(version) < new Version(MinClientVersion))
			{
				throw new ServerError("ForcedUpdate", "ForcedUpdate:" + MinClientVersion);
			}
			string uid = (string)args["UID"];
			string device = (string)args["DeviceID"];
			Account account;
			if (string.IsNullOrEmpty(uid) || !accounts.TryGetValue(uid, out account))
			{
				account = NewGuest();
			}
			if (account.BannedUntil > Now())
			{
				throw new ServerError("ProfileBlocked", account.Profile.AdminID + ":" + account.BannedUntil);
			}
			double held = SessionSeconds - (DateTime.UtcNow - account.LastSeen).TotalSeconds;
			if (account.DeviceID != null && account.DeviceID != device && held > 0)
			{
				throw new ServerError("MultipleActiveLogIns", "session=" + (int)Math.Ceiling(held));
			}
			account.DeviceID = device;
			account.LastNonce = 0;
			account.LoginCount++;
			return account;
		}

		/// <summary>
		/// A request belongs to the device that last logged in to the UID and carries a nonce above the
		/// last one accepted, so a replayed request is refused.
		/// </summary>
		Account Session(JsonObject args)
		{
			Account account;
			if (!accounts.TryGetValue((string)args["UID"] ?? "", out account))
			{
				throw ServerError.Refused("unknown UID");
			}
			if (account.DeviceID != (string)args["DeviceID"])
			{
				throw new ServerError("MultipleActiveLogIns", "session=" + SessionSeconds);
			}
			if (args["Nonce"] == null || (long)args["Nonce"] <= account.LastNonce)
			{
				throw ServerError.Refused("nonce");
			}
			return account;
		}

		JsonObject TutorialStage(Account account, JsonObject args)
		{
			account.Profile.TutorialStage = (int)args["Stage"];
			return new JsonObject();
		}

		/// <summary>
		/// A guest starts with the cards listed in NewProfile.JSON, each checked against the card definitions.
		/// </summary>
		Account NewGuest()
		{
			var account = new Account { UID = NewID("U"), AnalID = NewID("A"), Roll = (float)(random.NextDouble() * 100.0) };
			account.Profile.AdminID = NewID("P");
			account.Profile.Name = "Guest" + random.Next(1000, 10000);
			JsonObject start = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "NewProfile.JSON"))).AsObject();
			account.Profile.AvatarName = (string)start["AvatarName"];
			foreach (JsonObject entry in start["Cards"].AsArray())
			{
				string fid = (string)entry["FID"];
				if (!cardDefinitions.ContainsKey(fid))
				{
					throw new InvalidDataException("NewProfile.JSON names an undefined card " + fid);
				}
				account.Cards.Add(new Card { IID = NewID("C"), FID = fid, VS = (float?)entry["VS"] ?? 1, Value = (int?)entry["Value"] ?? 0 });
			}
			// A deck or player card lists the cards assigned to it by FID; it holds their IIDs.
			var cards = start["Cards"].AsArray();
			for (int i = 0; i < cards.Count; ++i)
			{
				if (cards[i]["Assigned"] != null)
				{
					account.Cards[i].AssignedIIDs = cards[i]["Assigned"].AsArray().Select(fid => account.Cards.First(c => c.FID == (string)fid).IID).ToArray();
				}
			}
			accounts[account.UID] = account;
			return account;
		}
	}
}
