using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puzzle cell type for custom history images.
/// </summary>
public class CustomHistoryImageButton : PuzzleCell
{

}
