using System;
using System.IO;
using Pridedex.Logging;
using UnityEngine;

namespace IXTADOR.Core.Data
{
	/// <summary>
	/// Holds the game's data tables. They are read from persistentDataPath when the manager is
	/// first used in a run, one JSON file per table, and written back by Save and when the app
	/// goes to the background or quits. Setting a value does not save it.
	/// </summary>
	public class DataManager : UnitySingleton<DataManager>
	{
		public DataTable gameGlobals;
		public DataTable[] dataTables;

		string folder;

		void Awake()
		{
			folder = Application.persistentDataPath;
			gameGlobals = new DataTable("gameGlobals");
			// Values the game starts with before the player picks any.
			gameGlobals.GetInt(GameGlobalsInts.PUZZLE_SIZE).Value = 100;
			gameGlobals.GetInt(GameGlobalsInts.TABLE_SIZE).Value = 1;
			gameGlobals.GetBool(GameGlobalsBools.SOUND).Value = true;
			gameGlobals.GetBool(GameGlobalsBools.MUSIC).Value = true;
			dataTables = new DataTable[] { gameGlobals };

			foreach (DataTable table in dataTables)
			{
				string path = FilePath(table);
				if (File.Exists(path))
				{
					try
					{
						table.Load(File.ReadAllText(path));
					}
					catch (Exception e)
					{
						Journal.LogError(this, "Could not read " + path + ": " + e.Message);
					}
				}
			}
		}

		public void Save()
		{
			Directory.CreateDirectory(folder);
			foreach (DataTable table in dataTables)
			{
				// Written aside first, so a failed write leaves the last save whole.
				string path = FilePath(table);
				File.WriteAllText(path + ".tmp", table.ToJson());
				File.Move(path + ".tmp", path, true);
			}
		}

		void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				Save();
			}
		}

		void OnApplicationQuit()
		{
			Save();
		}

		string FilePath(DataTable table)
		{
			return Path.Combine(folder, table.id + ".json");
		}
	}
}
