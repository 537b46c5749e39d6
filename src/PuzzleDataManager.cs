/*
 * Tracks the player's in-progress puzzle manifest, the completed puzzle list and a
 * best-piece-count completion history, each stored as a JSON string in the game's global data
 * store; the full state of each in-progress puzzle goes to its own file, named by ID, under the
 * saved-games directory. Initialize must run first: it loads the manifest and history, sets the
 * saved-games path, runs the versioned migrations and then one slot of a daily cleanup rotation.
 * The completed list loads lazily through CompletedPuzzleData. Saving a puzzle updates its
 * manifest entry and its file, and completing one moves it out of the manifest into the completed
 * list and history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class PuzzleDataManager :  UnitySingleton< PuzzleDataManager>, IDataManager
{
	/// <summary>
	/// Values for the stored data version number: each migration runs only while the stored number
	/// is below its constant, then raises it to that constant.
	/// </summary>
	public const int DATA_MIGRATION_3_4_3 = 1;
	public const int DATA_MIGRATION_3_4_4 = 2;
	public const int DATA_MIGRATION_3_4_6 = 3;
	public const int DATA_MIGRATION_3_6_0 = 3;
	
	/// <summary>
	/// Holds light entries for in-progress puzzles; the heavy SerializedListData is cleared here
	/// and kept only in the per-ID files.
	/// </summary>
	private List< PuzzleData > puzzleDataManifest = new List< PuzzleData >();
	/// <summary>
	/// Read through CompletedPuzzleData so the stored list is loaded before use.
	/// </summary>
	private List<PuzzleData> completedPuzzleData = new List<PuzzleData>();
		
	/// <summary>
	/// Writing its Value replaces the stored manifest JSON; a DataManager.Save call is what
	/// persists it.
	/// </summary>
	private IXTADOR.Core.Data.DataVar< string > puzzleDataManifestDataVar;
	
	private string savedGamesPath;
	
	private IXTADOR.Core.Data.DataVar< string > completedPuzzleDataVar;
	private IXTADOR.Core.Data.DataVar< string > puzzlesCompletionHistoryDataVar;
	/// <summary>
	/// Maps a puzzle name to the highest piece count the player has completed it with.
	/// </summary>
	public SerializableDictionary< string, int > CompletedHistory;
	
	public List<PuzzleData> CompletedPuzzleData
	{
		get
		{
			// Loads the stored list the first time any caller touches it.
			CheckAndInitCompletedDataVar();
			return completedPuzzleData;
		}
	}
	
	public List< PuzzleData > GetSavedData()
	{
		return puzzleDataManifest;
	}

	public void Initialize()
	{
		puzzleDataManifestDataVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString( IXTADOR.Core.Data.GameGlobalsStrings.PUZZLES_INPROGRESS_MANIFEST, true );
		
		puzzleDataManifest    = JsonConvert.DeserializeObject< List< PuzzleData > >( puzzleDataManifestDataVar.Value );
		// A stored value that deserializes to null becomes an empty list, so later code can
		// iterate without null checks.
		if (puzzleDataManifest == null)
		{
			puzzleDataManifest = new List< PuzzleData >();
		}
		
		puzzlesCompletionHistoryDataVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString( IXTADOR.Core.Data.GameGlobalsStrings.PUZZLE_COMPLETION_HISTORY, true);
		CompletedHistory = JsonConvert.DeserializeObject<SerializableDictionary<string, int>>(puzzlesCompletionHistoryDataVar.Value);
		// Same fallback as the manifest: no stored history means an empty dictionary.
		if (CompletedHistory == null)
		{
			CompletedHistory = new SerializableDictionary<string, int>();
		}
		
		// Must be set before Migrate, because the migrations read and write per-puzzle files under
		// this path.
		savedGamesPath = string.Format( "{0}/{1}", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_SAVED_GAMES );
		
		// Migrations run before the cleanup, so validation and file removal see data in its
		// current format.
		Migrate();
		DataCleanup();
	}
	
	public bool ReportPuzzleCompleted(string puzzleID, int numpieces, bool update = false)
	{
		Pridedex.Logging.Journal.LogDebug(this, "Checking " + puzzleID + " num = " + numpieces);
		// A puzzle not yet in the history counts as 0 pieces.
		int numentries = CompletedHistory.ContainsKey(puzzleID) ? CompletedHistory[puzzleID] : 0;
		// Only a strictly higher count replaces the record: if 100 is stored, reporting 64 or 100
		// returns false, while reporting 200 stores 200 and returns true.
		if (numpieces > numentries)
		{
			Pridedex.Logging.Journal.LogInfo(this, "======  Updated " + puzzleID + " num = " + numpieces);
			CompletedHistory[puzzleID] = numpieces;
			// With update false the new record stays in memory until some caller serializes
			// CompletedHistory, as Migrate360 does.
			if (update)
			{
				puzzlesCompletionHistoryDataVar.Value = JsonConvert.SerializeObject(CompletedHistory);
				IXTADOR.Core.Data.DataManager.Instance.Save();
			}
			return true;
		}
		
		return false;
	}
	
	public void DataCleanup()
	{
		// Uses only the day of the year, so the check compares days and ignores the year.
		int dayofyear = System.DateTime.Now.DayOfYear;
		
		int lastdayran = PlayerPrefs.GetInt("LAST_CHECK_RAN", 0);
		int lastdaychecked = PlayerPrefs.GetInt("LAST_CHECK_DAY", 0);
		
		Pridedex.Logging.Journal.LogInfo(this, "Today day of year = " + dayofyear + " last time checked = " + lastdaychecked + " next check to run = " + lastdayran);
		
		int maxcheck = 6;
		
		// Runs at most one task per distinct day, because LAST_CHECK_DAY is overwritten with today
		// after each run.
		if (dayofyear != lastdaychecked)
		{
			// Six slots rotate, one per day the app starts: 0 validates data, 1 clears sharing
			// images older than 7, 2 removes unused daily files, 4 regenerates completed images,
			// and 3 and 5 do nothing. Each task therefore runs about once every six check days.
			switch(lastdayran%maxcheck)
			{
				case 0:
					ValidatePuzzleData();
				break;
				
				case 1:
					Pridedex.Logging.Journal.LogInfo(this, "Cleanup Social Sharing Images");
					SocialSharingManager.CleanupFiles(7);
				break;
				
				case 2:
					// Only starts the coroutine. The counter below advances right away, so a run
					// cut short is not retried until slot 2 comes round again.
					StartCoroutine(CheckAndRemoveUnusedDailyPuzzles());
				break;
				
				case 3:
					Pridedex.Logging.Journal.LogInfo(this, "Skipping today");
				break;
				
				case 4:
					StartCoroutine(SyncCompletedImages());
				break;
				
				case 5:
					Pridedex.Logging.Journal.LogInfo(this, "Skipping today");
				break;
			}			
			
			lastdayran++;
			// Stored modulo 6 so the counter stays in 0 to 5: a stored 5 runs the skip slot,
			// becomes 6 and is saved as 0.
			PlayerPrefs.SetInt("LAST_CHECK_RAN", (lastdayran%maxcheck));
			PlayerPrefs.SetInt("LAST_CHECK_DAY", dayofyear);
		}
		else
		{
			Pridedex.Logging.Journal.LogInfo(this, "No Check for today");
		}
	}
	
	public IEnumerator SyncCompletedImages()
	{
		Pridedex.Logging.Journal.LogInfo(this, "Running SyncCompletedImages CHECK");
		// Gets the entries whose completed images need to be regenerated, then rebuilds them one
		// per frame.
		var needregeneratedallpuzzlelist = CompletedImageManager.SyncAndRemoveUnUsed();
		
		if (needregeneratedallpuzzlelist.Count == 0)
		{
			yield break;
		}
		
		while(needregeneratedallpuzzlelist.Count > 0)
		{
			// Works from the end so each RemoveAt is cheap, and stops when the list is empty.
			needregeneratedallpuzzlelist[needregeneratedallpuzzlelist.Count-1].GenerateCompletedImage();
			needregeneratedallpuzzlelist.RemoveAt(needregeneratedallpuzzlelist.Count-1);
			yield return null;
		}
	}
	
	private void CheckAndInitCompletedDataVar()
	{
		// A null DataVar means the completed list has not been loaded yet; after the first load
		// the stored value is never read again.
		if (completedPuzzleDataVar == null)
		{
			completedPuzzleDataVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString( IXTADOR.Core.Data.GameGlobalsStrings.PUZZLES_COMPLETED, true );
		
			completedPuzzleData    = JsonConvert.DeserializeObject< List< PuzzleData > >( completedPuzzleDataVar.Value );
			if (completedPuzzleData == null)
			{
				completedPuzzleData = new List< PuzzleData >();
			}
		}
	}
	
	public void SaveCompletedPuzzleData()
	{
		CheckAndInitCompletedDataVar();
		// Serializes the whole list each time and overwrites the stored string, then saves.
		completedPuzzleDataVar.Value = JsonConvert.SerializeObject( completedPuzzleData );
		
		Pridedex.Logging.Journal.LogInfo(this, "SaveCompletedPuzzleData = " + completedPuzzleDataVar.Value);
		
		IXTADOR.Core.Data.DataManager.Instance.Save();
	}
	
	public void AddCompletedPuzzleData( PuzzleData puzzledata, bool save = true )
	{
		// Add at the end of the completed puzzles
		CompletedPuzzleData.Add( puzzledata );
		// Callers adding several entries can pass false and save once at the end.
		if ( save )
		{
			SaveCompletedPuzzleData();
		}
	}
	
	public void DeleteAllCompletedPuzzles()
	{
		Pridedex.Logging.Journal.LogDebug(this, "DeleteAllCompletedPuzzles");
		CompletedPuzzleData.Clear();
		SaveCompletedPuzzleData();
	}

    public void RemoveCompletedPuzzle(Guid id)
    {
        // Removes only the first entry whose ID matches, and saves only when one is found.
        for (int i = 0; i < completedPuzzleData.Count; i++)
        {
            if (completedPuzzleData[i].ID.Equals(id))
            {
                completedPuzzleData.RemoveAt(i);
                SaveCompletedPuzzleData();
                break;
            }
        }
    }
	
	/// <summary>
	/// Runs the 3.4.3, 3.4.4 and 3.4.6 steps in that order. Each step checks the version number
	/// itself, so calling this again does nothing once all have run.
	/// </summary>
	public bool Migrate()
	{
		bool migrated = false;
		
		if (Migrate343())
		{
			// Migrate343 writes the old list into the manifest's stored string, so the in-memory
			// manifest loaded by Initialize is replaced before the later steps iterate it.
			puzzleDataManifest    = JsonConvert.DeserializeObject< List< PuzzleData > >( puzzleDataManifestDataVar.Value );
			migrated = true;
		}
		
		if (Migrate344())
		{
			migrated = true;
		}
		
		if (Migrate346())
		{
			migrated = true;
		}
		
		// True if any step changed stored data.
		return migrated;
		
	}
	
	public bool Migrate360()
	{
		// Copies completed puzzles that are not daily or custom into the history, keeping the
		// higher piece count for each name.
		if (GetDataVersionNumber() < DATA_MIGRATION_3_6_0)
		{
			bool migrated = false;
			foreach( PuzzleData completedpuzzle in CompletedPuzzleData)
			{
				if (!completedpuzzle.IsDailyPuzzle && !completedpuzzle.IsCustomPuzzle)
				{
					// The compound |= always evaluates the call, so every entry is reported even
					// after one returns true.
					migrated |= ReportPuzzleCompleted(completedpuzzle.PuzzleID, completedpuzzle.NumberOfPieces, false);
				}
			}
			
			if (migrated)
			{
				// No Save follows here; the next DataManager.Save in this method is the one inside
				// SetDataVersionNumber.
				puzzlesCompletionHistoryDataVar.Value = JsonConvert.SerializeObject(CompletedHistory);
			}
			
			SetDataVersionNumber(DATA_MIGRATION_3_6_0);			

			return migrated;
		}
		
		return false;
	}
	
	public bool Migrate343()
	{
		// The old format kept full puzzle state in one stored list; this splits it into per-ID
		// files plus a manifest.
		if ( GetDataVersionNumber() < DATA_MIGRATION_3_4_3 )
		{
			bool migrated = false;
		
			IXTADOR.Core.Data.DataVar< string > puzzlesInProgressDataVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString( IXTADOR.Core.Data.GameGlobalsStrings.PUZZLES_INPROGRESS, true );
		
			List< PuzzleData > oldPuzzleList = JsonConvert.DeserializeObject< List< PuzzleData > >( puzzlesInProgressDataVar.Value );
			if (oldPuzzleList != null)
			{
				if (oldPuzzleList.Count > 0)
				{
					migrated = true;
				}
				
				foreach (var puzzle in oldPuzzleList)
				{
					// Each puzzle's full JSON is written before SerializedListData is cleared, so
					// the file keeps the full state and only the stripped copy goes into the
					// manifest.
					StreamWriter writer = File.CreateText(string.Format( "{0}/{1}", savedGamesPath, puzzle.ID ));
					writer.WriteLine(JsonConvert.SerializeObject(puzzle));
					writer.Close();
					Pridedex.Logging.Journal.LogDebug(this, "Migrated puzzle to new save file " + puzzle.ID);
					puzzle.SerializedListData = null;
				}
			
				IXTADOR.Core.Data.DataVar< string > puzzleDataManifestDataVarOld = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString( IXTADOR.Core.Data.GameGlobalsStrings.PUZZLES_INPROGRESS_MANIFEST, true );
				puzzleDataManifestDataVarOld.Value = JsonConvert.SerializeObject(oldPuzzleList);
				// Clearing the old key leaves nothing in it to migrate again.
				puzzlesInProgressDataVar.Value = null;
				Pridedex.Logging.Journal.LogDebug(this, "Manifest after 0 -> 1 Migration:/n" + puzzleDataManifestDataVarOld.Value );
			}
			
			// The version is raised even when there was no old list, but the method returns true
			// only when the old list had entries.
			SetDataVersionNumber(DATA_MIGRATION_3_4_3);
			return migrated;
		}
		
		return false;
	}
	
	public static void CreateCustomPuzzlePreviewImage(string srcfullsizeimagefilepath, bool overwrite = false)
	{
		// For example, a source ending in Custom_Image5.jpg gives Preview-Custom_Image5.jpg beside
		// it. If the path lacks that text, the destination equals the existing source, so nothing
		// is written unless overwrite is true.
		var previewfile = srcfullsizeimagefilepath.Replace("Custom_Image", "Preview-Custom_Image");
		CreateResizedCustomPuzzleImage(srcfullsizeimagefilepath, previewfile, 500, 500, overwrite);
	}
	
	public static void CreateCustomPuzzleThumbnailImage(string srcfullsizeimagefilepath, bool overwrite = false)
	{
		var thumbfile = srcfullsizeimagefilepath.Replace("Custom_Image", "Thumb-Custom_Image");
		// Same naming rule as the preview, with a Thumb- prefix and a 200 by 200 size.
		CreateResizedCustomPuzzleImage(srcfullsizeimagefilepath, thumbfile, 200, 200, overwrite);
	}	
	
	public static void CreateResizedCustomPuzzleImage(string srcpath, string destpath, int w, int h, bool overwrite = false)
	{
		// An existing output is kept unless overwrite is set, and a missing source leaves the
		// method doing nothing.
		if (!overwrite && File.Exists(destpath))
		{
			return;
		}
		
		if (File.Exists(srcpath))
		{
			Pridedex.Logging.Journal.LogInfo(PuzzleDataManager.Instance, "Generating custom image = " + srcpath + " to " + destpath);
			// The 1 by 1 size is a placeholder; LoadImage resizes the texture to the decoded
			// image.
			Texture2D srcimg = new Texture2D( 1, 1, TextureFormat.RGB24, false );
			byte[] FileData = File.ReadAllBytes( srcpath );
			srcimg.LoadImage( FileData );
			
			Texture2D newimg = Tools.ResizeTexture(srcimg, w, h);
			FileData = newimg.EncodeToJPG();
			File.WriteAllBytes(destpath, FileData);			
			// Both textures are Unity objects, so they are destroyed here once the JPG bytes are
			// written.
			Destroy(srcimg);
			Destroy(newimg);
		}
	}
	
	public bool Migrate344()
	{
		if ( GetDataVersionNumber() < DATA_MIGRATION_3_4_4 )
		{
			/* completedpuzzles update */
			bool completedsave = false;
			// Upgrades each completed entry; |= visits every entry even after one reports a
			// change.
			if (CompletedPuzzleData != null)
			{
				Pridedex.Logging.Journal.LogInfo(this, "[Migrate344] Migrating completedpuzzles to 3_4_4 data v2");
				foreach( PuzzleData completedpuzzle in CompletedPuzzleData)
				{
					completedsave |= completedpuzzle.CheckAndMigrateToV2();
				}
			}
			
			if (completedsave)
			{
				SaveCompletedPuzzleData();
				Pridedex.Logging.Journal.LogInfo(this, "[Migrate344] Completedpuzzles Data updated and saved to 3_4_4");
			}
			/* completedpuzzles update */
			
			
			Pridedex.Logging.Journal.LogInfo(this, "[Migrate344] Migrating inprogress data to 3_4_4 data v2");
			bool inprogresssave = false;
			
			// Upgrades both the per-puzzle file and its manifest entry. The file is rewritten only
			// when its own copy changed.
			foreach( PuzzleData savedpuzzle in puzzleDataManifest)
			{
				var savedgamefilepath = savedGamesPath + "/" + savedpuzzle.ID;				
				if (File.Exists(savedgamefilepath))
				{	
					Pridedex.Logging.Journal.LogInfo(this, "[Migrate344] ++++++++Migrating saved file for " + savedpuzzle.ID);
					string savedgamejson = File.ReadAllText(savedgamefilepath);
					PuzzleData savedpuzzlefiledata  = JsonConvert.DeserializeObject< PuzzleData >(savedgamejson);
					
					if (savedpuzzlefiledata.CheckAndMigrateToV2())
					{
						File.WriteAllText(savedgamefilepath, JsonConvert.SerializeObject(savedpuzzlefiledata));
						Pridedex.Logging.Journal.LogInfo(this, "[Migrate344] --------Writing back to savbed file " + savedgamefilepath);
					}
				}
				
				// The manifest entry is upgraded even when its file is missing.
				inprogresssave |= savedpuzzle.CheckAndMigrateToV2();
			}
			
			if (inprogresssave)
			{
				var puzzleDataManifestDataVarNew = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString( IXTADOR.Core.Data.GameGlobalsStrings.PUZZLES_INPROGRESS_MANIFEST, true );
				
				// Strips the heavy data before the manifest is stored, so it stays only in the
				// per-puzzle files.
				foreach( PuzzleData savedpuzzle in puzzleDataManifest)
				{
					savedpuzzle.SerializedListData = null;
				}
				
				puzzleDataManifestDataVarNew.Value = JsonConvert.SerializeObject(puzzleDataManifest);
				
				Pridedex.Logging.Journal.LogInfo(this, "[Migrate344] Completedpuzzles Data updated and saved to 3_4_4");
			}
			
			SetDataVersionNumber(DATA_MIGRATION_3_4_4);
			// True if either the completed list or the in-progress manifest changed.
			return inprogresssave || completedsave ;
		}
		
		return false;
	}	
	
	/* Migrate clean bad data */
	public bool Migrate346()
	{
		if ( GetDataVersionNumber() < DATA_MIGRATION_3_4_6 )
		{
			/* completedpuzzles update */
			bool completedsave = false;
			if (CompletedPuzzleData != null)
			{
				Pridedex.Logging.Journal.LogInfo(this, "[Migrate346] Migrating completedpuzzles to 3_4_6");
				foreach( PuzzleData completedpuzzle in CompletedPuzzleData)
				{
					// Each completed entry is checked; a change on any entry triggers one save of
					// the whole list.
					completedsave |= completedpuzzle.CheckFixBadData346();
				}
			}
			
			if (completedsave)
			{
				SaveCompletedPuzzleData();
				Pridedex.Logging.Journal.LogInfo(this, "[Migrate346] Completedpuzzles Data updated and saved to 3_4_6");
			}
			/* completedpuzzles update */
			
			List< PuzzleData > toremove = new List<PuzzleData>();
			Pridedex.Logging.Journal.LogInfo(this, "[Migrate346] Scan and fix inprogressupdated to 3_4_6 data");
			bool inprogresssave = false;
			foreach( PuzzleData savedpuzzle in puzzleDataManifest)
			{
				var savedgamefilepath = savedGamesPath + "/" + savedpuzzle.ID;				
				// An entry whose file is missing goes to the else branch and is dropped whatever
				// its PuzzleID.
				if (File.Exists(savedgamefilepath))
				{	
					Pridedex.Logging.Journal.LogInfo(this, "[Migrate346]  ++++++++Migrating saved file for " + savedpuzzle.ID);
					string savedgamejson = File.ReadAllText(savedgamefilepath);
					PuzzleData savedpuzzlefiledata  = JsonConvert.DeserializeObject< PuzzleData >(savedgamejson);
					
					if (savedpuzzlefiledata.CheckFixBadData346())
					{
						File.WriteAllText(savedgamefilepath, JsonConvert.SerializeObject(savedpuzzlefiledata));
						Pridedex.Logging.Journal.LogInfo(this, "--------Writing back to savbed file " + savedgamefilepath);
					}
					
					// The file is fixed first. Then a manifest entry with an empty PuzzleID is
					// queued for removal instead of being fixed.
					if (string.IsNullOrEmpty(savedpuzzle.PuzzleID))
					{
						inprogresssave = true;
						toremove.Add(savedpuzzle);
						Pridedex.Logging.Journal.LogInfo(this, "[Migrate346] removing progress due to PuzzleID is empty");
					}
					else
					{
						inprogresssave |= savedpuzzle.CheckFixBadData346();
					}
				}
				else
				{
					toremove.Add(savedpuzzle);
					inprogresssave = true;
					Pridedex.Logging.Journal.LogError(this, "[Migrate346] removing progress due to File is missing for " + savedgamefilepath + " PID = " + savedpuzzle.PuzzleID);
				}
			}
			
			if (inprogresssave)
			{
				if (toremove.Count > 0)
				{
					// Removals wait until after the scan, because changing the list inside its
					// foreach would break the enumeration.
					foreach(var removeprogress in toremove)
					{
						puzzleDataManifest.Remove(removeprogress);
					}
					
					Pridedex.Logging.Journal.LogInfo(this, "[Migrate346] Progress removed count is " + toremove.Count);
				}
				
				var puzzleDataManifestDataVarNew = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString( IXTADOR.Core.Data.GameGlobalsStrings.PUZZLES_INPROGRESS_MANIFEST, true );
				
				foreach( PuzzleData savedpuzzle in puzzleDataManifest)
				{
					// As in Migrate344, the manifest is stored without the heavy data.
					savedpuzzle.SerializedListData = null;
				}
				
				puzzleDataManifestDataVarNew.Value = JsonConvert.SerializeObject(puzzleDataManifest);
				
				Pridedex.Logging.Journal.LogInfo(this, "[Migrate346] Completedpuzzles Data updated and saved to 3_4_6");
			}
			
			SetDataVersionNumber(DATA_MIGRATION_3_4_6);
			return inprogresssave || completedsave ;
		}
		
		return false;
	}
	
	public bool ValidatePuzzleData()
	{
		int numentries = 0;
		bool dirty = false;
		if (CompletedPuzzleData != null)
		{
			Pridedex.Logging.Journal.LogInfo(this, "Validating Completed PuzzleData");
			
			numentries = CompletedPuzzleData.Count;
			// Walks backwards so RemoveAt never shifts an entry that has not yet been visited.
			for( int idx = numentries - 1; idx >= 0; idx--)
			{
				if (string.IsNullOrEmpty(CompletedPuzzleData[idx].PuzzleID))
				{
					Pridedex.Logging.Journal.LogWarning(this,"[ValidatePuzzleData] Removing bad completed puzzle data idx = " + idx + " PackID = " + CompletedPuzzleData[idx].PuzzlePackID);
					CompletedPuzzleData.RemoveAt(idx);
					dirty = true;
				}
				else if (!CompletedPuzzleData[idx].IsEmbeddedPuzzle && !CompletedPuzzleData[idx].IsStreamingAssetPuzzle)
				{
					var thumpath = CompletedPuzzleData[idx].GetThumbnailFileName(true);
					if (!File.Exists(thumpath))
					{
						Pridedex.Logging.Journal.LogWarning(this,"[ValidatePuzzleData] Removing missing thumbnail bad completed puzzle data idx = " + idx + " ID = " + CompletedPuzzleData[idx].PuzzleID);
						CompletedPuzzleData.RemoveAt(idx);
						dirty = true;
					}
				}
			}
		}
		
		if (dirty)
		{
			SaveCompletedPuzzleData();
			Pridedex.Logging.Journal.LogInfo(this, "- Completed puzzles Data updated and saved after validation");
		}
		
		Pridedex.Logging.Journal.LogInfo(this, "Validating Inprogress PuzzleData");
		bool inprogressdirty = false;
		
		numentries = puzzleDataManifest.Count;
		for( int idx = numentries - 1; idx >= 0; idx--)
		{
			if (string.IsNullOrEmpty(puzzleDataManifest[idx].PuzzleID))
			{
				Pridedex.Logging.Journal.LogWarning(this,"[ValidatePuzzleData] Removing bad inprogress puzzle data idx = " + idx + " PackID = " + puzzleDataManifest[idx].PuzzlePackID);
				puzzleDataManifest.RemoveAt(idx);
				inprogressdirty = true;
			}
			else if (!puzzleDataManifest[idx].IsEmbeddedPuzzle && !puzzleDataManifest[idx].IsStreamingAssetPuzzle)
			{
				//Will no longer be saving thumbnails into manifest, just checking full size imamge
				puzzleDataManifest[idx].SerializedListData = null;
				var fullimagepath = puzzleDataManifest[idx].GetFullSizeFileName();
				if (!File.Exists(fullimagepath))
				{
					Pridedex.Logging.Journal.LogWarning(this,"[ValidatePuzzleData] Removing missing full size image in-progress puzzle data idx = " + idx + " ID = " + puzzleDataManifest[idx].PuzzleID);
					puzzleDataManifest.RemoveAt(idx);
					inprogressdirty = true;
				}
			}
		}
		
		if (inprogressdirty)
		{
			var puzzleDataManifestDataVarNew = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString( IXTADOR.Core.Data.GameGlobalsStrings.PUZZLES_INPROGRESS_MANIFEST, true );
			puzzleDataManifestDataVarNew.Value = JsonConvert.SerializeObject(puzzleDataManifest);
			
			Pridedex.Logging.Journal.LogInfo(this, "- In-progress puzzles Data updated and saved after validation");
		}
		
		// One Save covers both lists, and the return value says whether anything was removed.
		if (inprogressdirty || dirty)
		{
			IXTADOR.Core.Data.DataManager.Instance.Save();
			return true;
		}
		
		return false;
	}
	
	public IEnumerator CheckAndRemoveUnusedDailyPuzzles()
	{
		Pridedex.Logging.Journal.LogInfo(this, "Running ChekAndRemoveUnusedDailyPuzzles CHECK");
		// Collects the IDs of daily puzzles still referenced by a completed or in-progress entry;
		// the first entry seen for an ID is the one kept.
		Dictionary<string, PuzzleData> dailylist = new Dictionary<string, PuzzleData>();
		if (CompletedPuzzleData != null)
		{
			Pridedex.Logging.Journal.LogInfo(this, "Checking used completed daily");
			foreach(var completedpuzzle in CompletedPuzzleData)
			{
				if (completedpuzzle.IsDailyPuzzle && !dailylist.ContainsKey(completedpuzzle.PuzzleID))
				{
					Pridedex.Logging.Journal.LogInfo(this, "Adding Completed " + completedpuzzle.PuzzleID);
					dailylist.Add(completedpuzzle.PuzzleID, completedpuzzle);		
				}
			}
		}
		else
		{
			Pridedex.Logging.Journal.LogWarning(this,"No completed data!!");
		}
		
		if (puzzleDataManifest != null)
		{
			Pridedex.Logging.Journal.LogInfo(this,"Checking used progress daily");
			foreach(var puzzle in puzzleDataManifest)
			{
				if (puzzle.IsDailyPuzzle && !dailylist.ContainsKey(puzzle.PuzzleID))
				{	
					Pridedex.Logging.Journal.LogInfo(this, "Adding Progress " + puzzle.PuzzleID);
					dailylist.Add(puzzle.PuzzleID, puzzle);		
				}
			}
		}
		else
		{
			Pridedex.Logging.Journal.LogWarning(this,"No progress data!!");
		}
		
		string[] fs = Directory.GetFiles(Application.persistentDataPath + "/" + JigsawConstants.ResourceFiles.DIR_DAILY_PUZZLE);
		foreach(var fpath in fs)
		{
			bool found = false;
			var fname = Path.GetFileName(fpath);
			// The daily list file itself is always kept.
			if (fname == JigsawConstants.ResourceFiles.PLIST_DAILY_PUZZLE)
			{
				found = true;
			}
			else
			{
				// Maps all three image variants to one ID, for example Thumb-X.jpg and
				// Preview-X.jpg both become X. Replace works anywhere in the name, not only at the
				// start.
				fname = fname.Replace("Thumb-", string.Empty);
				fname = fname.Replace("Preview-", string.Empty);
				fname = fname.Replace(".jpg", string.Empty);
				Pridedex.Logging.Journal.LogDebug(this, "Checking " + fpath + " time = " + Time.time + " fnid = " + fname);
				found = dailylist.ContainsKey(fname);
				if (!found)
				{	
					var creationdate = File.GetCreationTimeUtc(fpath);
					// Files not referenced by any entry are still kept if they were created in the
					// last 30 days, measured in UTC.
					if ((System.DateTime.UtcNow - creationdate).TotalDays <= 30)
					{
						found = true;
						Pridedex.Logging.Journal.LogDebug(this, "Found recent daily file = " + fname + " rceated = " + creationdate.ToString());
					}
				}
			}
		
			if (!found)
			{
				Pridedex.Logging.Journal.LogWarning(this, "Removing unused daily file = " + fpath);
				File.Delete(fpath);
			}
			// Handles one file per frame to spread the disk work.
			yield return null;
		}
	}
	
	public int GetDataVersionNumber()
	{
		IXTADOR.Core.Data.DataVar< int > dataMigarationNumberVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetInt( IXTADOR.Core.Data.GameGlobalsInts.PUZZLE_DATA_VERSION_NUMBER, true );
		return dataMigarationNumberVar.Value;
	}
	
	public void SetDataVersionNumber(int versionnum)
	{
		IXTADOR.Core.Data.DataVar< int > dataMigarationNumberVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetInt( IXTADOR.Core.Data.GameGlobalsInts.PUZZLE_DATA_VERSION_NUMBER, true );
		dataMigarationNumberVar.Value = versionnum;
		// Saves right away, so the new version number is persisted when each migration finishes.
		IXTADOR.Core.Data.DataManager.Instance.Save();
	}
	
	public List<PuzzleData> GetPuzzleDataManifest()
	{
		return puzzleDataManifest;
	}
	
	public bool DeletePuzzleInProgress(PuzzleData data)
	{
		// The && means a failed file delete leaves the manifest entry in place, yet the manifest
		// is still stored and saved.
		bool success = deleteFileForPuzzleData(data) && updateManifestForPuzzleData(data, true);
		
		puzzleDataManifestDataVar.Value = JsonConvert.SerializeObject(puzzleDataManifest);
		IXTADOR.Core.Data.DataManager.Instance.Save();
		
		return success;
	}
	
	public bool DeleteAllPuzzlesInProgress()
	{
		bool success = true;
		
		PuzzleData data;
		
		// Goes from back to front so each removal leaves earlier indices valid. Once success turns
		// false, the && stops both the delete and the removal for all remaining entries.
		for( int i = puzzleDataManifest.Count; i > 0; i-- )
		{
			data = puzzleDataManifest[i-1];
			success = success && deleteFileForPuzzleData(data) && updateManifestForPuzzleData(data, true);
		}
		
		puzzleDataManifestDataVar.Value = JsonConvert.SerializeObject(puzzleDataManifest);
		IXTADOR.Core.Data.DataManager.Instance.Save();
		
		return success;
	}
	
	public PuzzleData LoadPuzzleData(PuzzleData data)
	{
		string gamesPath = string.Format( "{0}/{1}", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_SAVED_GAMES );

		// If the saved-games directory is missing, the given manifest entry is returned unchanged.
		if (Directory.Exists(gamesPath)) 
		{
			string fileName = gamesPath + "/" + data.ID;
			if( File.Exists( fileName ) )
			{
				string loadedData = File.ReadAllText( fileName );
				
				PuzzleData loadedDataObj = JsonConvert.DeserializeObject< PuzzleData >( loadedData );
				
				if( loadedDataObj != null )
				{
					// Returns a new object built from the file, not the manifest entry that was
					// passed in.
					data = loadedDataObj;
				}
				else {
					Pridedex.Logging.Journal.LogError(this,"Corrupted saved file = " + fileName);
					// A corrupt or missing file removes the puzzle from progress and returns null,
					// which callers must handle.
					DeletePuzzleInProgress(data);
					return null;
				}
			}
			else
			{
				Pridedex.Logging.Journal.LogError(this,"Missing saved file = " + fileName);
				DeletePuzzleInProgress(data);
				return null;
			}
		}
		
		return data;
	}
	
	public void SavePuzzle(PuzzleData data, bool update = true)
	{		
		// This timestamp is the order that GetLastPlayedPuzzle relies on.
		data.LastPlayedTicks = DateTime.Now.Ticks;
		
		// The manifest is updated before the file. The file is written even when update is false,
		// so only the manifest's stored copy is deferred.
		updateManifestForPuzzleData(data);
		updateFileForPuzzleData(data);
		
		if (update)
		{
			UpdateSavedPuzzles();
		}
	}
	
	public void UpdateSavedPuzzles()
	{
		puzzleDataManifestDataVar.Value = JsonConvert.SerializeObject(puzzleDataManifest);
		IXTADOR.Core.Data.DataManager.Instance.Save();
	}
	
	public void CompletePuzzle(PuzzleData data)
	{
		AnalyticsManager.SendEvent(new PuzzleCompleteEvent(data));

		data.GenerateCompletedImage();
		//We generate completed image before setting to null
		data.LastPlayedTicks = DateTime.Now.Ticks;
		
		data.Completed = true;
		// Cleared after the completed image is built, so the completed list does not carry the
		// piece layout.
		data.SerializedListData = string.Empty;

		// Adds the puzzle to the completed list and saves it.
		UnitySingleton< PuzzleDataManager >.Instance.AddCompletedPuzzleData(data); 
		
		updateManifestForPuzzleData(data, true);
		deleteFileForPuzzleData(data);
		// No Save follows directly; a later one comes only if ReportPuzzleCompleted records a new
		// best.
		puzzleDataManifestDataVar.Value = JsonConvert.SerializeObject(puzzleDataManifest);
		
		// The history key is the last path segment without .jpg, for example Animals/Cat.jpg gives
		// Cat.
		string[] segids = data.PuzzleID.Split('/');
		string jigname = segids[segids.Length-1];
		jigname = jigname.Replace(".jpg", string.Empty);
		ReportPuzzleCompleted(jigname, data.NumberOfPieces, true);
	}
	
	public int GetNumPuzzlesInProgress()
	{
		return puzzleDataManifest.Count;
	}
	
	public bool HasPuzzlesInProgress()
	{
		return GetNumPuzzlesInProgress() > 0;
	}
	
	public PuzzleData GetLastPlayedPuzzle()
	{
		if( puzzleDataManifest.Count == 0 )
		{
			return null;
		}
		
		// Sorts the manifest itself in place, oldest first, so the last entry is the most recently
		// played. This also reorders what is stored next.
		puzzleDataManifest.Sort(delegate(PuzzleData a, PuzzleData b) {
			return a.LastPlayedTicks.CompareTo(b.LastPlayedTicks);
		});
		
		PuzzleData data = puzzleDataManifest[puzzleDataManifest.Count - 1];
		return data;
	}

	private bool updateManifestForPuzzleData(PuzzleData data, bool delete = false)
	{
		//Locate what index this data is in 
		int i = 0;
		bool found = false;
		while( i < puzzleDataManifest.Count )
		{
			PuzzleData puzzle = puzzleDataManifest[ i ];
			// Entries are matched by ID only.
			if( data.ID == puzzle.ID )
			{
				found = true;
				break;
			}
			
			i++;
		}
		
		if( !found )
		{
			// if we are deleting, then something is wrong
			if( delete )
			{
				Pridedex.Logging.Journal.LogError(this,"updateManifestForPuzzleData - Could not locate data in manifest to delete");
				return false;
			}
			// if not, then we are adding a new puzzle, so add to the end of the manifest list
			puzzleDataManifest.Add( PuzzleData.CreatePuzzleDataForManifest( data ) );
			
			Pridedex.Logging.Journal.LogInfo(this,"Adding puzzle to manifest " + data.ID);
			return true;
		}
		// if we are deleting, then remove from manifest
		else if( delete )
		{
			puzzleDataManifest.RemoveAt( i );
			
			Pridedex.Logging.Journal.LogInfo(this,"Deleting puzzle record from manifest " + data.ID);
			return true;

		}
		
		// okay, we are updating an existing puzzle data
		// update the info in the manifest
		PuzzleData.UpdatePuzzleDataForManifest( data, puzzleDataManifest[ i ] );
		
		Pridedex.Logging.Journal.LogInfo(this,"Updating puzzle in manifest " + data.ID);
		// Returns false only when asked to delete an entry that is not in the manifest.
		return true;

	}
	
	private void updateFileForPuzzleData(PuzzleData data)
	{
		string fileName = string.Format( "{0}/{1}", savedGamesPath, data.ID );
		
		try
		{
			File.WriteAllText( fileName, JsonConvert.SerializeObject( data ) );
			Pridedex.Logging.Journal.LogInfo(this,"Updating puzzle in file " + data.ID);

		}
		catch( Exception e )
		{
			// Write failures are only logged; callers such as SavePuzzle cannot tell the file is
			// stale.
			Pridedex.Logging.Journal.LogError(this,"Failed to write save file! Exception: " + e );
		}
	}
	
	private bool deleteFileForPuzzleData(PuzzleData data)
	{
		string fileName = string.Format( "{0}/{1}", savedGamesPath, data.ID );
		
		try
		{
			File.Delete( fileName );
			Pridedex.Logging.Journal.LogInfo(this,"Deleting puzzle file " + data.ID);
			return true;
		}
		catch( Exception e )
		{
			Pridedex.Logging.Journal.LogError(this,"Failed to delete save file! Exception: " + e );
		}
		
		// False only when File.Delete throws; the error is logged and not passed on.
		return false;
	}
}
