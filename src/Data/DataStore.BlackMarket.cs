using System;
using LitJson;

namespace Data
{
	/// <summary>
	/// The black market's cards of the server day, each "fid:quantity".
	/// </summary>
	public partial class DataStore
	{
		public string BlackMarketCommon;
		public string BlackMarketRare;
		public string BlackMarketEpic;

		public void UpdateBlackMarketData(Action<bool> callback)
		{
			MonoSingletonAuto<ServerDataManager>.Instance.Request("BlackMarket", new JsonData(), delegate(JsonData reply)
			{
				BlackMarketCommon = (string)reply["Common"];
				BlackMarketRare = (string)reply["Rare"];
				BlackMarketEpic = (string)reply["Epic"];
			}, error => callback(!error));
		}
	}
}
