/*
 * An empty PuzzleCell subtype. PuzzleCellContainer.SetCustomPuzzleData fills only cells of this
 * type.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class CustomHistoryImageButton : PuzzleCell
{

}
