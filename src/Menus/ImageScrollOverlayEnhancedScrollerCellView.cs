using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One page of an image scroll overlay: the puzzle it shows and its image, drawn by the RawImage
/// on the same object.
/// </summary>
[RequireComponent(typeof(RawImage))]
public class ImageScrollOverlayEnhancedScrollerCellView : EnhancedScrollerCellView
{
	public Puzzle Puzzle { get; private set; }

	public void SetPuzzle(Puzzle puzzle)
	{
		Puzzle = puzzle;
	}

	public void SetImage(Texture2D texture)
	{
		GetComponent<RawImage>().texture = texture;
	}
}
