/*
 * Downloads the puzzle list for one pack, by pack ID, and saves the raw reply under the
 * pack-details folder. The file name comes from PuzzlePack.PuzzlePackPuzzlesFilenameGenerator.
 */
using UnityEngine;
using System.IO;

public class PuzzlePackPuzzlelistDownload : DownloadAbstract {

	private int packId;

	public PuzzlePackPuzzlelistDownload (int argPackId) : base (PuzzlePack.PuzzlePackPuzzlesFilenameGenerator (argPackId)) {
		packId = argPackId;
		TimeoutTime = 30;
	}//end PuzzlePackPuzzlelistDownload
	
	public override string DownloadWebPath (string argFileName) {
		// The pack ID goes in the query string; FileName is used only for the local path.
		string dlUrl = string.Format ("{0}://{1}/{2}/api/get_pack_data.php?packid={3}", JigsawConstants.protocol, JigsawConstants.hostUrl, JigsawConstants.buildEnvironment, packId.ToString ());
		return dlUrl;
	}//end DownloadWebPath()

	public override string LocalDownloadPath () {
		string filePath = string.Format ("{0}/{1}/{2}", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_PACKS_DETAILS, FileName);
		return filePath;
	}//end LocalDownloadPath()

	protected override void BroadcastDownloadSuccess () {
		// The file is written before the base success broadcast runs.
		File.WriteAllBytes (LocalDownloadPath (), downloadedData);
		base.BroadcastDownloadSuccess ();

	}//end BroadcastDownloadSuccess()
}//end PuzzlePackPuzzlelistDownload
