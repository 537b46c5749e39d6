/*
 * Static bridge to the Android Flurry agent through Unity's AndroidJavaClass wrappers. The first
 * read of Agent fetches the agent class together with the current activity, so every public call
 * creates them lazily. Dispose ends the session and drops the class, and a later call fetches both
 * again. LogEvent copies its parameters into a java.util.HashMap. It turns the Java status it gets
 * back into FlurryEventStatus by ordinal, so this C# enum must list its members in the same order
 * as the Java one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pridedex.FlurryAnalytics
{
	public enum FlurryEventStatus
	{
		Failed,
		Recorded,
		UniqueCountExceeded,
		ParamsCountExceeded,
		LogCountExceeded,
		LoggingDelayed
	}

	/// <summary>
	/// Android log levels.
	/// </summary>
	public enum FlurryLogLevel
	{
		All = 2,
		Debug = 3,
		Info = 4,
		Warning = 5,
		Error = 6
	}

	public enum FlurryGender
	{
		Male,
		Female,
		Unknown
	}

	/// <summary>
	/// Calls the Flurry agent of the Android build through the Java bridge.
	/// </summary>
	public static class FlurryAndroid
	{
		static AndroidJavaClass agent;
		static AndroidJavaObject activity;

		static AndroidJavaClass Agent
		{
			get
			{
				if (agent == null)
				{
					agent = new AndroidJavaClass("com.flurry.android.FlurryAgent");
					// activity is assigned only here. Calls such as Agent.CallStatic("init",
					// activity, apiKey) still pass the right value, because C# evaluates the Agent
					// receiver before the arguments.
					activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
				}
				return agent;
			}
		}

		public static void Init(string apiKey) { Agent.CallStatic("init", activity, apiKey); }
		public static void OnStartSession() { Agent.CallStatic("onStartSession", activity); }
		public static void SetVersionName(string versionName) { Agent.CallStatic("setVersionName", versionName); }
		public static void SetLogLevel(FlurryLogLevel level) { Agent.CallStatic("setLogLevel", (int)level); }
		public static void SetUserId(string userId) { Agent.CallStatic("setUserId", userId); }
		public static void SetAge(int age) { Agent.CallStatic("setAge", age); }
		public static void SetGender(byte gender) { Agent.CallStatic("setGender", gender); }

		public static FlurryEventStatus LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			if (parameters == null)
			{
				// With no parameters, the logEvent overload that takes only the name is called.
				return Status(Agent.CallStatic<AndroidJavaObject>("logEvent", eventName));
			}
			using (AndroidJavaObject map = new AndroidJavaObject("java.util.HashMap"))
			{
				foreach (KeyValuePair<string, string> pair in parameters)
				{
					// Each pair becomes one string entry in the Java map. Keys are unique because
					// they come from a Dictionary.
					map.Call<AndroidJavaObject>("put", pair.Key, pair.Value);
				}
				return Status(Agent.CallStatic<AndroidJavaObject>("logEvent", eventName, map));
			}
		}

		/// <summary>
		/// Ends the session; nothing to do if none was started.
		/// </summary>
		public static void Dispose()
		{
			if (agent != null)
			{
				agent.CallStatic("onEndSession", activity);
				agent.Dispose();
				agent = null;
			}
		}

		static FlurryEventStatus Status(AndroidJavaObject status)
		{
			// The mapping is by position only: ordinal 0 gives Failed, 1 gives Recorded, and so
			// on.
			return (FlurryEventStatus)status.Call<int>("ordinal");
		}
	}
}
