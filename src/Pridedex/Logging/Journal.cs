using System;
using System.IO;
using UnityEngine;

namespace Pridedex.Logging
{
	/// <summary>
	/// The game's log. Each line carries a priority and a context: a group name, or the type of
	/// the object that logs. Lines go to the logger given to Initialize and, when WriteToFile is
	/// set, to journal.log under persistentDataPath.
	/// </summary>
	public static class Journal
	{
		[Flags]
		public enum PriorityFlags
		{
			None = 0,
			Debug = 1,
			Info = 2,
			Warning = 4,
			Error = 8,
			High = Warning | Error,
			Medium = Info | High,
			All = Debug | Medium
		}

		public static bool ShowTimeStamp;
		public static bool WriteToConsole = true;
		public static bool WriteToFile;

		static PriorityFlags prioritiesToLog = PriorityFlags.All;
		static LogUnity logger = new LogUnity();

		public static void Initialize(LogUnity log, Action onInitialized)
		{
			logger = log;
			if (onInitialized != null)
			{
				onInitialized();
			}
		}

		public static void SetPrioritiesToLog(PriorityFlags priorities)
		{
			prioritiesToLog = priorities;
		}

		public static void Log(string message) { Write(PriorityFlags.Info, null, message); }

		public static void LogDebug(string message) { Write(PriorityFlags.Debug, null, message); }
		public static void LogInfo(string message) { Write(PriorityFlags.Info, null, message); }
		public static void LogWarning(string message) { Write(PriorityFlags.Warning, null, message); }
		public static void LogError(string message) { Write(PriorityFlags.Error, null, message); }

		public static void LogDebug(object context, string message) { Write(PriorityFlags.Debug, context, message); }
		public static void LogInfo(object context, string message) { Write(PriorityFlags.Info, context, message); }
		public static void LogWarning(object context, string message) { Write(PriorityFlags.Warning, context, message); }
		public static void LogError(object context, string message) { Write(PriorityFlags.Error, context, message); }

		static void Write(PriorityFlags priority, object context, string message)
		{
			if ((prioritiesToLog & priority) == 0)
			{
				return;
			}

			string line = message;
			if (context != null)
			{
				line = "[" + (context as string ?? context.GetType().Name) + "] " + line;
			}
			if (ShowTimeStamp)
			{
				line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + line;
			}

			if (WriteToConsole)
			{
				logger.Write(priority, line);
			}
			if (WriteToFile)
			{
				File.AppendAllText(Path.Combine(Application.persistentDataPath, "journal.log"), line + Environment.NewLine);
			}
		}
	}

	/// <summary>
	/// Journal output to the engine console: errors and warnings keep their level there.
	/// </summary>
	public class LogUnity
	{
		public void Write(Journal.PriorityFlags priority, string line)
		{
			if (priority == Journal.PriorityFlags.Error)
			{
				Debug.LogError(line);
			}
			else if (priority == Journal.PriorityFlags.Warning)
			{
				Debug.LogWarning(line);
			}
			else
			{
				Debug.Log(line);
			}
		}
	}
}
