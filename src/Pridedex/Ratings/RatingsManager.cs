using System;
using UnityEngine;
using Pridedex.Logging;

namespace Pridedex.Ratings
{
	/// <summary>
	/// The player's answer to the rate prompt: Skip (rated), RemindLater or Never.
	/// </summary>
	public enum RatingsState
	{
		None,
		Skip,
		RemindLater,
		Never
	}

	/// <summary>
	/// Counts sessions and decides when the rate prompt may show: first after
	/// minLaunchesBeforeRating sessions, then again only once totalAppLaunches more sessions and
	/// minutesBetweenPrompts minutes have passed since the last prompt. A rating ends the prompts
	/// for this version, Never ends them for good. Kept in PlayerPrefs.
	/// </summary>
	public class RatingsManager : UnitySingleton<RatingsManager>
	{
		/// <summary>
		/// Set before leaving the app for an ad, so the return is not counted as a session.
		/// </summary>
		public static bool DontIncreaseSessionCount = false;

		private const string KEY_VERSION = "RATINGS_VERSION";
		private const string KEY_SESSIONS = "RATINGS_SESSIONS";
		private const string KEY_STATE = "RATINGS_STATE";
		private const string KEY_PROMPT_SESSION = "RATINGS_PROMPT_SESSION";
		private const string KEY_PROMPT_TIME = "RATINGS_PROMPT_TIME";

		private bool initialized = false;
		private int totalAppLaunches;
		private int minLaunchesBeforeRating;
		private int minutesBetweenPrompts;

		public void Initialize (string version, int totalAppLaunches, int minLaunchesBeforeRating, int minutesBetweenPrompts, int minutesTimeSinceLastEvent, int minutesTimetillNextEvent)
		{
			this.totalAppLaunches = totalAppLaunches;
			this.minLaunchesBeforeRating = minLaunchesBeforeRating;
			this.minutesBetweenPrompts = minutesBetweenPrompts;

			// A new version counts afresh, unless the player said never.
			if (PlayerPrefs.GetString (KEY_VERSION, string.Empty) != version)
			{
				PlayerPrefs.SetString (KEY_VERSION, version);
				PlayerPrefs.SetInt (KEY_SESSIONS, 0);
				PlayerPrefs.SetInt (KEY_PROMPT_SESSION, 0);
				if (State () != RatingsState.Never)
				{
					PlayerPrefs.SetInt (KEY_STATE, (int)RatingsState.None);
				}
			}

			initialized = true;
			IncreaseSessionCount ();
		}

		void OnApplicationPause (bool pauseState)
		{
			if (pauseState || !initialized)
			{
				return;
			}

			if (DontIncreaseSessionCount)
			{
				DontIncreaseSessionCount = false;
			}
			else
			{
				IncreaseSessionCount ();
			}
		}

		private void IncreaseSessionCount ()
		{
			PlayerPrefs.SetInt (KEY_SESSIONS, PlayerPrefs.GetInt (KEY_SESSIONS, 0) + 1);
			PlayerPrefs.Save ();
			Journal.LogInfo (this, "Session " + PlayerPrefs.GetInt (KEY_SESSIONS, 0));
		}

		private RatingsState State ()
		{
			return (RatingsState)PlayerPrefs.GetInt (KEY_STATE, (int)RatingsState.None);
		}

		/// <summary>
		/// True when the prompt may show now; a true answer counts as a prompt.
		/// </summary>
		public bool ShouldAllowRating ()
		{
			RatingsState state = State ();
			if (!initialized || state == RatingsState.Skip || state == RatingsState.Never)
			{
				return false;
			}

			int sessions = PlayerPrefs.GetInt (KEY_SESSIONS, 0);
			if (sessions < minLaunchesBeforeRating)
			{
				return false;
			}

			int promptSession = PlayerPrefs.GetInt (KEY_PROMPT_SESSION, 0);
			if (promptSession > 0)
			{
				DateTime promptTime = new DateTime (long.Parse (PlayerPrefs.GetString (KEY_PROMPT_TIME, "0")));
				if (sessions - promptSession < totalAppLaunches || DateTime.UtcNow < promptTime.AddMinutes (minutesBetweenPrompts))
				{
					return false;
				}
			}

			PlayerPrefs.SetInt (KEY_PROMPT_SESSION, sessions);
			PlayerPrefs.SetString (KEY_PROMPT_TIME, DateTime.UtcNow.Ticks.ToString ());
			PlayerPrefs.Save ();
			return true;
		}

		public void DidRate (RatingsState state)
		{
			PlayerPrefs.SetInt (KEY_STATE, (int)state);
			PlayerPrefs.Save ();
		}
	}
}
