/*
 * One row of the restore list: it shows a pack title and a checkmark that mirrors its data item's
 * ShouldRestore. A tap flips the flag and reports the new value to the item's controller, which
 * keeps the unchecked count.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PuzzlePackRestoreItem : MonoBehaviour
{
	public Image Checkmark;

	public TextMeshProUGUI PackTitleTextTMPro;

	public PuzzlePackRestoreItemData PuzzlePackRestoreItemData { get; private set; }

	private void Update()
	{
		// Polled every frame, so changes made through the data item, such as Check All, show
		// without the row being told.
		Checkmark.gameObject.SetActive(PuzzlePackRestoreItemData.ShouldRestore);
	}

	public void ToggleShouldRestore()
	{
		PuzzlePackRestoreItemData.ShouldRestore = !PuzzlePackRestoreItemData.ShouldRestore;
		if (PuzzlePackRestoreItemData.controller != null)
		{
			PuzzlePackRestoreItemData.controller.RestoreStateChanged(PuzzlePackRestoreItemData.ShouldRestore);
		}
	}

	public void SetPuzzlePack(PuzzlePackRestoreItemData packData)
	{
		PuzzlePackRestoreItemData = packData;
		// The title comes from the pack looked up by ID; an unknown ID shows "N/A" and logs an
		// error.
		PuzzlePack puzzlePack = UnitySingleton<PuzzlePackManager>.Instance.packForID(packData.RestorePack.PackID);
		if (puzzlePack != null)
		{
			PackTitleTextTMPro.text = puzzlePack.DisplayName;
			return;
		}
		PackTitleTextTMPro.text = "N/A";
		Debug.LogError("Missing Puzzle PAck name for restoring ID = " + packData.RestorePack.PackID);
	}
}
