/*
 * Extends the shared event base with a wide snapshot of player state, read from the profile,
 * store, social, notification, Facebook and attribution services at the moment properties are
 * gathered. GatherUserProperties lets Base write its common fields first, then adds its own keys
 * to the same two dictionaries, so every Funnel, Gameplay, Metagame and Standard event carries all
 * of them.
 */
using System;
using UnityEngine;
using Dravetor;

public partial class AnalyticsEvents {

	public class Basic : Base {

		protected Basic(String name, long sampleRate) : base(name, sampleRate) {}

		public override void GatherUserProperties() {
			// Base writes analytics_type, group and session_time; calling it first keeps those
			// entries in every Basic-derived event as well.
			base.GatherUserProperties();

			this.UserProperties["user_id"] = MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
			this.UserProperties["player_id"] = MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
			this.UserProperties["dravetor_id"] = MonoSingletonAuto<ProfileManager>.Instance.AdminID();
			this.UserProperties["gp_games_id"] = MonoSingleton<EPSUnitySocialHelper>.Instance.GetUserID();
			this.UserProperties["store"] = MonoSingletonAuto<IAPManager>.Instance.StoreName;
			this.UserProperties["user_sampling_assignment"] = MonoSingletonAuto<ProfileManager>.Instance.Random();
			this.UserProperties["user_experiment_assignment"] = MonoSingletonAuto<ProfileManager>.Instance.Random();
			this.UserProperties["client_version"] = MonoSingletonAuto<ProfileManager>.Instance.GetClientVersion();
			this.UserProperties["session_counter"] = MonoSingletonAuto<ProfileManager>.Instance.LoginCount();
			this.UserProperties["current_gem"] = MonoSingletonAuto<ProfileManager>.Instance.Gems();
			this.UserProperties["current_coin"] = MonoSingletonAuto<ProfileManager>.Instance.Gold();
			this.UserProperties["notif_allowed"] = MonoSingleton<EPSNotificationManager>.Instance.HasUserPermission();

			this.UserProperties["app_language"] = Application.systemLanguage;

			this.UserProperties["fb_id"] = EPSFacebookManager.UserId();
			// With no profile loaded, every fb_ field becomes an empty string and fb_num_friends
			// becomes -1, so the keys are present either way.
			EPSFacebookManager.UserProfile fbUp = EPSFacebookManager.LastUserProfile;
			this.UserProperties["fb_name"] = fbUp != null ? fbUp.name : String.Empty;
			this.UserProperties["fb_gender"] = fbUp != null ? fbUp.gender : String.Empty;
			this.UserProperties["fb_location"] = fbUp != null ? fbUp.location : String.Empty;
			this.UserProperties["fb_num_friends"] = fbUp != null ? fbUp.numFriends : -1;
			this.UserProperties["fb_email"] = fbUp != null ? fbUp.email : String.Empty;

			// A null attribution gives empty strings for all six adjust_ keys instead of leaving
			// them out.
			UserAcquisitionAttribution aa = UserAcquisition.getAttribution();
			this.UserProperties["adjust_network"] = aa != null ? aa.network : String.Empty;
			this.UserProperties["adjust_trackerToken"] = aa != null ? aa.trackerToken : String.Empty;
			this.UserProperties["adjust_trackerName"] = aa != null ? aa.trackerName : String.Empty;
			this.UserProperties["adjust_campaign"] = aa != null ? aa.campaign : String.Empty;
			this.UserProperties["adjust_adgroup"] = aa != null ? aa.adgroup : String.Empty;
			this.UserProperties["adjust_creative"] = aa != null ? aa.creative : String.Empty;
			this.UserProperties["aaid"] = UserAcquisition.getGoogleAdId();

			// These two go into EventParameters, not UserProperties; sampling_rate echoes this
			// event's SampleRate, which FromJson may have replaced.
			this.EventParameters["in_app_time"] = MonoSingletonAuto<Analytics>.Instance.GetInAppTime(true).TotalSeconds;
			this.EventParameters["sampling_rate"] = SampleRate;

			this.UserProperties["current_trophies"] = MonoSingletonAuto<ProfileManager>.Instance.Trophies();
			ArenaDefinition furthestArenaDefinition = ArenaController.Instance.GetFurthestArena();
			// Index of the furthest arena, or -1 when GetFurthestArena returns null.
			this.UserProperties["furthest_level"] = furthestArenaDefinition != null ? furthestArenaDefinition.index : -1;
		}
	}
}
