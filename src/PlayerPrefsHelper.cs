/*
 * Typed wrappers over Unity PlayerPrefs that store every value under a key prefixed by the current
 * profile's UID, so each profile keeps its own entries. Every read takes a fallback that is
 * returned when the key is missing, and bools and TimeSpans are encoded into int and string slots.
 * Each call asks ProfileManager for the UID, so its instance must be reachable whenever these
 * methods run.
 */
using System;
using UnityEngine;

public static class PlayerPrefsHelper
{
	public static bool ContainsKey(string key)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.HasKey(storageKey);
	}

	public static void WriteInt(string key, int val)
	{
		string storageKey = GenerateStorageKey(key);
		PlayerPrefs.SetInt(storageKey, val);
	}

	public static int ReadInt(string key, int fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.GetInt(storageKey, fallback);
	}

    public static void WriteTimeSpan(string key, TimeSpan val)
    {
        string storageKey = GenerateStorageKey(key);
        // Stored in TimeSpan's invariant text form, e.g. 1 hour 30 minutes becomes "01:30:00",
        // which ReadTimeSpan parses back.
        PlayerPrefs.SetString(storageKey, val.ToString());
    }

    public static TimeSpan ReadTimeSpan(string key, TimeSpan fallback)
    {
        string storageKey = GenerateStorageKey(key);
        string savedTimeSpanString = PlayerPrefs.GetString(storageKey, fallback.ToString());

        TimeSpan timespan = new TimeSpan();
        
        // A missing key yields the fallback's own string, which parses back to the fallback; an
        // unparsable stored string also falls back.
        if(!TimeSpan.TryParse(savedTimeSpanString, out timespan))
        {
            timespan = fallback;
        }

        return timespan;
    }

	public static void WriteBool(string key, bool val)
	{
		string storageKey = GenerateStorageKey(key);

		int storageVal = val == false ? 0 : 1;

		PlayerPrefs.SetInt(storageKey, storageVal);
	}

	public static bool ReadBool(string key, bool fallback)
	{
		string storageKey = GenerateStorageKey(key);

		int storageFallback = fallback == false ? 0 : 1;

		int storageVal = PlayerPrefs.GetInt(storageKey, storageFallback);

		// Only a stored 1 reads as true; any other int, such as 2, reads as false.
		return (storageVal == 1);
	}

	public static void WriteString(string key, string val)
	{
		string storageKey = GenerateStorageKey(key);

		PlayerPrefs.SetString(storageKey, val);
	}

	public static string ReadString(string key, string fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.GetString(storageKey, fallback);
	}

	public static void WriteFloat(string key, float val)
	{
		string storageKey = GenerateStorageKey(key);
		PlayerPrefs.SetFloat(storageKey, val);
	}

	public static float ReadFloat(string key, float fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.GetFloat(storageKey, fallback);
	}

	private static string GenerateStorageKey(string suffix)
	{
		// E.g. UID "abc" and key "volume" give the storage key "abc_volume".
		return (string)MonoSingletonAuto<ProfileManager>.Instance.GetUID() + "_" + suffix;
	}
}
