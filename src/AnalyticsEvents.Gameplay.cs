/*
 * Describes match and onboarding events. MatchAccountData is a plain carrier the caller fills
 * during a match; MatchAccount then copies each of its fields into the parameters of one shared
 * Gameplay instance and returns it. Every factory here writes into a static instance, so each call
 * returns the same object and keys set earlier stay until overwritten.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class AnalyticsEvents {

	/// <summary>
	/// Numeric and string fields start at -1 or "not_set" so a value never filled in is still sent
	/// and can be told apart from real data; list, dictionary and tower-time fields start null and
	/// fpsCls starts empty.
	/// </summary>
	public class MatchAccountData {
		// Match start
		public int matchmakingRetries = -1;
		public float matchmakingWait = -1;
		public string hero = "not_set";
		public int heroLevel = -1;
		public double aveCardLevel = -1;
		public List<String> usedCards;

		// Opponent
		public string opponentHero = "not_set";
		public int opponentHeroLevel = -1;
		public double opponentAveCardLevel = -1;
		public Dictionary<string, int> opponentCards;

		// user info
		public string opponentId = "not_set";
		public int opponentRank = -1;
		public string currentArena = "not_set";
		public long trophiesEarned = -1;

		// match info
		public long goldSpent = -1;
		public long goldEarned = -1;
		public float timeTaken = -1;
		public string outcome = "not_set";
		public int towersDestroyed = -1;
		public float[] towerDestroyedTimes;
		public int towersLost = -1;
		public float[] towerLostTimes;
		public bool wasReconnect = false;
        public float fpsAvg;
        public float[] fpsCls = new float[] { };
	}

	public class Gameplay : Basic {
		protected Gameplay(String name, long sampleRate) : base(name, sampleRate) {}
		public static readonly Gameplay _MatchAccount = new Gameplay("match_account", 100);

		public static readonly Gameplay _TutorialProgress = new Gameplay("tutorial_progress", 100);
		/// <summary>
		/// Onboarding is the only Gameplay event here created with sample rate 0 rather than 100.
		/// </summary>
		public static readonly Gameplay _Onboarding = new Gameplay("onboarding", 0);
		
		/// <summary>
		/// Collects the three static Gameplay instances in one array.
		/// </summary>
		public static readonly Gameplay[] Values = new Gameplay[] {
			_MatchAccount, _TutorialProgress, _Onboarding
		};

		public static Gameplay MatchAccount(MatchAccountData data) {
			_MatchAccount.EventParameters["matchmaking_retries"] = data.matchmakingRetries;
			_MatchAccount.EventParameters["matchmaking_wait"] = data.matchmakingWait;
			_MatchAccount.EventParameters["hero"] = data.hero;
			_MatchAccount.EventParameters["hero_level"] = data.heroLevel;
			_MatchAccount.EventParameters["ave_card_level"] = data.aveCardLevel;
			// Collections are stored by reference, so changing data.usedCards or the other lists
			// after this call also changes what the event holds.
			_MatchAccount.EventParameters["used_cards"] = data.usedCards;

			_MatchAccount.EventParameters["opponent_hero "] = data.opponentHero;
			_MatchAccount.EventParameters["opponent_hero_level"] = data.opponentHeroLevel;
			_MatchAccount.EventParameters["opponent_ave_card_level"] = data.opponentAveCardLevel;
			_MatchAccount.EventParameters["opponents_cards"] = data.opponentCards;

			_MatchAccount.EventParameters["opponent_id"] = data.opponentId;
			_MatchAccount.EventParameters["opponent_rank"] = data.opponentRank;
			_MatchAccount.EventParameters["current_arena"] = data.currentArena;
			_MatchAccount.EventParameters["trophies_earned"] = data.trophiesEarned;

			_MatchAccount.EventParameters["gold_spent"] = data.goldSpent;
			_MatchAccount.EventParameters["gold_earned"] = data.goldEarned;
			_MatchAccount.EventParameters["time_taken"] = data.timeTaken;
			_MatchAccount.EventParameters["outcome"] = data.outcome;
			_MatchAccount.EventParameters["towers_destroyed"] = data.towersDestroyed;
			_MatchAccount.EventParameters["time_towers_destroyed"] = data.towerDestroyedTimes;
			_MatchAccount.EventParameters["towers_lost"] = data.towersLost;
			_MatchAccount.EventParameters["time_towers_lost"] = data.towerLostTimes;
			_MatchAccount.EventParameters["was_reconnect"] = data.wasReconnect;
			_MatchAccount.EventParameters["fps_avg"] = data.fpsAvg;
			_MatchAccount.EventParameters["fps_cls"] = data.fpsCls;

			return _MatchAccount;
		}

		/// <summary>
		/// Returns the shared instance without setting any parameters of its own.
		/// </summary>
		public static Gameplay TutorialProgress() {
			return _TutorialProgress;
		}

		/// <summary>
		/// type, action and stage are stored as given; the arrays are kept by reference.
		/// </summary>
		public static Gameplay Onboarding(string type, string[] action, string[] stage) {
			_Onboarding.EventParameters["type"] = type;
			_Onboarding.EventParameters["action"] = action;
			_Onboarding.EventParameters["stage"] = stage;
			return _Onboarding;
		}
	}

}
