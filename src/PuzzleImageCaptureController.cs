using System;
using UnityEngine;

/// <summary>
/// Makes the picture to share: a copy of the finished puzzle's image named with its piece count.
/// </summary>
public static class PuzzleImageCaptureController
{
	public static void DoCapture(Texture image, int pieceCount, Action<Texture2D> done)
	{
		Texture2D source = (Texture2D)image;
		Texture2D capture = new Texture2D(source.width, source.height, TextureFormat.RGB24, false);
		capture.SetPixels(source.GetPixels());
		capture.Apply();
		capture.name = "Puzzle_" + pieceCount + "_pieces";
		done(capture);
	}
}
