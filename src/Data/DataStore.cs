using System.Collections.Generic;
using System.Linq;
using Zeus.Simulation;
using Zeus.Simulation.Data;

namespace Data
{
	/// <summary>
	/// The design data the game plays from, loaded from the server's DesignData.JSON, with its cards by
	/// design id, and the debug settings of the match launch.
	/// </summary>
	public partial class DataStore
	{
		private static DataStore instance;

		public static DataStore Instance
		{
			get { return instance ?? (instance = new DataStore()); }
		}

		public IDesignDataLite GameData { get; private set; }
		public Dictionary<int, CardData> CardLookupTable { get; private set; }
		public DebugSettings DebugSettings = new DebugSettings();

		public void LoadData()
		{
			MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("DesignData.JSON", delegate(string data)
			{
				var json = new WyrmTale.JSON();
				json.serialized = data;
				var designData = new DesignDataLite();
				designData.SetDesignData(json);
				GameData = designData;
				CardLookupTable = designData.AllCards.ToDictionary(card => card.Id);
			});
		}
	}
}
