// The metagame server stand-in's checks of real-money gem purchases: the offer is checked before the store
// takes payment, and the store's receipt after; each paid order credits its offer's gems once.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MetaServer
{
	public partial class Server
	{
		readonly HashSet<string> creditedOrders = new HashSet<string>();

		void AddPurchaseOperations()
		{
			operations["PurchasePreValidate"] = (account, args) => { Offer((string)args["OfferFID"], (string)args["IapID"]); return new JsonObject(); };
			operations["PurchaseValidateGoogle2"] = PurchaseValidate;
		}

		JsonNode Offer(string offerID, string iapID)
		{
			JsonNode offer = Load("Offers.JSON")["offers"].AsArray().FirstOrDefault(o => (string)o["offerID"] == offerID);
			if (offer == null || (string)offer["iapID"] != iapID)
			{
				throw ServerError.Refused("offer " + offerID + " does not sell " + iapID);
			}
			return offer;
		}

		/// <summary>
		/// The receipt is the store's purchase data; its signature needs the store's key, which is not here,
		/// so it goes unchecked.
		/// </summary>
		JsonObject PurchaseValidate(Account account, JsonObject args)
		{
			JsonNode purchase;
			try
			{
				purchase = JsonNode.Parse((string)args["ReceiptData"]);
			}
			catch (JsonException)
			{
				throw new ServerError("GracefulFail", "GracefulFail:21005");
			}
			string order = (string)purchase["orderId"];
			JsonNode offer = Offer((string)args["OfferFID"], (string)purchase["productId"]);
			if (string.IsNullOrEmpty(order) || !creditedOrders.Add(order))
			{
				throw ServerError.Refused("order " + order + " already credited");
			}
			return Rewards(Grant(account, new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("commodityGem", (int)offer["gems"]) }));
		}
	}
}
