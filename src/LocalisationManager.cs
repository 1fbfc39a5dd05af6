using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using UnityEngine;
using EPS;
using Fabric.Crashlytics;
using Zeus;
using Zeus.Views;
using WyrmTale;

/// <summary>
/// Lazy singleton that loads base strings and current-language strings once; later language changes
/// do not reload files.
/// </summary>
public class LocalisationManager
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(LocalisationManager));

    private static LocalisationManager m_instance;

    //Used to log a key once only since this may be called frequently
    private Dictionary<string, bool> missingStringsLogged;
    
    /// <summary>
    /// Unknown maps to the English file; Thai maps to a development file rather than a language of
    /// its own.
    /// </summary>
    private readonly Dictionary<SystemLanguage, string> langToLocFile = new Dictionary<SystemLanguage, string>
    {
        { SystemLanguage.English, "Database/mtf_en" },
        { SystemLanguage.French, "Database/mtf_fr" },
        { SystemLanguage.German, "Database/mtf_de" },
        { SystemLanguage.Spanish, "Database/mtf_es" },
        { SystemLanguage.Italian, "Database/mtf_it" },
        { SystemLanguage.Portuguese, "Database/mtf_pt_BR" },
        { SystemLanguage.Japanese, "Database/mtf_ja" },
        { SystemLanguage.Korean, "Database/mtf_ko" },
        { SystemLanguage.ChineseSimplified, "Database/mtf_zh_Hans" },
        { SystemLanguage.ChineseTraditional, "Database/mtf_zh_Hant" },
        { SystemLanguage.Unknown, "Database/mtf_en" },
        { SystemLanguage.Thai, "Database/mtf_dev" },
    };

    private static bool outputBlank = false;

    private SystemLanguage baseLanguage = SystemLanguage.English;

    private Dictionary<string, string> baseStrings = new Dictionary<string, string>();

    private Dictionary<string, string> localizationStrings = new Dictionary<string, string>();

    private LocalisationManager()
    {
        // The missing-key log set exists only in non-final builds; the only path that reads it is
        // the non-final branch of LookupString.
        if (!EPSBuildSettings.FinalBuild)
        {
            this.missingStringsLogged = new Dictionary<string, bool>();
        }

        this.CurrentLanguage = Application.systemLanguage;
        
        if(this.CurrentLanguage == SystemLanguage.Unknown)
        {
            UnityEngine.Debug.Log("[LocalisationManager] Warning: unexpected system language, using English localization strings as a fallback.");
        }

        try
        {
            var json = new JSON();
            // Base strings load first so a failure on the current language file still leaves the
            // fallback table filled.
            json.serialized = Resources.Load<TextAsset>(this.langToLocFile[this.baseLanguage]).text;

            var transferList = from kv in json.fields select kv;
            
            foreach (var kv in transferList)
            {
                this.baseStrings[kv.Key] = kv.Value.ToString();
            }

            var json2 = new JSON();
            
            // A language missing from this table throws KeyNotFoundException, which the catch
            // below swallows, leaving localizationStrings empty.
            json2.serialized = Resources.Load<TextAsset>(this.langToLocFile[this.CurrentLanguage]).text;

            var transferList2 = from kv in json2.fields select kv;
            
            foreach (var kv in transferList2)
            {
                this.localizationStrings[kv.Key] = kv.Value.ToString();
            }
        }
        catch (Exception)
        {
            UnityEngine.Debug.Log("[LocalisationManager] Failed to load localization strings");
        }
    }

    public static LocalisationManager Instance
    {
        get
        {
            // Not thread-safe; first access builds the instance and loads all strings.
            return m_instance ?? (m_instance = new LocalisationManager());
        }
    }

    /// <summary>
    /// Gets the current language as given detected by the .NET framework and locale details
    /// </summary>
    public SystemLanguage CurrentLanguage { get; private set; }

    /// <summary>
    /// Sets the language of the localisation manager. This will inturn affect how localisation text
    /// will be looked up.
    /// 
    /// Where possible avoid using this, it should really only be used where you need to override the
    /// system language temporarily (Or test stuff in another language)
    /// </summary>
    /// <param name="newLanguage"></param>
    public void SetLanguage(SystemLanguage newLanguage)
    {
        // Only changes the reported language; the loaded strings stay those of the language
        // detected at startup.
        this.CurrentLanguage = newLanguage;
    }
    
    /// <summary>
    /// Looks up the string with a logged missing key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    [System.ComponentModel.Localizable(false)]
    public string RegisterKey(string key, string defaultString, params object[] parameters)
    {
        // Ignores key and just formats defaultString; a brace mismatch here throws
        // FormatException.
        return string.Format(defaultString, parameters);
    }

    /// <summary>
    /// Looks up localised text from a key. The key is the unique identify for each string and
    /// will be unique for every variation unlike older versions of the game which used to use defaults.
    /// 
    /// If you wish to perform formatting of the string you may pass in params as argument, using format
    /// strings to replace placeholders (Such as scores/percentages) in the content. 
    /// </summary>
    /// <param name="key"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    [System.ComponentModel.Localizable(false)]
    public string LookupString(string key, params object[] parameters)
    {
        // A null key is logged with a stack trace and the literal "NULL" is shown instead of
        // throwing.
        if (key == null)
        {
            logger.Error("Tried to look up null string", new Exception("Stacktrace for debugging"));
            
            key = "NULL";
            
            return key;
        }

        // Blank mode in dev builds hides all found text and marks missing keys in red, so
        // untranslated spots stand out on screen.
        if (LocalisationManager.outputBlank && !EPSBuildSettings.FinalBuild)
        {
            if (!this.localizationStrings.ContainsKey(key))
            {
                return "<color=red> ERROR </color>";
            }

            return string.Empty;
        }

        if (this.localizationStrings.ContainsKey(key))
        {
            return this.FormatFromDictionary(this.localizationStrings, key, parameters);
        }

        // Only final builds fall back to base strings; dev builds show the raw key so missing
        // translations are visible.
        if (EPSBuildSettings.FinalBuild)
        {
            // If we are on release build and have reached this point, we have missing localisation for the current language.
            // Fall back to the base language
            
            var inBaseStrings = this.baseStrings.ContainsKey(key);
            
            if (inBaseStrings)
            {
                return this.FormatFromDictionary(this.baseStrings, key, parameters);
            }

            // In release this should never happen, but we don't want to halt the game if base language is corrupt.
            // There is a risk though that this returning the key could break the layouting causing the text to 
            // not display causing a worse player experience, rather than the small glitch in the UI by return the raw key here.
            return key;
        }
        else
        {
            // Language is passed as the enum name for the report text.
            return this.LogMissingKeyAndReturn(key, this.CurrentLanguage.ToString());
        }
    }

    /// <summary>
    /// Reports each missing key at most once per session; the key is recorded only after the report
    /// call succeeds, so a failing report is retried on the next lookup.
    /// </summary>
    private string LogMissingKeyAndReturn(string key, string language)
    {
        // Send missing key to Crashalytics only once per key per game session
        if (!this.missingStringsLogged.ContainsKey(key) && MonoSingletonAuto<CrashLog>.Instance != null)
        {
            try
            {
                var logEntry = string.Format("[LocalisationManager] Missing localisation key {0} for language {1}", key, language);
                var stackTrace = new StackTrace();
                Crashlytics.RecordCustomException(logEntry, key, stackTrace);
                this.missingStringsLogged.Add(key, true);
                UnityEngine.Debug.Log("Logging to Crashlitics: " + key);
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log("FAILED TO LOG TO CRASHALYTICS : ERROR " + ex.Message + " ST: " + ex.StackTrace + " source:" + ex.Source);
            }
        }

        return key;
    }

    private string FormatFromDictionary(Dictionary<string, string> localisationDictionary, string key, params object[] parameters)
    {
        // Starts as the key so a bad format string shows the key rather than throwing into the UI.
        var value = key;
        try
        {
            value = string.Format(localisationDictionary[key], parameters);
        }
        catch (Exception ex)
        {
            logger.Error("The indexes of a format string do not match the number or arguments", ex);
        }

        return value;
    }

    /// <summary>
    /// Makes a localised time string representing the time in a long format (hours/mintes)
    /// in human readable format. For example, for a TimeSpan of one and a half hours, this
    /// function would return "1h 30m" where 'h' and 'm' are localised suffixes
    /// </summary>
    /// <param name="duration">time span to represent</param>
    /// <returns>A localised human readable string representing the time</returns>
    public string MakeTime(TimeSpan duration)
    {
        string timeStr = "???";

        // Hours use TotalHours so durations over a day keep counting in hours: 26h 5m gives
        // "home.timer.h.m" with 26 and 5.
        if ((int)duration.TotalHours > 0)
        {
            timeStr = duration.Minutes == 0
                ? this.LookupString("home.timer.h", (int)duration.TotalHours)
                : this.LookupString("home.timer.h.m", (int)duration.TotalHours, duration.Minutes);
        }
        else if (duration.Minutes > 0)
        {
            timeStr = duration.Seconds == 0
                ? this.LookupString("home.timer.m", duration.Minutes)
                : this.LookupString("home.timer.m.s", duration.Minutes, duration.Seconds);
        }
        else
        {
            // Below one minute, including zero and negative spans, falls through to seconds only.
            timeStr = this.LookupString("home.timer.s", duration.Seconds);
        }

        return timeStr;
    }
}
