/*
 * Runs the new-game overlay. It shows a paged scroll view of the current pack's puzzles with side
 * arrows, a description, a piece count, a rotation toggle, an attribution panel that slides in and
 * out, and a custom-puzzle mode. OnEnable hooks up the handlers and starts the setup coroutine,
 * which scrolls to the selected puzzle and calls updatePuzzleData. Later page changes reach
 * updatePuzzleData through PuzzleIndexChangedDelegate. The selected puzzle is shared with other
 * screens through CurrentPuzzleData, and the piece count and rotation setting through
 * DataManager's game globals. The arrows brighten while touched and then fade through a coroutine
 * whose handle is kept so a new touch can cancel it.
 */
using IXTADOR.Core.Data;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewGameOverlayController : ImageScrollOverlayController {

	[Space (5f), Header ("Puzzle Information")]
	public GameObject DescriptionContainer;
	public TextMeshProUGUI TextDescription;
	public TextMeshProUGUI TextNumberOfPieces;

	[Space (5f), Header ("Attribution")]
	public GameObject AttributionDisplay;
	public AttributionController AttributionInformation;
	public GameObject AttributionLinkContainer;

	[Space (5f), Header ("Rotation")]
	public Button RotateButton;
	public TextMeshProUGUI TextRotateButtonState;
	public Image RotationCheckMark;
	public Sprite RotationOnImage;
	public Sprite RotationOffImage;

	[Space (5f), Header ("Custom Puzzle")]
	public CustomPuzzleConfigurator CustomPuzzle;
	public GameObject CustomPuzzleContainer;
	public RawImage CustomPuzzleImage;
	public GameObject CustomPuzzleGroup;

	[Space (5f)]
	public TextMeshProUGUI Title;
	public NewGameSlider PuzzleSizeSlider;

	public Button LessButton;
	public Button MoreButton;

	public GameObject PlayButtonVideoIcon;

	/// <summary>
	/// Set by setupColors on each enable. dimmedColor is fullColor at a third of its alpha.
	/// </summary>
	private Color fullColor;
	private Color dimmedColor;
	/// <summary>
	/// Shared piece-count setting. It is kept so OnDisable can unsubscribe the same handler that
	/// OnEnable added.
	/// </summary>
	private DataVar<int> puzzleSize;
	private Puzzle currentPuzzle;
	/// <summary>
	/// Handle of the running fade. Null when no fade is pending, which lets updatePuzzleData avoid
	/// stacking fades and lets a touch cancel one.
	/// </summary>
	private Coroutine dimArrowsCoroutine;

	/// <summary>
	/// True from the moment a show is requested, not from when its slide ends. The two coroutine
	/// handles stay non-null only while a slide is running.
	/// </summary>
	private bool showingAttribution;
	private Coroutine showAttribution;
	private Coroutine hideAttribution;

	protected override void Awake () {
		base.Awake ();

		// When no puzzle is selected, isFPOD is left unchanged.
		if (CurrentPuzzleData.CurrentSelectedPuzzle != null) {
			isFPOD = CurrentPuzzleData.CurrentSelectedPuzzle.GetPuzzleType () == PuzzleType.DailyFree;
		} //end if
	}//end Awake

	protected override void OnEnable () {
		base.OnEnable ();

		if (imageCache == null) {
			imageCache = new ImageCache ();
		} //end if

		// The colors are captured from whatever color the left arrow has at this moment.
		PuzzleSizeSlider.SyncState ();
		setupColors ();

		// In isFPOD mode there is only one puzzle, so the arrows are removed rather than dimmed.
		if (isFPOD) {
			HideArrows ();
		} else {
			DimArrows ();
		}//end if

		UpdateRotationState ();

		puzzleSize = DataManager.Instance.gameGlobals.GetInt (GameGlobalsInts.PUZZLE_SIZE);
		puzzleSize.OnChanged += puzzleSizeChanged;
		// Called once directly so the piece-count text is filled before any change event fires.
		puzzleSizeChanged (puzzleSize);
		pack = CurrentPuzzleData.CurrentPuzzlePack;
		

		PuzzleIndexChangedDelegate = new CurrentPuzzleIndexChanged(updatePuzzleData);

		if (scrollViewTouchController != null) {
			scrollViewTouchController.TouchesBegan += touchBeganLocal;
			scrollViewTouchController.TouchesEnded += touchEndedLocal;
		}//end if

		PlayButtonVideoIcon.SetActive (false);
		// Touch handlers above are paired with the removals in OnDisable. setup runs on a later
		// frame.
		StartCoroutine (setup ());
	}//end OnEnable

	protected override void UpdateForRotation () {
		StartCoroutine (setup ());
	}//end UpdateForRotation

	private IEnumerator setup () {
		// Waits one frame before reading the selected puzzle and the scroll view's sizes.
		yield return null;

		currentPuzzle = CurrentPuzzleData.CurrentSelectedPuzzle;
		AspectFitter fitter = ScrollView.gameObject.GetComponent<AspectFitter> ();
		if (fitter != null) {
			fitter.ForceUpdateApsectRatio ();
			ScrollView.ReloadData (0f);
		}//end if

		if (!isFPOD) {

			// Without a pack there is nothing to page through, so updatePuzzleData is skipped as
			// well.
			if (pack == null) {
				yield break;
			}//end if
			int localIndex = 0;

			// Finds the selected puzzle's position by reference. If it is not in the pack, index 0
			// is used.
			for (int i = 0; i < pack.Puzzles.Count; i++) {
				if (pack.Puzzles [i] == currentPuzzle) {
					localIndex = i;
					break;
				}  //end if
			}  //end for

			// Cleared so that updatePuzzleData does not take its "same puzzle" early return and
			// instead refreshes the text and attribution.
			currentPuzzle = null;

			ScrollView.cellSize = ScrollView.GetComponent<RectTransform> ().rect.height;
			ScrollView.ReloadData (0f);

			// Each page is one cell tall. With localIndex 3 and a cell size of 400, the scroll
			// position is 1200.
			ScrollView.ScrollPosition = localIndex * GetCellViewSize (ScrollView, 0);
			currentIndex = getCurrentIndex ();
			updateButtonStates ();
		}//end if

		updatePuzzleData ();

	}//end setup()

	protected override void OnDisable () {
		base.OnDisable ();
		puzzleSize.OnChanged -= puzzleSizeChanged;

		if (scrollViewTouchController != null) {
			scrollViewTouchController.TouchesBegan -= touchBeganLocal;
			scrollViewTouchController.TouchesEnded -= touchEndedLocal;
		}//end if
	}//end OnDisable

	public void PlayPuzzleButtonPressed () {
		PuzzlePack puzzlePack = currentPuzzle.GetPack ();
		if (puzzlePack != null && puzzlePack.ID != 0) {
			// A rewarded video ad is opened only for isFPOD or free packs. A null pack or pack ID
			// 0 skips the ad.
			if (isFPOD || puzzlePack.IsFree) {
				AdManager.Instance.OpenRewardedVideoAd (false);
			} else {
				Pridedex.Logging.Journal.LogDebug (this, "NOT free, no video ad");
			}//end if
		} else {
			Pridedex.Logging.Journal.LogDebug (this, "This should be the custom puzzle");
		}//end if

		// Frees unused assets and runs a collection before the puzzle scene loads.
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
		DownloadManager.Instance.ResetDownloadInprogressCount ();
		JigsawGameActions.LoadSceneStatic (JigsawConstants.Scenes.PUZZLE);
	}//end PlayPuzzleButtonPressed

	public void SetAsCustom () {
		CustomPuzzleContainer.SetActive (true);
		DescriptionContainer.SetActive (false);
		CustomPuzzle.gameObject.SetActive (true);

		HideArrows ();
		// Custom mode replaces the scroll view and arrows with the custom puzzle group.
		ScrollView.gameObject.SetActive (false);
		CustomPuzzleGroup.SetActive (true);

		Title.text = "My Custom Puzzle";
	}//end SetAsCustom

	private void touchBeganLocal () {
		touchBegan ();

		BrightenArrows ();
		// A touch cancels any pending fade, so the arrows stay bright until the touch ends.
		if (dimArrowsCoroutine != null) {
			StopCoroutine (dimArrowsCoroutine);
			dimArrowsCoroutine = null;
		}//end if
	}//end touchBeganLocal

	private void touchEndedLocal () {
		touchEnded ();

		// In isFPOD mode the arrows are hidden, so no fade is started.
		if (!isFPOD) {
			dimArrowsCoroutine = StartCoroutine (dimArrowsOverDuration ());
		}//end if
	}//end touchEndedLocal

	/// <summary>
	/// Waits delay seconds, then steps from full to dimmed every 0.05 s. With duration 0.5 that is
	/// about 10 steps: after the first step duration is 0.45, giving t = 1 − 0.45/0.5 = 0.1.
	/// </summary>
	private IEnumerator dimArrowsOverDuration (float delay = 1.0f, float duration = 0.5f) {
		yield return new WaitForSeconds (delay);

		float originalDuration = duration;
		float stepDuration = 0.05f;

		while (duration > 0f) {
			duration -= stepDuration;
			Color currentColor = Color.Lerp (fullColor, dimmedColor, (1f - (duration / originalDuration)));
			LeftArrowButton.image.color = currentColor;
			RightArrowButton.image.color = currentColor;

			yield return new WaitForSeconds (stepDuration);
		}//end while

		// Snaps to the exact dimmed color, since the stepped lerp may not land on t = 1.
		DimArrows ();
		dimArrowsCoroutine = null;
	}//end dimArrowsOverDuration

	public void DimArrows () {
		LeftArrowButton.image.color = dimmedColor;
		RightArrowButton.image.color = dimmedColor;
	}//end DimArrows

	public void HideArrows () {
		LeftArrowButton.gameObject.SetActive (false);
		RightArrowButton.gameObject.SetActive (false);
	}//end HideArrows

	public void BrightenArrows () {
		LeftArrowButton.image.color = fullColor;
		RightArrowButton.image.color = fullColor;
	}//end BrightenArrows

	private void setupColors () {
		fullColor = LeftArrowButton.image.color;
		// For example, full alpha 1.0 gives a dimmed alpha of about 0.333.
		dimmedColor = new Color (fullColor.r, fullColor.g, fullColor.b, fullColor.a / 3f);
	}//end setupColors

	public void ShowAttribution () {
		// Ignored while already shown or while a hide slide is still running.
		if (showingAttribution || hideAttribution != null) {
			return;
		}//end if

		showAttribution = StartCoroutine (showAttributionDisplay ());
		showingAttribution = true;
	}//end ShowAttribution

	public void HideAttribution () {
		// Ignored while hidden or while the show slide is still running, so a hide request during
		// the show animation is dropped.
		if (!showingAttribution || showAttribution != null) {
			return;
		}//end if

		hideAttribution = StartCoroutine (hideAttributionDisplay ());
		showingAttribution = false;
	}//end HideAttribution

	IEnumerator showAttributionDisplay () {
		RectTransform rt = AttributionDisplay.GetComponent<RectTransform> ();
		// targetY starts at minus the panel height and counts up to 0. Each of the 10 steps moves
		// the panel up by height/10. For a height of 200, that is 20 units every 0.025 s.
		float targetY = -rt.rect.height;
		float totalDuration = 0.25f;
		float numberOfSteps = 10f;
		float distanceToTravel = targetY / numberOfSteps;

		while (targetY < 0f) {
			targetY -= distanceToTravel;
			rt.localPosition = new Vector2 (rt.localPosition.x, rt.localPosition.y - distanceToTravel);
			yield return new WaitForSeconds (totalDuration / numberOfSteps);
		}//end while

		showAttribution = null;
	}//end IEnumerator showAttributionDisplay

	IEnumerator hideAttributionDisplay (bool animated = true) {
		RectTransform rt = AttributionDisplay.GetComponent<RectTransform> ();
		// The mirror of the show slide: targetY counts down from the height, and each step moves
		// the panel down by height/numberOfSteps. With animated false, it drops the full height in
		// one step.
		float targetY = rt.rect.height;
		float totalDuration = 0.25f;
		float numberOfSteps = animated ? 10f : 1f;
		float distanceToTravel = targetY / numberOfSteps;

		while (targetY > 0f) {
			targetY -= distanceToTravel;
			rt.localPosition = new Vector2 (rt.localPosition.x, rt.localPosition.y - distanceToTravel);
			yield return new WaitForSeconds (totalDuration / numberOfSteps);
		}//end while

		hideAttribution = null;
	}//end IEnumerator hideAttributionDisplay

	private void updatePuzzleData () {

		if (isFPOD) {
			// isFPOD uses the single puzzle that setup read from CurrentPuzzleData.
			currentIndex = 0;
		} else {
			Puzzle localPuzzle = pack.Puzzles [currentIndex];
			// Nothing changes when the page still shows the current puzzle.
			if (currentPuzzle == localPuzzle) {
				return;
			}//end if

			if (dimArrowsCoroutine == null) {
				dimArrowsCoroutine = StartCoroutine (dimArrowsOverDuration ());
			}//end if

			// Writes the paged-to puzzle back as the shared selection that other screens read.
			currentPuzzle = CurrentPuzzleData.CurrentSelectedPuzzle = localPuzzle;
		}//end if

		CurrentPuzzleData.NewPuzzleNameID = currentPuzzle.FullImagePath();
		TextDescription.text = currentPuzzle.Description;

		// Any open attribution panel is hidden so it does not show the previous puzzle's details.
		if (showingAttribution) {
			HideAttribution ();
		}//end if

		// The attribution link is offered only when the puzzle has an Author.
		if (currentPuzzle.Author != null) {
			AttributionInformation.SetMetaData (currentPuzzle);
			AttributionLinkContainer.SetActive (true);
		} else {
			AttributionLinkContainer.SetActive (false);
		}//end if
	}//end updatePuzzleData()

	private void puzzleSizeChanged (DataVar<int> value) {
		TextNumberOfPieces.text = string.Format ("Number of Pieces: {0}", value.Value);
		// Refreshes the visible cells. The cell class redraws its cut lines for the new size in
		// RefreshCellView.
		ScrollView.RefreshActiveCellViews ();
	}//end puzzleSizeChanged

	public void UpdateRotationState (bool flipState = false) {
		DataVar<bool> rotateState = DataManager.Instance.gameGlobals.GetBool (GameGlobalsBools.ROTATE_PIECES);

		// With flipState true, the shared setting is toggled first. With the default false, the
		// display is only synced to the stored value.
		if (flipState) {
			rotateState.Value = !rotateState.Value;
		} //end if

		if (rotateState.Value) {
			RotateButton.image.sprite = RotationOnImage;
			RotationCheckMark.enabled = true;
			TextRotateButtonState.text = "On";
		} else {
			RotateButton.image.sprite = RotationOffImage;
			RotationCheckMark.enabled = false;
			TextRotateButtonState.text = "Off";
		}//end if
	}//end UpdateRotationState

}//end NewGameOverlayController
