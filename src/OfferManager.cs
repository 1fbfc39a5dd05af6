using System.Linq;
using LitJson;

/// <summary>
/// The gem offers sold for real money, from the server's Offers.JSON: each names its store product and
/// the gems it gives now and gave before.
/// </summary>
public class OfferManager : MonoSingletonAuto<OfferManager>
{
	public class OfferData
	{
		public string offerID;
		public string iapID;
		public int gems;
		public int gemsPrevious;
	}

	private OfferData[] offers = new OfferData[0];

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("Offers.JSON", delegate(string data)
		{
			offers = JsonMapper.ToObject<OfferData[]>(JsonMapper.ToObject(data)["offers"].ToJson());
		});
	}

	public string[] GetIAPIDs()
	{
		return offers.Select(offer => offer.iapID).ToArray();
	}

	/// <summary>
	/// Null when no offer sells this product.
	/// </summary>
	public OfferData GetOfferByIAP(string iapID)
	{
		return offers.FirstOrDefault(offer => offer.iapID == iapID);
	}

	public OfferData GetOffer(string offerID)
	{
		return offers.FirstOrDefault(offer => offer.offerID == offerID);
	}
}
