using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

/// <summary>
/// Holds the card definitions from the server's CardDefinitions.JSON, by FID. Each entry becomes the
/// definition class of its cardType.
/// </summary>
public class CardDefinitionManager : MonoSingletonAuto<CardDefinitionManager>
{
	private static readonly Dictionary<string, Type> definitionTypes = new Dictionary<string, Type> {
		{ "creep", typeof(CreepCardDefinition) },
		{ "hero", typeof(HeroCardDefinition) },
		{ "tower", typeof(TowerCardDefinition) },
		{ "commodity", typeof(CommodityCardDefinition) },
		{ "trophy", typeof(TrophyCardDefinition) },
		{ "chest", typeof(ChestCardDefinition) },
	};

	private readonly Dictionary<string, CardDefinition> definitions = new Dictionary<string, CardDefinition>();

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("CardDefinitions.JSON", delegate(string data)
		{
			definitions.Clear();
			JsonData entries = JsonMapper.ToObject(data)["cardDefinitions"];
			for (int i = 0; i < entries.Count; ++i)
			{
				JsonData entry = entries[i];
				Type type;
				if (!definitionTypes.TryGetValue((string)entry["cardType"], out type))
				{
					type = typeof(CardDefinition);
				}
				var definition = (CardDefinition)JsonMapper.ToObject(entry.ToJson(), type);
				definitions[definition.friendlyID] = definition;
			}
		});
	}

	/// <summary>
	/// Null for an FID that has no definition.
	/// </summary>
	public CardDefinition CardDefinition(string fid)
	{
		CardDefinition definition;
		definitions.TryGetValue(fid, out definition);
		return definition;
	}

	public T CardDefinition<T>(string fid) where T : CardDefinition
	{
		return CardDefinition(fid) as T;
	}

	public IEnumerable<T> CardDefinitions<T>() where T : CardDefinition
	{
		return definitions.Values.OfType<T>();
	}

	/// <summary>
	/// The FID of the profile's card with this IID, or null when the profile has no such card.
	/// </summary>
	public string InternalIDToFriendlyID(MetaID iid)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.CardByIID(iid);
		return card == null ? null : card.FID;
	}
}
