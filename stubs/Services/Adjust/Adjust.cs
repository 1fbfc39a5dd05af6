// Stand-in for the Adjust attribution SDK (com.adjust.sdk.Adjust): keeps and logs what it is sent; nothing leaves the machine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
    public class Adjust : MonoBehaviour
    {
        public string appToken;
        public AdjustEnvironment environment = AdjustEnvironment.Sandbox;
        public bool startManually = true;

        public static AdjustConfig StartedConfig { get; private set; }
        public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();
        public static readonly Dictionary<string, string> SessionCallbackParameters = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> SessionPartnerParameters = new Dictionary<string, string>();
        public static string DeviceToken { get; private set; }
        public static string Referrer { get; private set; }
        public static bool OfflineMode { get; private set; }
        private static bool sdkEnabled = true;

        void Awake()
        {
            if (!startManually)
            {
                start(new AdjustConfig(appToken, environment));
            }
        }

        public static void start(AdjustConfig config)
        {
            StartedConfig = config;
            Debug.Log("Adjust: started with app token " + config.appToken + " in " + config.environment);
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (!sdkEnabled) return;
            TrackedEvents.Add(adjustEvent);
            Debug.Log("Adjust: event " + adjustEvent.eventToken + (adjustEvent.currency != null ? " revenue " + adjustEvent.revenue + " " + adjustEvent.currency : string.Empty));
        }

        public static void setEnabled(bool value) { sdkEnabled = value; }
        public static bool isEnabled() { return sdkEnabled; }
        public static void setOfflineMode(bool value) { OfflineMode = value; }
        public static void sendFirstPackages() { Debug.Log("Adjust: first packages sent"); }
        public static void addSessionCallbackParameter(string key, string value) { SessionCallbackParameters[key] = value; }
        public static void addSessionPartnerParameter(string key, string value) { SessionPartnerParameters[key] = value; }
        public static void removeSessionCallbackParameter(string key) { SessionCallbackParameters.Remove(key); }
        public static void removeSessionPartnerParameter(string key) { SessionPartnerParameters.Remove(key); }
        public static void resetSessionCallbackParameters() { SessionCallbackParameters.Clear(); }
        public static void resetSessionPartnerParameters() { SessionPartnerParameters.Clear(); }
        public static void setDeviceToken(string deviceToken) { DeviceToken = deviceToken; }
        public static void setReferrer(string referrer) { Referrer = referrer; }

        // The ids and the attribution come from Adjust's servers and the device's ad services, which are not here.
        public static string getAdid() { return null; }
        public static string getIdfa() { return null; }
        public static AdjustAttribution getAttribution() { return null; }

        /// <summary>
        /// The callback is never called here, so code waiting for the ad id does not go on; the
        /// real SDK calls it back with the Google ad id.
        /// </summary>
        public static void getGoogleAdId(Action<string> onDeviceIdsRead)
        {
            Debug.Log("Adjust: no Google Play services here, so no ad id is read");
        }
    }
}
