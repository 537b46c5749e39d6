/*
 * Small static helpers: an approximate float comparison, formatting of elapsed seconds as text,
 * and reading the Android version code through the current activity.
 */
using System;
using UnityEngine;

namespace Oblebex
{
	public enum TimeStringFormat
	{
		MinutesSeconds,
		HoursMinutesSeconds,
		Seconds
	}

	public static class GeneralUtil
	{
		public static bool IsApproximatelyEqual(float a, float b, float epsilon)
		{
			// The test is strictly less than, so a difference exactly equal to epsilon is not
			// equal, and an epsilon of 0 never matches.
			return Math.Abs(a - b) < epsilon;
		}
	}

	public static class TimeUtil
	{
		/// <summary>
		/// Whole seconds, e.g. 75.4 gives "1:15", "0:01:15" or "75".
		/// </summary>
		public static string TimeToString(float seconds, TimeStringFormat format)
		{
			// The int cast truncates toward zero, dropping the fraction before any formatting.
			TimeSpan time = TimeSpan.FromSeconds((int)seconds);
			switch (format)
			{
				case TimeStringFormat.HoursMinutesSeconds:
					// Hours are not wrapped at 24: 90000 seconds gives "25:00:00".
					return string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
				case TimeStringFormat.Seconds:
					return ((int)time.TotalSeconds).ToString();
				default:
					// Minutes are not wrapped at 60: 3725 seconds gives "62:05".
					return string.Format("{0}:{1:00}", (int)time.TotalMinutes, time.Seconds);
			}
		}
	}

	public static class BuildInformationHelper
	{
		/// <summary>
		/// The Android build's versionCode; null on other platforms.
		/// </summary>
		public static int? GetAndroidVersionCode()
		{
			if (Application.platform != RuntimePlatform.Android)
			{
				return null;
			}
			// Reaches the running activity through UnityPlayer and calls getVersionCode on it over
			// JNI.
			AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			return activity.Call<int>("getVersionCode");
		}
	}
}
