/*
 * A main-menu tile that is visible only while puzzles are in progress, showing the preview image
 * of the last played puzzle. The preview is requested through a private ImageCache each time the
 * tile is enabled, and the cache is cleaned up when it is disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PuzzlesInProgressMainMenuCell : MonoBehaviour
{
	public TextMeshProUGUI PuzzlesInProgressText;

	private string startingText;

	private int numPuzzlesInProgress;

	private bool ready;

	private ImageCache imageCache = new ImageCache();

	private void Awake()
	{
		startingText = PuzzlesInProgressText != null ? PuzzlesInProgressText.text : string.Empty;
		ready = true;
	}

	private void OnEnable()
	{
		updateImage();
	}

	private void OnDisable()
	{
		imageCache.Cleanup();
	}

	public void UpdateData()
	{
		base.gameObject.SetActive(UnitySingleton<PuzzleDataManager>.Instance.HasPuzzlesInProgress());
	}

	private void updateImage()
	{
		// The RawImage taken is the first one found under the tile; the callback sets its texture
		// when the preview is ready.
		if (ready && UnitySingleton<PuzzleDataManager>.Instance.HasPuzzlesInProgress())
		{
			RawImage rImage = base.gameObject.GetComponentInChildren<RawImage>();
			PuzzleData lastPlayedPuzzle = UnitySingleton<PuzzleDataManager>.Instance.GetLastPlayedPuzzle();
			bool showOpened = false;
			PuzzlePack pack = lastPlayedPuzzle.GetPack();
			// Advent packs show their preview as an opened gift.
			if (pack != null && pack.IsAdvent)
			{
				showOpened = true;
			}
			imageCache.GetPuzzlePreviewImage(lastPlayedPuzzle, showOpened, delegate(Texture2D tex)
			{
				rImage.texture = tex;
			});
		}
	}
}
