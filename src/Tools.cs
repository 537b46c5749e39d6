/*
 * Static helpers shared across the game: a millisecond clock, formatting of millisecond counts as
 * hours, minutes and seconds, a GUID shape check, folder creation, texture resizing, a persisted
 * device id, and loading from Resources subfolders. The methods share no state, apart from the
 * clock's start ticks and the PlayerPrefs key for the id.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using IXTADOR.Core.Data;

public class Tools
{
	public static long startTicks;

	/// <summary>
	/// Get the time difference, in miliseconds, since the first time this function has been called.
	/// </summary>
	/// <returns>time difference, in miliseconds, since the first time this function has been called</returns>
	public static float GetTime()
	{
		// The first call records the start, so it returns 0. A tick is 100 ns, so dividing by
		// 10000 gives whole milliseconds.
		if (startTicks == 0)
		{
			startTicks = DateTime.Now.Ticks;
		}
		return (DateTime.Now.Ticks - startTicks) / 10000;
	}

	/** Timer Conversion Utilities */
	private static int hFactor = 3600000;
	private static int mFactor = 60000;
	private static int sFactor = 1000;

	public static string GetHoursMinutesTimer(int t)
	{
		// Each unit divides the full total, then wraps. For 5,430,000 ms: h = 1, m = 90 % 60 = 30,
		// giving "1h 30m".
		int h = t / (hFactor);
		int m = t / (mFactor);

		// Hours wrap at 24, so a day or more shows only the remainder.
		h %= 24;
		m %= 60;

		return h.ToString() + "h " + m.ToString() + "m";
	}

	public static string GetHoursMinutesSecondsTimer(int t)
	{
		int h = t / (hFactor);
		int m = t / (mFactor);
		int s = t / (sFactor);

		h %= 24;
		m %= 60;
		s %= 60;

		return h.ToString() + "h " + m.ToString() + "m " + s.ToString() + "s";
	}

	public static int HoursMinutesToMiliseconds(int h, int m)
	{
		int time = h * (hFactor);
		time += m * (mFactor);

		return time;
	}

	/** Regex Utilities */
	public static bool IsGuid(string guidString)
	{
		if (guidString == null)
			return false;

		// Accepts only the 36-character 8-4-4-4-12 form, with hyphens at 8, 13, 18 and 23 and hex
		// digits of either case elsewhere. Braced or unhyphenated forms fail.
		if (guidString.Length != 36)
		  return false;

		if (guidString[8] != '-' || guidString[13] != '-' || guidString[18] != '-' || guidString[23] != '-')
		  return false;

		for (int index = 0; index < 36; index++)
		{
			if (index == 8 || index == 13 || index == 18 || index == 23)
		    continue;

			if (!IsHex(guidString[index]))
		    return false;
		}

		return true;
	}

	static bool IsHex(char c)
	{
		return c >= '0' && c <= '9' || c >= 'a' && c <= 'f' || c >= 'A' && c <= 'F';
	}

	/** File Management Utilities */
	public static bool CheckAndCreateFolder(string folderpath)
	{
		try
		{
			// Existing folders count as success. Any exception is logged and turns into false.
			if (!Directory.Exists(folderpath))
			{
				Directory.CreateDirectory(folderpath);
			}

		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError(string.Format("Failed to create directories {0} : {1}", folderpath, e));
			return false;
		}

		return true;
	}

	/** Texture Toolkit */
	public static Texture2D ResizeTexture(Texture2D src, int destWidth, int destHeight)
	{
		int w = src.width;
		int h = src.height;

		// Make a copy of the original texture to avoid artifacts !!!
		Texture2D srcModifier = new Texture2D(w, h, src.format, false);
		Graphics.CopyTexture(src, 0, 0, 0, 0, w, h, srcModifier, 0, 0, 0, 0);
		srcModifier.Apply();

		// The copy is scaled by blitting into a temporary render texture with bilinear filtering.
		RenderTexture dest = RenderTexture.GetTemporary(destWidth, destHeight);
		dest.useMipMap = false;
		dest.filterMode = FilterMode.Bilinear;

		// ReadPixels reads from the active render texture, so dest must be active before the blit
		// and the read.
		RenderTexture.active = dest;
		Graphics.Blit(srcModifier, dest);

		// resize our current texture
		srcModifier.Resize(destWidth, destHeight);
		srcModifier.ReadPixels(new Rect(0, 0, destWidth, destHeight), 0, 0);
		srcModifier.Apply();

		RenderTexture.ReleaseTemporary(dest);
		RenderTexture.active = null;
		return srcModifier;
	}

	/** Manage Configuration */
	public static string USER_UUID_STRING_KEY = "USER_UUID_STRING_V2";

	public static string GetUUID()
	{
		string uuid = PlayerPrefs.GetString(USER_UUID_STRING_KEY, string.Empty);
		// In the editor, the device id is returned and PlayerPrefs is left untouched.
		if (Application.isEditor)
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		if (uuid == string.Empty)
		{
			// On a device with no saved id, the Android secure setting android_id is read through
			// JNI via the current activity's content resolver. It is then saved, so later calls
			// use PlayerPrefs.
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
			AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
			uuid = secure.CallStatic<string>("getString", contentResolver, "android_id");
			secure.Dispose();
			contentResolver.Dispose();
			currentActivity.Dispose();
			unityPlayer.Dispose();
			PlayerPrefs.SetString(USER_UUID_STRING_KEY, uuid);
		}

		return uuid;
	}

	public static Texture2D GetTextureResource(string resourceName)
	{
		string resourcePath = string.Format("images/{0}", resourceName);
		return Resources.Load(resourcePath) as Texture2D;
	}

	public static AudioClip GetAudioResource(string resourceName)
	{
		string resourcePath = string.Format("sounds/{0}", resourceName);
		return Resources.Load(resourcePath) as AudioClip;
	}

	public static GameObject GetPrefabResource(string resourceName)
	{
		string resourcePath = string.Format("prefabs/{0}", resourceName);
		return Resources.Load(resourcePath) as GameObject;
	}

	public static GameObject GetPrefabInstance(string resourceName)
	{
		GameObject resource = GetPrefabResource(resourceName);
		return UnityEngine.Object.Instantiate(resource, Vector3.zero, Quaternion.identity) as GameObject;
	}

	public static string GetPathToRoot(Transform t)
	{
		if (t == null)
		{
			return string.Empty;
		}
		else
		{
			// Recurses to the root, whose null parent yields an empty string, so a child under
			// Root gives "/Root/Child".
			return GetPathToRoot(t.parent) + "/" + t.name;
		}
	}
}
