using System;
using UnityEngine;

/// <summary>
/// Maps a piece's four sides to its cell in the Masks/Jigsaw_Mask atlas: 81 shapes on a 9x9 grid,
/// cell index = Left + 3 * Top + 9 * Right + 27 * Bottom (In 0, Out 1, Edge 2), row 0 at the bottom.
/// </summary>
[Serializable]
public class MaskMap
{
	const int CellsPerRow = 9;

	public Rect GetRect(PuzzlePiece.PuzzleSide left, PuzzlePiece.PuzzleSide top, PuzzlePiece.PuzzleSide right, PuzzlePiece.PuzzleSide bottom)
	{
		int index = (int)left + 3 * (int)top + 9 * (int)right + 27 * (int)bottom;
		float size = 1f / CellsPerRow;
		return new Rect(index % CellsPerRow * size, index / CellsPerRow * size, size, size);
	}
}
