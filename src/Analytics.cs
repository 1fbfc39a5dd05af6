/*
 * A singleton component that forwards game events to the Amplitude SDK and keeps timing data
 * around them. Update counts how long the screen goes without touches and sends onboarding pulse
 * and player_action events. Those events are governed by two thresholds that LoadData reads from a
 * server-supplied definitions file. The same file configures the standard, metagame and gameplay
 * event definitions. Send is the only path to the SDK: it applies sampling, merges caller
 * parameters and user properties, and routes the IAP confirmation to revenue logging. Funnel
 * events must enter through SendFunnelEvent, which allows only forward steps; pause, resume and
 * quit end or start the SDK session.
 */
using System;
using System.Collections.Generic;
using Zeus.UI;
using JsonData = LitJson.JsonData;
using EPS;
using UnityEngine;
using System.Collections;

public class Analytics : MonoSingletonAuto<Analytics>
{
    // -------------------------------------------------------------------
    // Constants
    // -------------------------------------------------------------------

    const string InAppTimeKey = "Analytics::InAppTime";

    const string kAPIKey_Prod = "<AMPLITUDE_PROD_API_KEY>";
    const string kAPIKey_Dev = "<AMPLITUDE_DEV_API_KEY>";
    const string kAPISecret_Prod = "<AMPLITUDE_PROD_API_SECRET>";
    const string kAPISecret_Dev = "<AMPLITUDE_DEV_API_SECRET>";

    public class ListEventItem
    {
        public List<AnalyticsEvents.Base> data;
    }

    /// <summary>
    /// Both thresholds default to 0, which switches off the matching event in Update; LoadData
    /// overwrites them when the definitions file contains them.
    /// </summary>
    private float OnboardingPostIdleTime;
    private float OnboardingIdlePulseTime;

    /// <summary>
    /// Realtime mark up to which foreground time has already been added to the stored total; it
    /// starts at 0, meaning app startup.
    /// </summary>
    private float SessionInAppTime;

    /// <summary>
    /// Chosen by the production flag in the build settings; Init passes this key to the SDK.
    /// </summary>
    private string APIKey
    {
        get
        {
			if( EPSBuildSettings.AnalyticsProduction ) return kAPIKey_Prod;
            return kAPIKey_Dev;
        }
    }

    private string APISecret
    {
        get
        {
			if( EPSBuildSettings.AnalyticsProduction ) return kAPISecret_Prod;
			else return kAPISecret_Dev;
        }
    }

    public float SessionTime
    {
        get
        {
            return Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Adds the realtime elapsed since the last mark to the total stored in PlayerPrefs. For
    /// example, a stored 10 min, a mark of 30.0 and a current time of 95.25 give dt 65.25, split
    /// into 65 s and 250 ms, returning 11:05.250. With cache false, neither the store nor the mark
    /// changes, so later calls do not count that span twice.
    /// </summary>
    public TimeSpan GetInAppTime(bool cache = true)
    {
        // Pull the last cached InApp time
        TimeSpan time = PlayerPrefsHelper.ReadTimeSpan(InAppTimeKey, TimeSpan.Zero);

        // We need to increment that cached time for the time spent in-app
        float t2 = this.SessionTime;
        float dt = t2 - this.SessionInAppTime;
        int dts = (int)dt;
        TimeSpan dt_s = new TimeSpan(0, 0, 0, dts, (int)((dt - dts) * 1000));
        time = time.Add(dt_s);

        if (cache)
        {
            PlayerPrefsHelper.WriteTimeSpan(InAppTimeKey, time);
            this.SessionInAppTime = t2;
        }
        return time;
    }

    /// <summary>
    /// Seconds since the last touch; Update adds each frame's delta while no touch is active and
    /// resets it to 0 on any touch.
    /// </summary>
    public double OnboardingTime { get; private set; }

    public string Type
    {
        get
        {
            return "amplitude";
        }
    }

    public JsonData Response { get; private set; }

    private Zeus.UI.UIManager UIManager;

    // Instanced from MonoSingleton
    public Analytics()
    {
        this.Response = new JsonData();
    }

    public void ClearResponse()
    {
        this.Response.Clear();
    }

    /// <summary>
    /// A null argument clears the current data instead of replacing it, so Response itself never
    /// becomes null through this method.
    /// </summary>
    public void RetainResponse(JsonData response)
    {
        if (response != null)
        {
            this.Response = response;
        }
        else
        {
            this.Response.Clear();
        }
    }

    /// <summary>
    /// Returns false and leaves result untouched when Response is not a JSON object or lacks the
    /// key. Requesting JsonData or object returns the stored node unchanged, while other types are
    /// converted through the mapper.
    /// </summary>
    public bool TryGetResponseVaraible<T>(string key, ref T result)
    {
        if (this.Response == null)
        {
            return false;
        }

        if (!this.Response.IsObject)
        {
            return false;
        }

        IDictionary dict = this.Response;
        if (dict == null)
        {
            return false;
        }

        if (!dict.Contains(key))
        {
            return false;
        }

        object value = dict[key];
        if (value == null || value is T)
        {
            result = (T)value;
        }
        else
        {
            // JsonMapper maps only arrays and objects, so a single value is read as a one-item array.
            result = LitJson.JsonMapper.ToObject<T[]>("[" + ((JsonData)value).ToJson() + "]")[0];
        }

        return true;
    }

    /// <summary>
    /// Caches the scene lookup once found; while no UIManager exists, every call repeats the
    /// FindObjectOfType search.
    /// </summary>
    public UIManager getUIManager()
    {
        if (this.UIManager == null)
        {
            this.UIManager = FindObjectOfType<UIManager>();
        }

        return this.UIManager;
    }

    public void Update()
    {
        // If no pending touch, increment the idle time
        if (Input.touchCount == 0)
        {
            double ot = this.OnboardingTime;
            this.OnboardingTime += Time.deltaTime;

            // If the idle time pulse rate is set and we've elapsed greater
            // than that time since the last pulse, then send a pulse
            if (this.OnboardingIdlePulseTime > 0)
            {
                // Fires when the idle time crosses a multiple of the pulse interval. With an
                // interval of 10, going from 19.98 to 20.01 changes the quotient from 1 to 2, so
                // exactly one pulse is sent.
                if ((int)(this.OnboardingTime / this.OnboardingIdlePulseTime) > (int)(ot / this.OnboardingIdlePulseTime))
                {
                    // Send pulse event
                    this.Send(AnalyticsEvents.Gameplay.Onboarding("pulse", new string[0], this.getUIManager() != null ? this.getUIManager().ScreenHistory.ToArray() : null));
                }
            }
        }
        else
        {
            // Check if our post-idle post event threshold has been met
            if ((this.OnboardingPostIdleTime > 0) && (this.OnboardingPostIdleTime <= this.OnboardingTime))
            {
                // A touch after an idle spell at least as long as the threshold reports a player
                // action, with the screen history when a UIManager exists.
                this.Send(AnalyticsEvents.Gameplay.Onboarding("player_action", new string[0], this.getUIManager() != null ? this.getUIManager().ScreenHistory.ToArray() : null));
            }

            // Reset the idle onboarding time
            this.OnboardingTime = 0;
        }
    }

    /// <summary>
    /// Backgrounding ends the SDK session and returning starts a new one.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            this.endSession();
        }
        else
        {
            this.startSession();
        }
    }

    public void OnApplicationQuit()
    {
        this.endSession();
    }

    public void SetUserId(string userId)
    {
        Amplitude.Instance.setUserId(userId);
    }

    public string GetDeviceId()
    {
        return Amplitude.Instance.getDeviceId();
    }

    public void Init()
    {
        Amplitude.Instance.init(this.APIKey);
    }

    public int EnumerateData()
    {
        return 1;
    }

    /// <summary>
    /// Runs asynchronously when the server file arrives, so the thresholds and event definitions
    /// keep their defaults until then. Within each section, only events whose Name appears as a key
    /// are updated through FromJson; the rest are left as they were.
    /// </summary>
    public void LoadData()
    {
        // Load analytics event definitions
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("AnalyticsEvents.JSON", data =>
        {
            // Parse the JSON
            var envelope = EPSJson.ToObject<Dictionary<string, object>>(data, EPSJson.JsonLib.MiniJson);

            // Parse root values
            object obj;
            if (envelope.TryGetValue("OnboardingPostIdleTime", out obj))
            {
                this.OnboardingPostIdleTime = Convert.ToSingle(obj);
            }
            if (envelope.TryGetValue("OnboardingIdlePulseTime", out obj))
            {
                this.OnboardingIdlePulseTime = Convert.ToSingle(obj);
            }

            // Parse the standard event definitions
            Dictionary<string, object> dictionary;
            if (envelope.TryGetValue("standard", out obj)) {
                dictionary = obj as Dictionary<string, object>;
                foreach(var e in AnalyticsEvents.Standard.Values) {
                    if( dictionary.TryGetValue(e.Name, out obj) ) {
                        var jsonEntry = obj as Dictionary<string, object>;
                        e.FromJson( jsonEntry );
                    }
                }
            }

            // Parse the metagame event definitions
            if (envelope.TryGetValue("metagame", out obj)) {
                dictionary = obj as Dictionary<string, object>;
                foreach(var e in AnalyticsEvents.Metagame.Values) {
                    if( dictionary.TryGetValue(e.Name, out obj) ) {
                        var jsonEntry = obj as Dictionary<string, object>;
                        e.FromJson( jsonEntry );
                    }
                }
            }

            // Parse the gameplay event definitions
            if (envelope.TryGetValue("gameplay", out obj)) {
                dictionary = obj as Dictionary<string, object>;
                foreach(var e in AnalyticsEvents.Gameplay.Values) {
                    if( dictionary.TryGetValue(e.Name, out obj) ) {
                        var jsonEntry = obj as Dictionary<string, object>;
                        e.FromJson( jsonEntry );
                    }
                }
            }
        });
    }

    public void startSession()
    {
        Amplitude.Instance.startSession();
    }

    public void endSession()
    {
        Amplitude.Instance.endSession();
    }

    public void SendFunnelEvent(AnalyticsEvents.Funnel e, Dictionary<string, object> vars = null)
    {
        // We track the most recent funnel step sent
        // per funnel and make sure we don't send
        // out of sequence funnel events.
        int max = PlayerPrefsHelper.ReadInt(string.Format("MaxFunnelStep_{0}", e.Name), 0);
        // Each funnel keeps its highest sent step in PlayerPrefs. If the stored max is 2, step 3
        // is sent and stored as the new max, while a repeated 3 or an earlier 2 is dropped.
        int index = (int)e.EventParameters["event_index"];
        if(index > max)
        {
            // Remove the index parameter before sending
            e.EventParameters.Remove("event_index");

            // Lets Send accept this funnel event for the duration of this one call only.
            this.isFunnelEvent = true;
            this.Send(e, vars);
            this.isFunnelEvent = false;

            // Cache the most recent max index
            PlayerPrefsHelper.WriteInt(String.Format("MaxFunnelStep_{0}", e.Name), index);
            // Saved immediately so a crash cannot lose the step and allow it to be sent again.
            PlayerPrefs.Save();
        }
    }


    bool isFunnelEvent = false;
    public void Send(AnalyticsEvents.Base e, Dictionary<string, object> parameters = null)
    {
        // Disallow sending of an incorrect event via this main path call
        if (e is AnalyticsEvents.Funnel && !this.isFunnelEvent)
        {
            throw new ArgumentException("Funnel events should be sent via the SendFunnelEvent method only.");
        }

        // If the sample rate configured for this event is less
        // than or equal to the mod hash for this player....
        if (e.SampleRate <= MonoSingletonAuto<ProfileManager>.Instance.Random())
        {
            // This event was sampled and should not be sent
            return;
        }

        // Transfuse any dict parameters into the event
        if (parameters != null)
        {
            // Caller parameters overwrite same-named keys on the shared event object and remain
            // there for later sends of that event.
            foreach (KeyValuePair<string, object> p in parameters)
            {
                e.EventParameters[p.Key] = p.Value;
            }
        }

        // Gather user properties from wherever convenient,
        e.GatherUserProperties();

        // Send purchase event
        if (e == AnalyticsEvents.Standard._IapConfirmed)
        {
            object objProductId = string.Empty;
            if (e.EventParameters.TryGetValue("product_id", out objProductId))
                e.EventParameters.Remove("product_id");

            object objQuantity = 0;
            if (e.EventParameters.TryGetValue("quantity", out objQuantity))
                e.EventParameters.Remove("quantity");

            object objCurrencyValue = 0;
            if (e.EventParameters.TryGetValue("currency_value", out objCurrencyValue))
                e.EventParameters.Remove("currency_value");

            // Google store specific
            object objReceipt = string.Empty;
            if (e.EventParameters.TryGetValue("receipt", out objReceipt))
                e.EventParameters.Remove("receipt");

            object objSignature = string.Empty;
            if (e.EventParameters.TryGetValue("receipt_signature", out objSignature))
                e.EventParameters.Remove("receipt_signature");

            // Apple store specific
            object objCurrencyCode = string.Empty;
            if (e.EventParameters.TryGetValue("currency_code", out objCurrencyCode))
                e.EventParameters.Remove("currency_code");

            Amplitude.Instance.logRevenue((string)objProductId, (int)objQuantity, (float)objCurrencyValue, (string)objReceipt, (string)objSignature, (string)objCurrencyCode, e.EventParameters);
        }
        else
        {
            // Set user properties
            Amplitude.Instance.setUserProperties(e.UserProperties);

            // Send event and properties
            Amplitude.Instance.logEvent(e.Name, e.EventParameters);
        }
    }
}
