// The user API of the metagame server stand-in (the routes APIConnector calls): a user is a profile of
// this server, its cards named by their design ids. Replies are {"success", "error"?, "playerData"?}.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace MetaServer
{
	public partial class Account
	{
		public string ClientSecret;
	}

	public partial class Server
	{
		/// <summary>
		/// POST user makes a user; GET user/{id} fetches it; POST user/{id}/cards sets its deck's creeps;
		/// POST user/{id}/cards/{cardId} levels up its card of that design id. A request for a user is signed
		/// with its secret: Authorisation is the Base64 MD5 of the URL, the method, the body and the secret.
		/// </summary>
		JsonObject UserApi(HttpListenerRequest request, string path, string body)
		{
			string method = request.HttpMethod;
			string[] parts = path.Split('/');
			lock (gate)
			{
				try
				{
					Account account;
					if (method != (parts.Length == 2 ? "GET" : "POST"))
					{
						throw ServerError.Refused("method");
					}
					if (parts.Length == 1)
					{
						account = NewGuest();
						account.ClientSecret = NewID("S");
					}
					else if (!accounts.TryGetValue(parts[1], out account) || account.ClientSecret == null)
					{
						throw ServerError.Refused("unknown user");
					}
					else if (request.Headers["Authorisation"] != Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(
						request.Url.AbsoluteUri + method + body + account.ClientSecret))))
					{
						throw ServerError.Refused("signature");
					}
					if (parts.Length == 3)
					{
						UpdateDeck(account, JsonNode.Parse(body));
					}
					if (parts.Length == 4)
					{
						LevelUp(account, DesignCards(account).FirstOrDefault(c => (int)cardDefinitions[c.FID]["id"] == int.Parse(parts[3])) ??
							throw ServerError.Refused("no card"));
					}
					JsonObject playerData = PlayerData(account);
					if (parts.Length == 1)
					{
						playerData["clientSecret"] = account.ClientSecret;
					}
					return new JsonObject { ["success"] = true, ["playerData"] = playerData };
				}
				catch (ServerError error)
				{
					return new JsonObject { ["success"] = false, ["error"] = error.Message };
				}
			}
		}

		System.Collections.Generic.IEnumerable<Card> DesignCards(Account account)
		{
			return account.Cards.Where(c => TypeOf(c.FID) == "creep");
		}

		Card FirstDeck(Account account)
		{
			string deck = account.Cards.First(c => TypeOf(c.FID) == "player").AssignedIIDs[0];
			return account.Cards.First(c => c.IID == deck);
		}

		/// <summary>
		/// The deck's creeps become the held creeps of the deck's design ids; the library must hold the rest.
		/// </summary>
		void UpdateDeck(Account account, JsonNode body)
		{
			int[] deck = body["deck"].AsArray().Select(id => (int)id).ToArray();
			int[] library = body["library"].AsArray().Select(id => (int)id).ToArray();
			var held = DesignCards(account).ToDictionary(c => (int)cardDefinitions[c.FID]["id"]);
			if (deck.Concat(library).Distinct().Count() != held.Count || !deck.Concat(library).All(held.ContainsKey))
			{
				throw ServerError.Refused("deck");
			}
			Card deckCard = FirstDeck(account);
			deckCard.AssignedIIDs = deckCard.AssignedIIDs.Take(3).Concat(deck.Select(id => held[id].IID)).ToArray();
		}

		JsonObject PlayerData(Account account)
		{
			string[] deck = FirstDeck(account).AssignedIIDs.Skip(3).ToArray();
			return new JsonObject {
				["userid"] = account.UID,
				["name"] = account.Profile.Name,
				["gold"] = Held(account, "commodityGold"),
				["deck"] = new JsonArray(deck.Select(iid => (JsonNode)(int)cardDefinitions[account.Cards.First(c => c.IID == iid).FID]["id"]).ToArray()),
				["library"] = new JsonArray(DesignCards(account).Where(c => !deck.Contains(c.IID)).Select(c => (JsonNode)(int)cardDefinitions[c.FID]["id"]).ToArray()),
				["cards"] = new JsonArray(DesignCards(account).Select(c => (JsonNode)new JsonObject {
					["id"] = (int)cardDefinitions[c.FID]["id"], ["level"] = (int)cardDefinitions[c.FID]["level"], ["count"] = (int)c.VS }).ToArray()),
			};
		}
	}
}
