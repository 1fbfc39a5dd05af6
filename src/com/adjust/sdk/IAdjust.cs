/*
 * Surface of the Adjust SDK: start it with a config, track events, toggle its state and read
 * device identifiers.
 */
using System;

namespace com.adjust.sdk {
    public interface IAdjust {
        bool isEnabled();

        string getAdid();

        AdjustAttribution getAttribution();

        void onPause();

        void onResume();

        void sendFirstPackages();

        void setEnabled(bool enabled);

        void setOfflineMode(bool enabled);

        void setDeviceToken(string deviceToken);

        void start(AdjustConfig adjustConfig);

        void trackEvent(AdjustEvent adjustEvent);

        string getIdfa();

        void setReferrer(string referrer);

        /// <summary>
        /// Hands the id to the callback instead of returning it.
        /// </summary>
        void getGoogleAdId(Action<string> onDeviceIdsRead);
    }
}
