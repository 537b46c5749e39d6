using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// DateTime values kept in PlayerPrefs as round-trip strings; a missing key reads as MinValue.
/// </summary>
public static class PlayerPrefsAdditions
{
    public static void SetDateTime(string key, DateTime value)
    {
        PlayerPrefs.SetString(key, value.ToString("o", CultureInfo.InvariantCulture));
    }

    public static DateTime GetDateTime(string key)
    {
        DateTime value;
        if (DateTime.TryParse(PlayerPrefs.GetString(key, string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
        {
            return value;
        }
        return DateTime.MinValue;
    }
}
