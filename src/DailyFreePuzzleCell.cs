/*
 * Shows the daily free puzzle's thumbnail in a cell with three states: loading (Initialize), no
 * network (SetNoNetwork) and the loaded picture. Update keeps asking PuzzlePackManager for the
 * puzzle of the day while none exists. SetPuzzlePreview fills the image through an ImageCache
 * callback.
 */
using Pridedex.Logging;
using UnityEngine;
using UnityEngine.UI;

public class DailyFreePuzzleCell : MonoBehaviour {	
	public GameObject NoNetwork;
	public GameObject LoadingIndicator;
	public RawImage DailyPuzzleImage;
	private NavigationHelper navHelper;

	public void Initialize() {				
		// A fully transparent colour hides the image until a texture arrives.
		DailyPuzzleImage.color = new Color(0, 0, 0, 0);
		NoNetwork.gameObject.SetActive(false);
		LoadingIndicator.SetActive(true);
	}

	public void SetNoNetwork() {
		DailyPuzzleImage.color = new Color(0, 0, 0, 0);
		NoNetwork.gameObject.SetActive(true);
		LoadingIndicator.SetActive(false);
	}

	public void SetPuzzlePreview(ImageCache cache) {
		DailyPuzzleImage.color = Color.white;

		DailyFreePuzzle puzzle = PuzzlePackManager.Instance.GetDailyFreePuzzle();

		if(puzzle == null) {
			Journal.LogWarning(this, "Missing daily puzzle");
			SetNoNetwork();
			return;
		}

		if(cache == null) {
			Journal.LogError(this, "Missing image cache for daily puzzle");
			SetNoNetwork();
			return;
		}

		string path = puzzle.ThumbImagePath();
		cache.GetPuzzleImageFromFile(path, (tex) => {			
			if(tex != null) {
				if(NoNetwork != null) {
					NoNetwork.SetActive(false);
				}
				DailyPuzzleImage.texture = tex;				
				DailyPuzzleImage.color = Color.white;
				NoNetwork.gameObject.SetActive(false);
				LoadingIndicator.SetActive(false);
			} else {
				Journal.LogError(this, "Failed loading " + path);
				SetNoNetwork();
			}
		});	
	}

	public void Update() {
		// Runs in each frame that has no puzzle and a hidden no-network view, so the request
		// repeats until a puzzle exists or SetNoNetwork shows the view.
		if(!NoNetwork.activeInHierarchy && PuzzlePackManager.Instance.GetDailyFreePuzzle() == null) {
			Initialize();
			PuzzlePackManager.Instance.InitializePuzzleOfTheDay(NetworkManager.Instance.IsInternetAvailable());
		}
	}

	public void PuzzleSelected() {
		// Taps are ignored while the cell shows no network or is still loading.
		if(NoNetwork.activeInHierarchy || LoadingIndicator.activeInHierarchy) {
			return;
		}
		DailyFreePuzzle puzzle = PuzzlePackManager.Instance.GetDailyFreePuzzle();
		if(puzzle != null) {
			CurrentPuzzleData.CurrentSelectedPuzzle = puzzle;
			CurrentPuzzleData.SetCurrentPack(null, PuzzlePackManager.Instance.packForID(puzzle.PuzzlePackId), false);			
			GetComponent<NavigationHelper>().NavigateToDestination();
		} else {
			Journal.LogError(this, "[PuzzleSelected] Daily puzzlle not avaiable");
		}
	}
}
