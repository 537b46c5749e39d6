/*
 * Downloads the puzzle-pack list from the server's API. The request carries a market name and the
 * app version. On success, the JSON reply is handed to JigsawDataManager to build the plist file.
 * Two static helpers give the local paths of the XML and JSON pack files.
 */
using UnityEngine;
using System;
using System.Text;

public class PuzzlePackPlistDownload : DownloadAbstract {

	public PuzzlePackPlistDownload () : base (JigsawConstants.API.PUZZLE_PACKS_PLIST_PHP) {
		TimeoutTime = 30;
	}//end PuzzlePackPlistDownload

	public override string DownloadWebPath (string argFileName) {
		string marketId = string.Empty;
		string version = string.Empty;

		// The market value is fixed, so each request sends the same market.
		marketId = "google";

		if (Application.isEditor) {
			// In the editor, the version is Application.version with its last dot-separated part
			// removed. For example, "2.3.1" becomes "2.3".
			int lastDotPosition = Application.version.ToString ().LastIndexOf ('.');
			version = Application.version.Substring (0, lastDotPosition);
		}  else {
			// On device, v is the app's versionCode.
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
			int versionCode = activity.Call<int> ("getVersionCode");
			version = versionCode.ToString ();
			// The Java handles are disposed once the version code has been read.
			activity.Dispose ();
			jc.Dispose ();
		}//end if

		string dlUrl = string.Format ("{0}://{1}/{2}/api/{3}?market={4}&v={5}", JigsawConstants.protocol, JigsawConstants.hostUrl, JigsawConstants.buildEnvironment, argFileName, marketId, version);
		return dlUrl;
	}//end DownloadWebPath()

	public override string LocalDownloadPath () {
		// Gives the XML path, the same one GetPuzzlePackPlistFullPath returns.
		return GetPuzzlePackPlistFullPath ();
	}//end LocalDownloadPath()

	public static string GetPuzzlePackPlistJSONFullPath () {
		return string.Format ("{0}/{1}/{2}", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_PUZZLE_PACKS, JigsawConstants.ResourceFiles.JSON_PUZZLE_PACKS);
	}//end GetPuzzlePackPlistJSONFullPath

	public static string GetPuzzlePackPlistFullPath () {
		return string.Format ("{0}/{1}/{2}", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_PUZZLE_PACKS, JigsawConstants.ResourceFiles.XML_PUZZLE_PACKS);
	}//end GetPuzzlePackPlistFullPath

	protected override void BroadcastDownloadSuccess () {
		// The reply is decoded as UTF-8, so accented pack names and the like are kept.
		UnitySingleton<JigsawDataManager>.Instance.GeneratePlistFileFromJSON ( Encoding.UTF8.GetString (downloadedData));
		base.BroadcastDownloadSuccess ();
	}//end BroadcastDownloadSuccess()

}//end PuzzlePackPlistDownload
