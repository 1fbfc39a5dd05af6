/*
 * Defines the nine standard lifecycle and store events, each a static Standard instance created
 * with sample rate 100. The factory methods write their arguments into that instance's
 * EventParameters under snake_case keys and return it, so every call reuses and overwrites the
 * same object; keys from a previous call stay until written again. Being Basic-derived, each also
 * receives the full player snapshot when GatherUserProperties runs.
 */
using System;
using UnityEngine;

public partial class AnalyticsEvents {

	public class Standard : Basic {
		#region Enum

		protected Standard(String name, long sampleRate) : base(name, sampleRate) {}

		public static readonly Standard _FirstLaunch = new Standard("first_launch", 100);
		public static readonly Standard _SessionAccount = new Standard("session_account", 100);
		public static readonly Standard _SignUp = new Standard("sign_up", 100);
		public static readonly Standard _PlatformSignUp = new Standard("platform_sign_up", 100);
		public static readonly Standard _DeviceLinked = new Standard("device_linked", 100);
		public static readonly Standard _StoreInteraction = new Standard("store_interaction", 100);
		public static readonly Standard _IapConfirmed = new Standard("iap_confirmed", 100);
		public static readonly Standard _CurrencySpent = new Standard("currency_spent", 100);
		public static readonly Standard _SocialEvent = new Standard("social_event", 100);

		/// <summary>
		/// Collects all nine static instances in declaration order.
		/// </summary>
		public static readonly Standard[] Values = new Standard[] {
			_FirstLaunch, _SessionAccount, _SignUp, _PlatformSignUp, _DeviceLinked,
				_StoreInteraction, _IapConfirmed, _CurrencySpent, _SocialEvent
		};

		/// <summary>
		/// Sets no parameters of its own; FirstLaunch and SocialEvent just return their shared
		/// instance.
		/// </summary>
		public static Standard FirstLaunch() {
			return _FirstLaunch;
		}

		/// <summary>
		/// Start and end are stored as DateTime values and duration as the uint passed in; duration
		/// is not derived from the two times. The ad and cross-promo values arrive as strings,
		/// except adsUnfilled and activeDay, which are uints.
		/// </summary>
		public static Standard SessionAccount(DateTime startTime, DateTime endTime, uint duration, string notifType,
				string notifContext, string adsRequested, string adsStarted, string adsSeen, string adsClicked,
				uint adsUnfilled, string adsSeenWhy, uint activeDay, string xpromoMap, string xpromoPopup, string xpromoFollowed) {
			_SessionAccount.EventParameters["start_time"] = startTime;
			_SessionAccount.EventParameters["end_time"] = endTime;
			_SessionAccount.EventParameters["duration"] = duration;
			_SessionAccount.EventParameters["notif_type"] = notifType;
			_SessionAccount.EventParameters["notif_context"] = notifContext;
			_SessionAccount.EventParameters["ads_requested"] = adsRequested;
			_SessionAccount.EventParameters["ads_started"] = adsStarted;
			_SessionAccount.EventParameters["ads_seen"] = adsSeen;
			_SessionAccount.EventParameters["ads_clicked"] = adsClicked;
			_SessionAccount.EventParameters["ads_unfilled"] = adsUnfilled;
			_SessionAccount.EventParameters["ads_seen_why"] = adsSeenWhy;
			_SessionAccount.EventParameters["active_day"] = activeDay;
			_SessionAccount.EventParameters["xpromo_map"] = xpromoMap;
			_SessionAccount.EventParameters["xpromo_popup"] = xpromoPopup;
			_SessionAccount.EventParameters["xpromo_followed"] = xpromoFollowed;

			return _SessionAccount;
		}

		/// <summary>
		/// SignUp, PlatformSignUp and DeviceLinked each store the context array under the same key
		/// "context" on their own instance, by reference.
		/// </summary>
		public static Standard SignUp(string[] context) {
			_SignUp.EventParameters["context"] = context;
			return _SignUp;
		}

		public static Standard PlatformSignUp(string[] context) {
			_PlatformSignUp.EventParameters["context"] = context;
			return _PlatformSignUp;
		}
		
		public static Standard DeviceLinked(string[] context) {
			_DeviceLinked.EventParameters["context"] = context;
			return _DeviceLinked;
		}

		/// <summary>
		/// outcome and context arrays are kept by reference; timeSpent is stored as the float
		/// passed in.
		/// </summary>
		public static Standard StoreInteraction(string storeType, float timeSpent, string[] outcome, string[] context) {
			_StoreInteraction.EventParameters["store_type"] = storeType;
			_StoreInteraction.EventParameters["time_spent"] = timeSpent;
			_StoreInteraction.EventParameters["outcome"] = outcome;
			_StoreInteraction.EventParameters["context"] = context;

			return _StoreInteraction;
		}

		/// <summary>
		/// Writes all fourteen arguments, one key each; context here is a single string, unlike the
		/// array used by SignUp.
		/// </summary>
		public static Standard IapConfirmed(
				string productId, string platformId, string context, string currencyCode,
				float currencyValue, string saleActive, string transactionId, int quantity,
				string receiptSignature, string receipt, float conversionRate, string conversionFile,
				bool currencyConverted, int conversionErrorCode) {

			_IapConfirmed.EventParameters["product_id"] = productId;
			_IapConfirmed.EventParameters["platform_id"] = platformId;
			_IapConfirmed.EventParameters["context"] = context;
			_IapConfirmed.EventParameters["currency_code"] = currencyCode;
			_IapConfirmed.EventParameters["currency_value"] = currencyValue;
			_IapConfirmed.EventParameters["sale_active"] = saleActive;
			_IapConfirmed.EventParameters["transaction_id"] = transactionId;
			_IapConfirmed.EventParameters["quantity"] = quantity;
			_IapConfirmed.EventParameters["receipt_signature"] = receiptSignature;
			_IapConfirmed.EventParameters["receipt"] = receipt;
			_IapConfirmed.EventParameters["conversion_rate"] = conversionRate;
			_IapConfirmed.EventParameters["conversion_file"] = conversionFile;
			_IapConfirmed.EventParameters["currency_converted"] = currencyConverted;
			_IapConfirmed.EventParameters["conversion_error_code"] = conversionErrorCode;

			return _IapConfirmed;
		}

		/// <summary>
		/// goldCost, gemCost and quantity are stored under gold_spent, gems_spent and
		/// quantity_purchased, so parameter keys differ from argument names.
		/// </summary>
		public static Standard CurrencySpent(String purchase, int goldCost, int gemCost, int quantity, string context) {
			_CurrencySpent.EventParameters["purchase"] = purchase;
			_CurrencySpent.EventParameters["gold_spent"] = goldCost;
			_CurrencySpent.EventParameters["gems_spent"] = gemCost;
			_CurrencySpent.EventParameters["quantity_purchased"] = quantity;
			_CurrencySpent.EventParameters["context"] = context;

			return _CurrencySpent;
		}

		public static Standard SocialEvent() {
			return _SocialEvent;
		}
		#endregion
	}
}
