/*
 * Creates chest and card-upgrade events by filling the parameters of two shared Metagame instances
 * and returning them.
 */
using System;
using UnityEngine;

public partial class AnalyticsEvents {

	public class Metagame : Basic {
		protected Metagame(String name, long sampleRate) : base(name, sampleRate) {}
		
		public static readonly Metagame _ChestOpened = new Metagame("chest_opened", 100);
		public static readonly Metagame _CardUpgraded = new Metagame("card_upgraded", 100);
		// card_name, card_level, gold_spent

		public static readonly Metagame[] Values = new Metagame[] {
			_ChestOpened, _CardUpgraded
		};

		/// <summary>
		/// reward is stored by reference, not copied.
		/// </summary>
		public static Metagame ChestOpened(string type, String[] reward, bool hurried) {
			_ChestOpened.EventParameters["type"] = type;
			_ChestOpened.EventParameters["reward"] = reward;
			_ChestOpened.EventParameters["hurried"] = hurried;
			return _ChestOpened;
		}

		public static Metagame CardUpgraded(string cardName, int cardLevel, int goldSpent) {
			// Keeps only the text before the first underscore: "knight_3" becomes "knight", a name
			// without underscores is kept whole, and a null cardName throws.
			_CardUpgraded.EventParameters["card_name"] = cardName.Split('_')[0];
			_CardUpgraded.EventParameters["card_level"] = cardLevel;
			_CardUpgraded.EventParameters["gold_spent"] = goldSpent;
			return _CardUpgraded;
		}
	}

}
