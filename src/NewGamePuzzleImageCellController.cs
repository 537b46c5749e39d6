/*
 * Shows one puzzle image in the new-game scroller and overlays cut lines for the shared
 * piece-count setting. The lines are redrawn on start, on enable and whenever the scroller
 * refreshes the cell, so a size change made elsewhere shows up on visible cells.
 */
using IXTADOR.Core.Data;
using UnityEngine;
using UnityEngine.UI;

public class NewGamePuzzleImageCellController : ImageScrollOverlayEnhancedScrollerCellView {

	public RawImage PuzzleImage;
	public PuzzleCutlines CutLines;

	public void Start () {
		UpdateMask ();
	}//end Start

	public void OnEnable () {
		UpdateMask ();
	}//end OnEnable

	public void UpdateMask () {
		DataVar<int> pieceSize = DataManager.Instance.gameGlobals.GetInt (GameGlobalsInts.PUZZLE_SIZE);
		// Reads the current value on each call, so the lines always match the latest setting.
		CutLines.UpdateCutLines (pieceSize.Value);
	}//end UpdateMask
		
	public override void RefreshCellView () {
		base.RefreshCellView ();
		UpdateMask ();
	}//end RefreshCellView
}//end NewGamePuzzleImageCellController
