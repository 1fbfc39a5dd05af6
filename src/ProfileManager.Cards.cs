using System.Collections.Generic;
using System.Linq;
using LitJson;

/// <summary>
/// The profile's cards, and its decks: the player card holds the decks, and a deck card holds its hero,
/// front tower, rear tower and regular cards, in that order.
/// </summary>
public partial class ProfileManager
{
	/// <summary>
	/// Cards the server replies added, and cards whose FID, count or amount they changed, since the caller
	/// last cleared these lists.
	/// </summary>
	public List<MetaCard> NewCards = new List<MetaCard>();
	public List<MetaCard> ModifiedCards = new List<MetaCard>();
	/// <summary>
	/// The deck the player edits and plays with, as its place among the player card's decks.
	/// </summary>
	public int activeDeck;

	private List<MetaCard> TrackCards(List<MetaCard> previous, List<MetaCard> current)
	{
		Dictionary<MetaID, MetaCard> byIID = current.ToDictionary(card => card.IID);
		Dictionary<MetaID, MetaCard> before = previous.ToDictionary(card => card.IID);
		foreach (List<MetaCard> list in new[] { NewCards, ModifiedCards })
		{
			// Entries are kept pointing at the cards of the latest reply.
			list.RemoveAll(card => !byIID.ContainsKey(card.IID));
			for (int i = 0; i < list.Count; ++i)
			{
				list[i] = byIID[list[i].IID];
			}
		}
		foreach (MetaCard card in current)
		{
			MetaCard old;
			if (!before.TryGetValue(card.IID, out old))
			{
				NewCards.Add(card);
			}
			else if ((old.FID != card.FID || old.VS != card.VS || old.Value != card.Value) && !ModifiedCards.Contains(card))
			{
				ModifiedCards.Add(card);
			}
		}
		return current;
	}

	public MetaCard[] Cards(string type)
	{
		return GetCards(type).ToArray();
	}

	public MetaCard Card(string type, MetaID iid)
	{
		return cards.FirstOrDefault(card => card.IID == iid && card.Type() == type);
	}

	/// <summary>
	/// Null when the profile holds no such card.
	/// </summary>
	public MetaCard CardByFriendlyID(string type, string fid)
	{
		return cards.FirstOrDefault(card => card.FID == fid && card.Type() == type);
	}

	/// <summary>
	/// The held card of the same base card as fid, at whatever level; null when none is held.
	/// </summary>
	public MetaCard CardLikeFriendlyID(string type, string fid)
	{
		string baseFid = BaseFriendlyID(fid);
		return cards.FirstOrDefault(card => card.Type() == type && BaseFriendlyID(card.FID) == baseFid);
	}

	private static string BaseFriendlyID(string fid)
	{
		GameCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>(fid);
		return definition == null || string.IsNullOrEmpty(definition.baseID) ? fid : definition.baseID;
	}

	public List<MetaCard> GetFriendlyCards(string fid)
	{
		return cards.Where(card => card.FID == fid).ToList();
	}

	public MetaCard FindCard(string fid)
	{
		return cards.FirstOrDefault(card => card.FID == fid);
	}

	public void SetActiveDeck(int deck)
	{
		activeDeck = deck;
	}

	private MetaCard ActiveDeckCard()
	{
		return CardByIID(GetCards("player").First().AssignedIIDs[activeDeck]);
	}

	public MetaCard GetActiveHeroCard()
	{
		return CardByIID(ActiveDeckCard().AssignedIIDs[0]);
	}

	public MetaCard GetActiveFrontTower()
	{
		return CardByIID(ActiveDeckCard().AssignedIIDs[1]);
	}

	public MetaCard GetActiveRearTower()
	{
		return CardByIID(ActiveDeckCard().AssignedIIDs[2]);
	}

	public MetaCard[] GetActiveRegularCards()
	{
		return ActiveDeckCard().AssignedIIDs.Skip(3).Select(CardByIID).ToArray();
	}

	public string GetActiveHeroName()
	{
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>(GetActiveHeroCard().FID).GetBaseCard().friendlyName;
	}

	/// <summary>
	/// Changes the active deck here only; SaveDecks sends it.
	/// </summary>
	public void UpdateActiveDeck(MetaCard hero, MetaCard frontTower, MetaCard rearTower, MetaCard[] deck)
	{
		ActiveDeckCard().AssignedIIDs = new[] { hero, frontTower, rearTower }.Concat(deck).Select(card => card.IID).ToArray();
	}

	public void SaveDecks()
	{
		var decks = new JsonData();
		decks.SetJsonType(JsonType.Array);
		foreach (MetaCard deck in GetCards("deck"))
		{
			var entry = new JsonData();
			entry["IID"] = deck.IID.ToString();
			entry["Assigned"] = IDs(deck.AssignedIIDs);
			decks.Add(entry);
		}
		var args = new JsonData();
		args["Decks"] = decks;
		Send("SaveDecks", args, null, null);
	}

	/// <summary>
	/// Replaces the decks held here, saved or not, with the server's.
	/// </summary>
	public void FetchDecks(bool unused)
	{
		RequestProfile(null);
	}

	private static JsonData IDs(IEnumerable<MetaID> ids)
	{
		var list = new JsonData();
		list.SetJsonType(JsonType.Array);
		foreach (MetaID id in ids)
		{
			list.Add(id.ToString());
		}
		return list;
	}
}
