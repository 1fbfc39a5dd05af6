/*
 * Holds the setup of one match for two slots, Player1 and Player2, each with an id, auth key,
 * display name, hero, deck card ids and levels, and front and rear towers. The data arrives either
 * as string key/value pairs that AddGameliftProperty parses, or per slot through InitFromClient,
 * which fills a slot only once. NotifyGameliftFinished marks both slots done, so any later
 * InitFromClient call is ignored. Getters keyed by Faction read the A members for Player1 and the
 * B members for Player2, and two flags drive the readiness checks.
 */
using System.Linq;
using Zeus.Messaging;
using log4net;
using log4net.Core;

namespace ZeusServer.GameServer.Sockets
{
	public class ZeusMatchProperties
	{
		// ========================================================================
		// Fields -------------------------------------------------------------
		
		private static readonly ILog logger = LogManager.GetLogger (typeof(ZeusMatchProperties));

		/// <summary>
		/// Every member keeps its default value until it is filled: null strings and arrays, zero
		/// ints and false flags.
		/// </summary>
		public ZeusMatchProperties()
		{
		}

		// ========================================================================
		// Properties  --------------------------------------------------------

		public string playerA { get; private set; }
		public string playerB { get; private set; }

		/// <summary>
		/// Auth keys decide which slot an incoming message belongs to; see GetFactionByAuth and
		/// GetFactionByAuthLocal.
		/// </summary>
		public string playerAAuth { get; private set; } 
		public string playerBAuth { get; private set; } 

		public string playerAName { get; private set; }
		public string playerBName { get; private set; }

		private int playerAHeroID { get; set; }
		private int playerBHeroID { get; set; }

		private int playerAHeroLevel { get; set; }
		private int playerBHeroLevel { get; set; }

		/// <summary>
		/// Parallel to the level arrays: index i of the ids pairs with index i of the levels in
		/// GetPlayerCardReferences.
		/// </summary>
		private int[] playerADeckIDs { get; set;}
		private int[] playerBDeckIDs { get; set; }

		private int[] playerADeckLevel { get; set; }
		private int[] playerBDeckLevel { get; set; }

		public bool isBotGame { get; private set; }
		public bool shuffleDeck { get; set;}

		private int playerAFrontTowerID { get; set; }
		private int playerAFrontTowerLevel { get; set; }

		private int playerBFrontTowerID { get; set; }
		private int playerBFrontTowerLevel { get; set; }

		private int playerARearTowerID { get; set; }
		private int playerBRearTowerID { get; set; }

		private int playerARearTowerLevel { get; set; }
		private int playerBRearTowerLevel { get; set; }

		/// <summary>
		/// Set by InitFromClient or NotifyGameliftFinished, these gate further InitFromClient calls
		/// and feed the readiness checks.
		/// </summary>
		private bool playerAInitialized { get; set; }
		private bool playerBInitialized { get; set; }

		/// <summary>
		/// The tower getters return -1 for any faction other than the two slots and log nothing,
		/// while the hero getters log and return 0.
		/// </summary>
		public int getFrontTowerID(Faction faction)
		{
			if (faction == Faction.Player1)
			{
				return playerAFrontTowerID;
			}
			else if (faction == Faction.Player2)
			{
				return playerBFrontTowerID;
			}
			else
			{
				return -1;
			}
		}

		public int getFrontTowerLevel(Faction faction)
		{
			if (faction == Faction.Player1)
			{
				return playerAFrontTowerLevel;
			}
			else if (faction == Faction.Player2)
			{
				return playerBFrontTowerLevel;
			}
			else
			{
				return -1;
			}
		}

		public int getBackTowerID(Faction faction)
		{
			if (faction == Faction.Player1)
			{
				return playerARearTowerID;
			}
			else if (faction == Faction.Player2)
			{
				return playerBRearTowerID;
			}
			else
			{
				return -1;
			}
		}

		public int getBackTowerLevel(Faction faction)
		{
			if (faction == Faction.Player1)
			{
				return playerARearTowerLevel;
			}
			else if (faction == Faction.Player2)
			{
				return playerBRearTowerLevel;
			}
			else
			{
				return -1;
			}
		}

		public int GetHeroCardID(Faction faction)
		{
			switch (faction)
			{
				case Faction.Player1:
					return playerAHeroID;
				case Faction.Player2:
					return playerBHeroID;
			}
			// Faction.GetName is Enum.GetName called through the enum type, so the log shows the
			// member name.
			logger.ErrorFormat("Tried to get HeroID for unknown faction {0}", Faction.GetName( typeof(Faction) , faction)  );
			return 0;
		}

		public int GetHeroLevel(Faction faction)
		{
			switch (faction)
			{
				case Faction.Player1:
					return playerAHeroLevel;
				case Faction.Player2:
					return playerBHeroLevel;
			}
			logger.ErrorFormat("Tried to get HeroID for unknown faction {0}", Faction.GetName( typeof(Faction) , faction)  );
			return 0;
		}

		/// <summary>
		/// Marks both slots done without checking which properties arrived, so ReadyForPrealoading
		/// becomes true and InitFromClient returns early for both slots.
		/// </summary>
		public void NotifyGameliftFinished()
		{
			playerAInitialized = true;
			playerBInitialized = true;
		}

		/// <summary>
		/// Adds the gamelift property.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void AddGameliftProperty (string key, string value)
		{
			logger.DebugFormat ("Gamelift property {0} set to {1}", key, value);
			switch(key)
			{
				case "playerA":
				{
					// The expected format is "id,auth,name"; for example "p1,abc,Ann" gives id
					// "p1", auth "abc" and name "Ann". Fewer than three parts throws
					// IndexOutOfRangeException, extra parts are ignored, and the parts are not
					// trimmed.
					string[] strings = value.Split(',');
					playerA = strings[0];
					playerAAuth = strings[1];
					playerAName = strings[2];				
					break;
				}
				case "playerB":
				{
					string[] strings = value.Split(',');
					playerB = strings[0];
					playerBAuth = strings[1];
					playerBName = strings[2];				
					break;				
				}	
				case "playerAHeroID":
				{
					string[] strings = value.Split(',');
					// The format is "id,level"; for example "12, 3" gives hero 12 and level 3. A
					// missing second part throws IndexOutOfRangeException, and a non-number throws
					// FormatException.
					playerAHeroID = (int.Parse(strings[0].Trim()));
					playerAHeroLevel = (int.Parse(strings[1].Trim()));
					break;
				}
				case "playerBHeroID":
				{
					string[] strings = value.Split(',');
					playerBHeroID = (int.Parse(strings[0].Trim()));
					playerBHeroLevel = (int.Parse(strings[1].Trim()));
					break;				
				}
				case "playerADeckID":
				{
					// "4,7,9" becomes [4,7,9]. int.Parse already allows spaces around each number,
					// but an empty entry such as "4,,9" throws FormatException.
					playerADeckIDs = value.Split(',').Select(int.Parse).ToArray (); 
					break;
				}
				case "playerBDeckID":
				{
					playerBDeckIDs = value.Split(',').Select(int.Parse).ToArray ();
					break;	
				}	
				case "playerADeckLevel":
				{
					playerADeckLevel = value.Split(',').Select(int.Parse).ToArray ();
					break;
				}
				case "playerBDeckLevel":
				{
					playerBDeckLevel = value.Split(',').Select(int.Parse).ToArray ();
					break;				
				}	
				case "isBotGame":
				{
					// bool.Parse accepts "true" or "false" in any case and throws FormatException
					// for anything else.
					isBotGame = bool.Parse (value);
					break;
				}
				case "playerAFrontTowerID":
				{
					string[] strings = value.Split(',');
					// Uses the same "id,level" pair format as the hero keys.
					playerAFrontTowerID = (int.Parse(strings[0].Trim()));
					playerAFrontTowerLevel = (int.Parse(strings[1].Trim()));
					break;
				}
				case "playerBFrontTowerID":
				{
					string[] strings = value.Split(',');
					playerBFrontTowerID = (int.Parse(strings[0].Trim()));
					playerBFrontTowerLevel = (int.Parse(strings[1].Trim()));
					break;				
				}	
				case "playerARearTowerID":
				{
					string[] strings = value.Split(',');
					playerARearTowerID = (int.Parse(strings[0].Trim()));
					playerARearTowerLevel = (int.Parse(strings[1].Trim()));
					break;
				}
				case "playerBRearTowerID":
				{
					string[] strings = value.Split(',');
					playerBRearTowerID = (int.Parse(strings[0].Trim()));
					playerBRearTowerLevel = (int.Parse(strings[1].Trim()));
					break;				
				}	
				default:
				{
					// Unknown keys are only logged, not rejected, so parsing goes on for the
					// remaining properties.
					logger.ErrorFormat("Unused gamelift property: {0} : {1}", key, value); 
					break;				
				}		
			}
		}

		/// <summary>
		/// Returns the stored array itself, not a copy, and null if neither source set it.
		/// </summary>
		public int[] GetDeck (Faction faction)
		{		
			switch (faction)
			{
				case Faction.Player1:
					return playerADeckIDs;
				case Faction.Player2:
					return playerBDeckIDs;
				default:
					logger.Error("Tried to get deck for unknown faction: " + faction);
					return null;
			}
		}

		public int[] GetDeckLevels (Faction faction)
		{		
			switch (faction)
			{
				case Faction.Player1:
					return playerADeckLevel;
				case Faction.Player2:
					return playerBDeckLevel;
				default:
					logger.Error("Tried to get deck levels for unknown faction: " + faction);
					return null;
			}
		}
		

		/// <summary>
		/// The first call for each slot wins, and the arrays are kept by reference. Any faction
		/// other than the two slots falls through the switch and is ignored.
		/// </summary>
		public void InitFromClient (Faction faction, int[] cardIds, int[] deckLevels, int heroCardId, int heroLevel, int frontTowerID, int frontTowerLevel, int backTowerID, int backTowerLevel)
		{
			switch (faction)
			{
				case Faction.Player1:				
					if (playerAInitialized == true)
					{
						logger.DebugFormat("Faction {0} already initialized.", faction);
						return;
					}
					playerADeckIDs = cardIds;
					playerAHeroID = heroCardId;
					playerADeckLevel = deckLevels;
					playerAHeroLevel = heroLevel;
					playerAInitialized = true;
					playerAFrontTowerID = frontTowerID;
					playerAFrontTowerLevel = frontTowerLevel;
					playerARearTowerID = backTowerID;
					playerARearTowerLevel = backTowerLevel;
					break;
				case Faction.Player2:
					if (playerBInitialized  == true) {
						logger.DebugFormat ("Faction {0} already initialized.", faction);
						return;
					}
					playerBDeckIDs = cardIds;
					playerBHeroID = heroCardId;
					playerBDeckLevel = deckLevels;
					playerBHeroLevel = heroLevel;
					playerBInitialized = true;
					playerBFrontTowerID = frontTowerID;
					playerBFrontTowerLevel = frontTowerLevel;
					playerBRearTowerID = backTowerID;
					playerBRearTowerLevel = backTowerLevel;
					break;
			}
		}

		public CardReference[] GetPlayerCardReferences(Faction faction)
		{
			switch (faction)
			{
				case Faction.Player1:
					// Throws NullReferenceException if the deck ids were never set. The level
					// array must be at least as long as the id array, or the loop throws
					// IndexOutOfRangeException; for example ids [4,7] with levels [2] fail at i =
					// 1.
					int length = playerADeckIDs.Length;
					CardReference[] cardReferencesA = new CardReference[length];
					for (int i = 0; i < length; i++)
					{
						// Qty is fixed at 1, so a card id that appears twice yields two separate
						// entries.
						CardReference cardReferenceA = new CardReference{Id = playerADeckIDs[i], Level = playerADeckLevel[i], Qty = 1};
						cardReferencesA[i] = cardReferenceA;
					}
					return cardReferencesA;
				case Faction.Player2:
					int length2 = playerBDeckIDs.Length;
					CardReference[] cardReferencesB = new CardReference[length2];
					for (int i = 0; i < length2; i++)
					{
						CardReference cardReferenceB = new CardReference{Id = playerBDeckIDs[i], Level = playerBDeckLevel[i], Qty = 1};
						cardReferencesB[i] = cardReferenceB;
					}
					return cardReferencesB;
			}
			// Any other faction gets null, and unlike GetDeck nothing is logged.
			return null;
		}

		public bool ReadyForPrealoading()
		{
			return (playerAInitialized && playerBInitialized);
		}

		/// <summary>
		/// True in the window where slot A is set and slot B is still waiting.
		/// </summary>
		public bool IsOnlyPlayerAInitialized()
		{
			return (playerAInitialized && (!playerBInitialized));
		}

		/// <summary>
		/// Matches by ordinal string equality against keys that are already stored, and assigns
		/// nothing itself.
		/// </summary>
		public Faction GetFactionByAuth(string messageAuthkey) 
		{
			if (messageAuthkey == playerAAuth)
			{
				return Faction.Player1;
			}
			if (messageAuthkey == playerBAuth)
			{
				return Faction.Player2;
			}
			return Faction.Unassigned;
		}

		/// <summary>
		/// Claims slots in order: the first distinct key becomes Player1, the second becomes
		/// Player2, and any third key gets Unassigned. For example, "x" gives Player1, "y" gives
		/// Player2, "x" again gives Player1, and "z" gives Unassigned. Slot A is checked for a
		/// match before slot B is claimed, so repeating the first key never takes slot B.
		/// </summary>
		public Faction GetFactionByAuthLocal(string messageAuthKey)
		{		
			if (string.IsNullOrEmpty(playerAAuth))
			{
				playerAAuth = messageAuthKey;
				return Faction.Player1;
			}
			if (playerAAuth.Equals (messageAuthKey))
			{
				return Faction.Player1;
			}
			if (string.IsNullOrEmpty(playerBAuth))
			{
				playerBAuth = messageAuthKey;
				return Faction.Player2;
			}
			if (playerBAuth.Equals (messageAuthKey))
			{
				return Faction.Player2;
			}
			return Faction.Unassigned;
		}

		/// <summary>
		/// Filling the auth with a fixed text means GetFactionByAuthLocal treats that slot as taken
		/// and never hands it to a client.
		/// </summary>
		public void InsertBot(Faction faction)
		{
			switch (faction)
			{
				case Faction.Player1:
					playerAAuth = "Bot slot1";
					break;
				case Faction.Player2:
					playerBAuth = "Bot slot2";
					break;
			}
		}

		/// <summary>
		/// Other factions get an empty string, but a slot whose name was never set returns null.
		/// </summary>
		public string GetPlayerName(Faction faction)
		{
			switch (faction)
			{
				case Faction.Player1:
					return playerAName;
				case Faction.Player2:
					return playerBName;
				default:
					return string.Empty;
			}
		}
	}
}
