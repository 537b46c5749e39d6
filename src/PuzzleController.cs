/*
 * Runs one jigsaw scene. Start loads saved progress or creates new puzzle data and sizes the
 * camera, play area and grid. It then waits for the full image before StartGamePlay builds the
 * pieces and either scatters them or restores a saved layout. Each frame Update reads mouse or
 * touch, drags the topmost unlocked group, and pans or pinch-zooms. On release it calls checkMatch
 * to merge groups or lock one into the solved area. allowActions blocks input while animations,
 * prompts or touchesAllowed say so; attemptSave stores progress, and puzzleFinished runs when one
 * group remains beside an inset group.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IXTADOR.Core.Data;
using RotaryHeart.Lib.SerializableDictionary;
using PrideDex.LazyLayout;
using UnityEngine.UI;
using Jigsaw.UI;
using UnityEngine.SceneManagement;
using Pridedex.Logging;
using UnityEngine.EventSystems;

/// <summary>
/// Puzzle Controller manages much of the core game, This means that
/// This is where we manage the puzzle input and the logic of snapping the puzzle together,
/// then scoring and sending it back to wherever the puzzle came from
/// </summary>
public class PuzzleController : MonoBehaviour, ILazyLayoutControllerEarlyProtocol, ILazyLayoutControllerProtocol , IBackButtonHandler
{
	#region public variables
	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy, so it only refers to a controller whose scene is
	/// still loaded.
	/// </summary>
	public static PuzzleController Instance = null;
	/// <summary>
	/// Set in Start from saved data or the puzzle-size global. The grid side is
	/// ceil(sqrt(NumberOfPieces)), so 50 gives an 8 by 8 grid of 64 pieces. ShowHint also divides
	/// it by 50 to scale sparkles.
	/// </summary>
	public int NumberOfPieces; // The number of pieces in the puzzle

	/// <summary>
	/// Its texture is assigned in the image callback in Start. Pieces take their UVs from it, and
	/// it replaces the solved area's texture during the inset preview and on completion.
	/// </summary>
	public RawImage FullPuzzleImage; // The raw image we use as our completed image

    /// <summary>
    /// Passed to every piece's UpdateImage and used by ShowHint through GetTextureMapForPiece to
    /// cut the shimmer mask.
    /// </summary>
    public MaskMap MaskMap;

    /// <summary>
    /// hideMenu returns early while this is false, so a second hide never slides the menu further
    /// down.
    /// </summary>
    public bool isMenuOpened;

    //Camera related settings
    [Space(10)]
	[Header("Camera Settings")]
	public CameraZoom CameraZoom;
	/// <summary>
	/// Update turns this into snapThreshold = puzzleAreaWidth * 2 / width * factor; with 10 columns
	/// that is 100 * 2 / 10 * 0.06 = 1.2 world units. AutoSolve raises it to 1000 so every
	/// connecting group matches.
	/// </summary>
	public float SnapThresholdFactor = 0.06f;
	/// <summary>
	/// Multiplied by puzzleWidthPerPiece to give the margin inside pieceArea that a group's
	/// position must stay within; with 12.5-unit pieces the margin is 3.125.
	/// </summary>
	public float ExtraEdgeBuffer = 0.25f;
	/// <summary>
	/// Upper bound of the random scatter distance. The scatter minimum of 20 is lowered to this
	/// value when it is smaller.
	/// </summary>
	public int MaxExplosionDistance = 50;
	/// <summary>
	/// Minimum orthographic size passed to CameraZoom; adjustCameraZoom zooms back out when the
	/// camera ends up below it.
	/// </summary>
	public float MinCameraDistance = 50f;
	/// <summary>
	/// In portrait it is scaled by 0.5625 and by 1/aspect; in landscape Start replaces it with 55.
	/// </summary>
	public float StartCameraDistance = 100f;
	/// <summary>
	/// The Small and Medium limits are picked on tablets for TableSize 0 and 1; every other case
	/// uses the Large limit.
	/// </summary>
	public float MaxCameraDistanceSmall = 110f;
	public float MaxCameraDistanceMedium = 130f;
	public float MaxCameraDistanceLarge = 150f;
	/// <summary>
	/// Start multiplies this by playArea.width, so afterwards it is a world distance: 0.25 on a
	/// 200-unit area becomes 50. Panning uses it as slack past the play area and adjustCameraZoom
	/// divides overshoot by it.
	/// </summary>
	public float ExtraScreenBuffer = 0.25f;
	/// <summary>
	/// Start rescales this by the distance between the maximum and minimum camera size.
	/// </summary>
	public float ExtraZoomBuffer = 0.25f;
	/// <summary>
	/// Inset applied to each camera edge before the edge is compared with playArea, in
	/// adjustCameraZoom and in locked panning.
	/// </summary>
	public float ExtraScreenBleed;

	// UI Game Objects
	[Space(10)]
	[Header("UI Game Objects")]
	public GameObject PuzzleMenu;
	/// <summary>
	/// Both prompts are shown together with setShowingPrompt(true), which turns on Dimmer and makes
	/// allowActions return false until the prompt closes.
	/// </summary>
	public GameObject ShufflePrompt;
	public GameObject PausePrompt;
	public Button ShowAllPiecesButton;
	public Button CloseThumbnailButton;
	public Button HintButton;
	public GameObject Dimmer;
	public PuzzleTimer Timer;
	public Button MenuButton;

	/// <summary>
	/// For these menu buttons the component's enabled flag is used as the toggle state, and
	/// SetSpriteState draws the matching sprite.
	/// </summary>
	public PuzzleMenuButton MenuBarEdgePiecesButton;
	public PuzzleMenuButton MenuBarShowPreviewButton;
	public PuzzleMenuButton MenuBarLockBackgroundButton;

	// Puzzle Preview
	[Space(10)]
	[Header("Puzzle Preview")]
	public PuzzlePreview PuzzlePreview;
	/// <summary>
	/// Shown only while the preview is snapped onto the solved area. setUpSolvedPuzzleArea places
	/// both buttons on its top edge and sizes their colliders and quads.
	/// </summary>
	public GameObject PuzzlePreviewInsetCloseButton;
	public GameObject PuzzlePreviewSnapFromInsetButton;

	// Puzzle Complete
	[Space(10)]
	[Header("Puzzle Complete")]
	public TMPro.TextMeshProUGUI SummaryData;

	// Debug
	[Space(10)]
	[Header("Debug")]
	public GameObject DebugMenu;
	/// <summary>
	/// Debug colour: green while a finger or mouse is down, yellow while that touch is on the
	/// preview, white after release.
	/// </summary>
	public Image TouchStatus;
	public TMPro.TextMeshProUGUI StatusLog;
	/// <summary>
	/// Hidden in Start when assigned; AutoSolvePuzzle is the method such a button would reach.
	/// </summary>
	public GameObject AutoCompleteButton;

	// Save Thresholds
	[Space(10)]
	[Header("Save Thresholds")]
	public int MatchedPiecesThreshold = 2;
	/// <summary>
	/// Seconds since timeLastSave after which the next attemptSave call writes progress even
	/// without new matches.
	/// </summary>
	public float TimeElapsedThreshold = 60f;

	/// <summary>
	/// Fetches the full puzzle image asynchronously in Start and is cleaned up in OnDisable.
	/// </summary>
	public ImageCache ic = new ImageCache();
	#endregion

	#region private variables
	/// <summary>
	/// The assembled puzzle is centred on the origin, so with 100 units pieces are laid out from
	/// -50 to 50 on each axis.
	/// </summary>
	private float puzzleAreaWidth = 100f; // The width and height of all the pieces together when they are completed
	private float puzzleAreaHeight = 100f; // This allows you to skew your puzzle width and height when needed (Not yet determined)

	/// <summary>
	/// puzzleAreaWidth / width, for example 100 / 8 = 12.5 units per column.
	/// </summary>
	private float puzzleWidthPerPiece; // The width of each piece
	private float puzzleHeightPerPiece; // the height of each piece
	private int width; // the width of the puzzle grid
	private int height; // the height of the puzzle grid
	/// <summary>
	/// Indexed [column, row]; row 0 is the bottom row and column 0 the left column, matching the
	/// Edge sides set in setUpPieceEdges.
	/// </summary>
	private PuzzlePiece[,] puzzlePieces; // Slots in the JigSaw Puzzle
	/// <summary>
	/// Every free-standing group including the inset group. addGroupToGroup removes the merged
	/// source, so the count falls by one per merge until one group is left.
	/// </summary>
	private List<PuzzleGroup> puzzleGroups; // The group of puzzle pieces that are connected together
	/// <summary>
	/// The first group locked into its solved position; every later locked group is merged into it
	/// instead of staying separate.
	/// </summary>
	private PuzzleGroup insetGroup; // the large group of pieces in the middle
	/// <summary>
	/// Chosen from the tier fields in Start, then multiplied or divided by 1.33 on each orientation
	/// change.
	/// </summary>
	private float MaxCameraDistance; // The maximum distance the camera can zoom out
	/// <summary>
	/// True from Start until FinishedInitialExplosion; while set, savePuzzle stores nothing and
	/// Update does not test for a solved puzzle.
	/// </summary>
	private bool initPuzzle; // are we initializing our puzzle?
	private bool touchesAllowed = false; // should we allow touches
	private bool showingPrompt = false; // are we showing a prompt?
	private bool previewInsetActive = false; // are we snapped to the inset?
	/// <summary>
	/// Incremented for each created piece and each selected group, so the group picked up last
	/// draws above the rest and wins detectTouchedGroup's tie.
	/// </summary>
	private int currentSortingOrder = 0; // the current sorting order, used to make sure the piece we are holding is in front.
	/// <summary>
	/// Recomputed every Update from SnapThresholdFactor; every snap and move animation also ends
	/// once within a tenth of it.
	/// </summary>
	private float snapThreshold; // how close the piece has to be to the correct slot to snap into place
	/// <summary>
	/// World point of the previous frame; Vector3.zero means no previous point, so the first frame
	/// of a touch produces no pan delta.
	/// </summary>
	private Vector3 lastTouchPoint = Vector3.zero; // the last place we touched
	private PuzzleGroup currentMovingPuzzleGroup = null; // the piece we are currently holding
    private GameObject solvedPuzzleArea; // the inset area
    /// <summary>
    /// Each animating coroutine adds one at its start and removes it when finished, and
    /// allowActions requires zero.
    /// </summary>
    private int piecesWorking = 0; // how many pieces are actively snapping or sliding
    /// <summary>
    /// The camera's maximum frustum rect. Groups must keep a collider overlapping it, and the
    /// camera is held against its edges.
    /// </summary>
    private Rect playArea; // the play area that pieces are assigned to
    /// <summary>
    /// playArea with the loaded ad height cut from the bottom; scatter targets and bounds checks
    /// use this smaller rect.
    /// </summary>
    private Rect pieceArea; // the rect that is 100% visible to the user
    /// <summary>
    /// Group that received the first tap; a second tap only rotates if the released group is this
    /// same one.
    /// </summary>
    private PuzzleGroup tappedPuzzleGroup; // the last piece we tapped
    /// <summary>
    /// 0 or 1 in double-tap mode; OnTapReset clears it after a rotation, drift, a second finger or
    /// the one-second timeout.
    /// </summary>
    private int tapCount = 0; // how many times the current moving group was tapped
    private IEnumerator cancelTapCoroutine;
    /// <summary>
    /// Set true on release and false once a one-finger touch starts, so a group can only be picked
    /// up at the beginning of a touch.
    /// </summary>
    private bool canGrabPiece; // can we grab a piece
    /// <summary>
    /// Set when a touch starts on the preview, so the rest of that touch pans or zooms the preview
    /// instead of the table.
    /// </summary>
    private bool touchingPreview = false; // are we touching the preview

    private PuzzleBackground puzzleBackground; // the main puzzle background
    /// <summary>
    /// Holds the solved area's own texture while FullPuzzleImage is shown on it, so the inset
    /// buttons can put it back.
    /// </summary>
    private Texture insetTexture; // the mini completed image

    /// <summary>
    /// Once set, Update only polls the back key and skips all input handling.
    /// </summary>
    private bool puzzleSolved = false; // is the puzzle solved
    /// <summary>
    /// Makes checkMatch place and merge groups at once instead of starting snap coroutines.
    /// </summary>
    private bool autoSolving = false; // are we autoSolving

    /// <summary>
    /// World point of the second finger, or zero when only one finger is down; a non-zero value
    /// selects pinch zoom.
    /// </summary>
    private Vector3 multiTouchPoint = Vector3.zero; // the 2nd point touched
    /// <summary>
    /// Screen position of the current first touch; tap drift is measured from tapOneDownPosition to
    /// this.
    /// </summary>
    private Vector3 heldTouchPosition_Touch1 = Vector3.zero; // the first point touched
    private Vector3 heldTouchPosition_Touch2 = Vector3.zero; // the second point touched
	private Vector3 tapOneDownPosition = Vector3.zero; // the down position of tapOne
	private Vector3 tapOnePosition = Vector3.zero; // the up position of tapOne

    /// <summary>
    /// Offset from the finger to the group's position captured on the first frame of a drag, so the
    /// group does not jump to centre on the finger.
    /// </summary>
    private Vector3 dragOffset = Vector3.zero; //store relative offset of user dragging the puzzle

    /// <summary>
    /// Time.time of the last save, compared against TimeElapsedThreshold by attemptSave.
    /// </summary>
    private float timeLastSave = 0.0f; // the last time we saved the game
    private int piecesMatchedSinceSave = 0; // how many pieces have been matched since last save
    private IEnumerator timeElapsedCoroutine;

    /// <summary>
    /// Saved progress for the running puzzle; group layout, edge flags and elapsed time are written
    /// into it before each save.
    /// </summary>
    private PuzzleData thisPuzzle; // the puzzle we are playing
    private Puzzle curPuzzle; // the puzzle were playing but the one associated with thisPuzzle
    private List<Touch> touchList;

    /// <summary>
    /// Set during a pinch; the first one-finger frame afterwards zeroes the pan delta so the camera
    /// does not jump by the gap between the fingers.
    /// </summary>
    private bool multitouchActive; // track whether multitouch is active

    /// <summary>
    /// Guards GoToMainMenu and GoToPuzzleDetails so only one scene load is started.
    /// </summary>
    private bool goingToMainMenu; // If we are going to the main menu

    private bool isDraggingPiece; // Is a drag of a piece in effect. This is currently used to ensure only one finger can manipulate a piece on multi touch devices.
    #endregion

    #region properties
    /// <summary>
    /// Set while the pause prompt is shown; the inset buttons and the exit dialog check it.
    /// </summary>
    private bool isPaused = false;
	/// <summary>
	/// Remembers that the floating preview was visible when pausing so resume can show it again.
	/// </summary>
	private bool isHidingPreview = false;
	/// <summary>
	/// Read once in Start from game globals. When true, panning is clamped hard to playArea instead
	/// of using the soft resistance.
	/// </summary>
	private bool gameTableLock = false;

	/// <summary>
	/// Records whether the current touch was over UI, so its release is not treated as a tap on the
	/// held group.
	/// </summary>
	private bool tapOneDownOnUI = false;

	/// <summary>
	/// Time of the current tap's touch-down; double-tap mode also uses it for the one-second
	/// timeout.
	/// </summary>
	private float tapOneTime = 0f;

	/// <summary>
	/// Touch count of the last fully processed frame; a new tap's down position is recorded only
	/// when it was zero.
	/// </summary>
	private int prevTouchCount = 0;

	/// <summary>
	/// Set by puzzleFinished; the back key then leaves at once without the confirmation dialog.
	/// </summary>
	private bool puzzleCompleted = false;
    #endregion

    #region Hint
    /// <summary>
    /// Collected on the first hint and reused afterwards; ShowHint and endHint shift their render
    /// queues by 1000.
    /// </summary>
    private Material[] puzzleControllerMaterials; // Holds the materials we use to dim when showing the hint

    private bool showingHint = false; // boolean that determines if we should be showing the hint.
    private const float OVERLAP_FACTOR = 0.5f;

    private PuzzleGroup hintShadowGroup; // The group that will show itself as a shadow element on the board.
    private GameObject hintBackground; // The background of the "pool" for the hint group.
    private PuzzleGroup hintGroup;

    /// <summary>
    /// When true a rotation needs a second tap on the same group within one second; when false a
    /// single short tap rotates.
    /// </summary>
    public static bool UseDoubleTap;
    /// <summary>
    /// Running fade-out from endHint. ShowHint stops it and destroys the old shadow at once when a
    /// new hint starts first.
    /// </summary>
    private Coroutine EndHintFadeOutCoroutine = null;
    #endregion

    #region Public Methods
    /// <summary>
    /// Only plays the button sound, and only while actions are allowed.
    /// </summary>
    public void MusicButtonPressed()
	{
		if (!allowActions()) {
			return;
		}

		AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
	}

	/// <summary>
	/// Only opens the confirmation; the scatter itself runs in ShuffleOKButtonPressed.
	/// </summary>
	public void ShuffleButtonPressed()
	{
		if (!allowActions()) {
			return;
		}
        hideMenu();
		ShufflePrompt.SetActive(true);
		setShowingPrompt(true);

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
        
	}

	/// <summary>
	/// No allowActions check here: the open prompt sets showingPrompt, so that check would always
	/// fail while this button is visible.
	/// </summary>
	public void ShuffleOKButtonPressed()
	{
		ShufflePrompt.SetActive(false);
		setShowingPrompt(false);
		ExplodeGroupsInInsetArea();

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
        AnalyticsManager.SendEvent (new PuzzleToolsScatterEvent ());
	}

	/// <summary>
	/// Closes the prompt without scattering; like the OK button it cannot use allowActions while
	/// the prompt is open.
	/// </summary>
	public void ShuffleCancelButtonPressed()
	{
		ShufflePrompt.SetActive(false);
		setShowingPrompt(false);

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
	}

	/// <summary>
	/// The button's enabled flag is inverted and used as the state: enabled false means scrolling
	/// is locked. The sprite, the camera lock and the sound all take the negated flag so they stay
	/// in step.
	/// </summary>
	public void ScrollLockButtonPressed()
	{
		if (!allowActions()) return;

		MenuBarLockBackgroundButton.enabled = !MenuBarLockBackgroundButton.enabled;
		MenuBarLockBackgroundButton.SetSpriteState(!MenuBarLockBackgroundButton.enabled);
		CameraZoom.SetZoomLock(!MenuBarLockBackgroundButton.enabled);
        AudioManager.Instance.PlaySoundEffect("PuzzleOptionsLock", !MenuBarLockBackgroundButton.enabled);

        AnalyticsManager.SendEvent (new PuzzleToolsScrollLockEvent (CameraZoom.cameraZoomLock));
    }

    /// <summary>
    /// Clears the camera's zoom lock directly without changing the lock button's flag or sprite.
    /// </summary>
    public void ScrollUnlockButtonPressed()
    {
        if (!allowActions()) return;

        CameraZoom.SetZoomLock(false);
    }

	/// <summary>
	/// setShowingOnlyEdgePieces refuses to turn edge mode on once edges are complete, so the sound
	/// and event read back the value actually stored rather than the requested one.
	/// </summary>
	public void EdgePiecesButtonPressed()
	{
		if (!allowActions()) return;

		setShowingOnlyEdgePieces(!thisPuzzle.ShowingEdgesOnly); 
        AudioManager.Instance.PlaySoundEffect("PuzzleOptionsShowEdgePieces", !thisPuzzle.ShowingEdgesOnly);

        AnalyticsManager.SendEvent (new PuzzleToolsEdgeOnlyEvent (thisPuzzle.ShowingEdgesOnly));
	}

	public void ShowAllPiecesButtonPressed()
	{
		if (!allowActions()) return;

		setShowingOnlyEdgePieces(false);
	}

	/// <summary>
	/// After the toggle, enabled false means the preview should show. With the inset active the
	/// full image is drawn on the solved area and pieces are hidden; otherwise the floating preview
	/// is shown. The analytics event records the state before this change.
	/// </summary>
	public void ThumbnailButtonPressed()
	{
		if (!allowActions()) return;

		MenuBarShowPreviewButton.enabled = !MenuBarShowPreviewButton.enabled;
		MenuBarShowPreviewButton.SetSpriteState(!MenuBarShowPreviewButton.enabled);

        AnalyticsManager.SendEvent (new PuzzleToolsPreviewEvent (PuzzlePreview.gameObject.activeInHierarchy, previewInsetActive));

        if (!MenuBarShowPreviewButton.enabled)
		{
			if (previewInsetActive)
			{
				SetShowingAllPieces(false);
				PuzzlePreview.gameObject.SetActive(false);
				PuzzlePreviewInsetCloseButton.gameObject.SetActive(true);
				PuzzlePreviewSnapFromInsetButton.gameObject.SetActive(true);

                // The current texture is stored before FullPuzzleImage replaces it so the reverse
                // branch and SnapFromInsetButtonPressed can restore it; white shows the image
                // unchanged and black is the colour restored afterwards.
                MeshRenderer mesh = solvedPuzzleArea.GetComponent<MeshRenderer>();
                insetTexture = mesh.material.GetTexture("_MainTex");
                mesh.material.SetTexture("_MainTex", FullPuzzleImage.texture);
                mesh.material.SetColor("_Color", Color.white);
			}
			else
			{
				PuzzlePreview.gameObject.SetActive(true);
				PuzzlePreviewInsetCloseButton.gameObject.SetActive(false);
				PuzzlePreviewSnapFromInsetButton.gameObject.SetActive(false);
			}
		}
		else
		{
			if (previewInsetActive)
			{
				SetShowingAllPieces(true);
				PuzzlePreviewInsetCloseButton.gameObject.SetActive(false);
				PuzzlePreviewSnapFromInsetButton.gameObject.SetActive(false);

                MeshRenderer mesh = solvedPuzzleArea.GetComponent<MeshRenderer>();
                mesh.material.SetTexture("_MainTex", insetTexture);
                mesh.material.SetColor("_Color", Color.black);
            }
            else
            {
				PuzzlePreview.gameObject.SetActive(false);
            }
        }

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");

	}

	/// <summary>
	/// Does nothing unless the floating preview is visible. It hides the preview and its close
	/// button and writes false into the menu button's flag and sprite.
	/// </summary>
	public void CloseThumbnailButtonPressed()
	{
		if (!allowActions() || !PuzzlePreview.gameObject.activeInHierarchy) return;

        PuzzlePreview.gameObject.SetActive(false);
        CloseThumbnailButton.gameObject.SetActive(false);
		MenuBarShowPreviewButton.enabled = false;
		MenuBarShowPreviewButton.SetSpriteState(MenuBarShowPreviewButton.enabled);

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
	}

	/// <summary>
	/// An active hint is ended first because it shifts render queues of all piece materials. Then
	/// pieces are hidden and the full image is drawn on the solved area in their place.
	/// </summary>
	public void SnapToInsetButtonPressed()
	{
		if (!allowActions()) return;

        if (showingHint) endHint();

		previewInsetActive = true;
		SetShowingAllPieces(false);
		PuzzlePreview.gameObject.SetActive(false);
		PuzzlePreviewInsetCloseButton.gameObject.SetActive(true);
		PuzzlePreviewSnapFromInsetButton.gameObject.SetActive(true);

        MeshRenderer mesh = solvedPuzzleArea.GetComponent<MeshRenderer>();
        insetTexture = mesh.material.GetTexture("_MainTex");
        mesh.material.SetTexture("_MainTex", FullPuzzleImage.texture);
        mesh.material.SetColor("_Color", Color.white);

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
	}
	/// <summary>
	/// Only pause blocks this, not allowActions, because CloseFromInsetButtonPressed calls it as
	/// its first step. It reverses SnapToInsetButtonPressed and brings back the floating preview.
	/// </summary>
	public void SnapFromInsetButtonPressed()
	{
		if (isPaused) return;

		SetShowingAllPieces(true);
		previewInsetActive = false;
		PuzzlePreview.gameObject.SetActive(true);
		PuzzlePreviewInsetCloseButton.gameObject.SetActive(false);
		PuzzlePreviewSnapFromInsetButton.gameObject.SetActive(false);
        MeshRenderer mesh = solvedPuzzleArea.GetComponent<MeshRenderer>();
        mesh.material.SetTexture("_MainTex", insetTexture);
        mesh.material.SetColor("_Color", Color.black);

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
        
	}
	/// <summary>
	/// Reuses SnapFromInsetButtonPressed to restore pieces and the solved area, then hides the
	/// floating preview it just showed.
	/// </summary>
	public void CloseFromInsetButtonPressed()
	{
		if (isPaused) return;

		SnapFromInsetButtonPressed();
		PuzzlePreview.gameObject.SetActive(false);
        CloseThumbnailButton.gameObject.SetActive(false);
        MenuBarShowPreviewButton.enabled = false;
        MenuBarShowPreviewButton.SetSpriteState(MenuBarShowPreviewButton.enabled);

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
	}

	public void NextBackgroundButtonPressed()
	{
        if (!allowActions()) return;

		puzzleBackground.NextBackground();

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");

        AnalyticsManager.SendEvent(new PuzzleToolsBackgroundToggle());
	}

	public void PreviousBackgroundButtonPressed()
	{
		if (!allowActions()) return;

        puzzleBackground.PreviousBackground();

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");

        AnalyticsManager.SendEvent(new PuzzleToolsBackgroundToggle());
	}

	/// <summary>
	/// Called while the pause prompt blocks allowActions, so the pieces are shown with forced set
	/// to bypass that check.
	/// </summary>
	public void ResumeTimerButtonPressed()
	{
		isPaused = false;

        Timer.StartTimer();
		SetShowingAllPieces(true, true);

		PausePrompt.SetActive(false);
		setShowingPrompt(false);

		if (isHidingPreview)
		{
			isHidingPreview = false;
			PuzzlePreview.gameObject.SetActive(true);
		}

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
	}

	/// <summary>
	/// hideMenu can switch touchesAllowed off, so pieces are hidden with forced set. The preview is
	/// hidden here and isHidingPreview lets resume restore it.
	/// </summary>
	public void PauseTimerButtonPressed()
	{
		if (!allowActions()) return;

		isPaused = true;

        hideMenu();

		Timer.StopTimer();
		SetShowingAllPieces(false, true);

		PausePrompt.SetActive(true);
		setShowingPrompt(true);

		if (PuzzlePreview.gameObject.activeInHierarchy)
		{
			isHidingPreview = true;
			PuzzlePreview.gameObject.SetActive(false);
		}

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");

        AnalyticsManager.SendEvent (new PuzzleToolsPauseEvent ());
	}

	public void HideMenuButtonPressed()
	{
		if (!allowActions()) return;

        hideMenu();

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
	}

	public void ShowMenuButtonPressed()
	{
        if (!allowActions()) return;

        showMenu(true);

        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
	}

    /// <summary>
    /// Zeroes the pending-hide counters that ChangePieceOpacity keeps, so later hide and show
    /// requests start from a clean count.
    /// </summary>
    private void ResetHiddenCount()
    {
        foreach (var group in puzzleGroups)
        {
            foreach (var piece in group.piecesInGroup)
            {
                piece.HiddenCount = 0;
            }
        }
    }

    /// <summary>
    /// Loads the background prefab and builds a quad the size of pieceArea. Lifting it by half the
    /// height difference (the ad strip) centres it on pieceArea, and z 9 keeps it behind the
    /// pieces.
    /// </summary>
    void setUpBackground()
    {
        puzzleBackground = Instantiate(Resources.Load<PuzzleBackground>("PuzzleBackground"));
        puzzleBackground.transform.SetParent(this.transform);

        float heightDiff = (playArea.height - pieceArea.height) / 2;
		puzzleBackground.transform.localPosition = new Vector3(0, heightDiff, 9f);

        Rect panelRect = pieceArea;

        MeshFilter meshFilter = puzzleBackground.GetComponent<MeshFilter>();
        Mesh oldMesh = meshFilter.mesh;
        Mesh mesh = new Mesh();
        mesh.name = "runtimeQuad";

        // Dividing by 2 turns the rect size into half-extents, so a 200 by 150 rect gives corners
        // at ±100 and ±75. The vertex order must match the reused UVs and triangles of the prefab
        // mesh.
        float parentSizePixelsH = 2;
        Vector3[] vertices =
        {
			new Vector3(-panelRect.width/parentSizePixelsH,-panelRect.height/parentSizePixelsH,0.0f),
			new Vector3(panelRect.width/parentSizePixelsH,panelRect.height/parentSizePixelsH,0.0f),
			new Vector3(panelRect.width/parentSizePixelsH,-panelRect.height/parentSizePixelsH,0.0f),
			new Vector3(-panelRect.width/parentSizePixelsH,panelRect.height/parentSizePixelsH,0.0f)
		};
        mesh.vertices = vertices;

        mesh.uv = oldMesh.uv;
        mesh.uv2 = oldMesh.uv2;
        mesh.triangles = oldMesh.triangles;

        meshFilter.mesh = mesh;
    }

    /// <summary>
    /// The quad is puzzleWidthPerPiece * width wide, which is puzzleAreaWidth, and centred on the
    /// origin like the assembled pieces. Sorting order -2 draws it behind every piece.
    /// </summary>
    void setUpSolvedPuzzleArea()
    {
        Rect meshRect = new Rect(-puzzleWidthPerPiece * width / 2.0f, -puzzleHeightPerPiece * height / 2.0f, puzzleWidthPerPiece * width, puzzleHeightPerPiece * height);
        setUpQuad(solvedPuzzleArea, meshRect);

        MeshRenderer meshRenderer = solvedPuzzleArea.GetComponent<MeshRenderer>();
        meshRenderer.sortingOrder = -2;

        // Both buttons sit on the quad's top edge, the close button at its left corner and the
        // other one eighth of the width further right.
        PuzzlePreviewInsetCloseButton.transform.localPosition = new Vector3(meshRect.x, meshRect.y + meshRect.height);
        PuzzlePreviewSnapFromInsetButton.transform.localPosition = new Vector3(meshRect.x + meshRect.width * 0.125f, meshRect.y + meshRect.height);

		// Each button's collider and quad is a tenth of the solved area, so 10 by 10 units for a
		// 100-unit puzzle.
		Rect insetCloseButtonCollider = new Rect(meshRect.position.x, meshRect.position.y + meshRect.height, meshRect.width * 0.1f, meshRect.height * 0.1f);

		BoxCollider collider = PuzzlePreviewInsetCloseButton.GetComponent<BoxCollider>();
		collider.size = new Vector2(insetCloseButtonCollider.width, insetCloseButtonCollider.height);

        collider = PuzzlePreviewSnapFromInsetButton.GetComponent<BoxCollider>();
        collider.size = new Vector2(insetCloseButtonCollider.width, insetCloseButtonCollider.height);

		setUpQuad(PuzzlePreviewInsetCloseButton, insetCloseButtonCollider);
		setUpQuad(PuzzlePreviewSnapFromInsetButton, insetCloseButtonCollider);
    }

    /// <summary>
    /// Builds one group per grid cell, each holding a single piece. Sides and collider come first,
    /// then the mesh and image. For a resumed puzzle the saved groups are restored afterwards and
    /// pieces are drawn only then.
    /// </summary>
    void setUpPieces(bool resumedPuzzle)
    {
        Journal.LogInfo(this, "Setting up pieces with "+ FullPuzzleImage.texture.name);

        //load these once and move on
        PuzzleGroup puzzleGroup = Resources.Load<PuzzleGroup>("PuzzleGroup");
        PuzzlePiece puzzlePiece = Resources.Load<PuzzlePiece>("PuzzlePiece");

        // Integer division of the texture size by the column count, so 1000 pixels over 8 columns
        // gives 125 pixels per cell and any remainder is dropped.
        float widthPerTexture = FullPuzzleImage.texture.width / width;
        float heightPerTexture = FullPuzzleImage.texture.height / height;

        Texture mask = Resources.Load<Texture>("Masks/Jigsaw_Mask");
        Texture bevel = Resources.Load<Texture>("Masks/Jigsaw_Bevel");

        // A quarter of the piece width, the room given to a tab: 3.125 for 12.5-unit pieces.
        float offsetWidth = (puzzleWidthPerPiece) * 0.5f / 2.0f; 
        float offsetHeight = (puzzleHeightPerPiece) * 0.5f / 2.0f; 

        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < height; ++j)
            {
                PuzzleGroup newPuzzleGroup = Instantiate(puzzleGroup);
                puzzleGroups.Add(newPuzzleGroup);

                newPuzzleGroup.heightPerPiece = puzzleHeightPerPiece;
                newPuzzleGroup.widthPerPiece = puzzleWidthPerPiece;

                newPuzzleGroup.transform.SetParent(this.transform);

                newPuzzleGroup.name = "PuzzleGroup_" + i + "_" + j;

                PuzzlePiece newPiece = Instantiate(puzzlePiece);
                puzzlePieces[i, j] = newPiece;
                newPiece.name = "PuzzlePiece_" + i + "_" + j;
                newPiece.XIndex = i;
                newPiece.YIndex = j;

                newPiece.XOffset = i * puzzleWidthPerPiece;
                newPiece.YOffset = j * puzzleHeightPerPiece;

                newPiece.transform.SetParent(newPuzzleGroup.transform);

                setUpPieceEdges(newPiece, i, j);

                BoxCollider pieceCollider = newPiece.GetComponent<BoxCollider>();

                // Each Out side grows the collider by one tab and moves its centre half a tab
                // toward that side. Left Out with Right In on a 12.5-unit piece gives width 15.625
                // and centre shifted by -1.5625.
                float xExtra = 0, xDisplacement = 0;

                if (newPiece.Left == PuzzlePiece.PuzzleSide.Out)
                {
                    xExtra += offsetWidth;
                    xDisplacement -= offsetWidth/2.0f;
                }
                if (newPiece.Right == PuzzlePiece.PuzzleSide.Out)
                {
                    xExtra += offsetWidth;
                    xDisplacement += offsetWidth/2.0f;
                }

                float yExtra = 0, yDisplacement = 0;
                if (newPiece.Top == PuzzlePiece.PuzzleSide.Out)
                {
                    yExtra += offsetHeight;
                    yDisplacement += offsetWidth/2.0f;
                }
                if (newPiece.Bottom == PuzzlePiece.PuzzleSide.Out)
                {
                    yExtra += offsetHeight;
                    yDisplacement -= offsetWidth/2.0f;
                }
                pieceCollider.size = new Vector2(puzzleWidthPerPiece + xExtra, puzzleHeightPerPiece + yExtra);
                pieceCollider.center = new Vector2(pieceCollider.center.x + xDisplacement, pieceCollider.center.y + yDisplacement);

                float rectX=0;
                float rectY=0;
                float rectWidth=0;
                float rectHeight=0;


                // Each piece samples half a cell more texture, a quarter cell on each side, so
                // tabs reaching into neighbouring cells show the right pixels. A 125-pixel cell
                // becomes a 187.5-pixel rect starting 31.25 pixels before i * 125.
                float additionalWidth = widthPerTexture * 0.5f;
                float additionalHeight = heightPerTexture * 0.5f;
                float stretchedWidth = widthPerTexture + additionalWidth;
                float stretchedHeight = heightPerTexture + additionalHeight;
                rectWidth = stretchedWidth;
                rectHeight = stretchedHeight;

                // For border cells this rect starts or ends outside the texture; the Clamp wrap
                // mode set in Start makes those UVs repeat the edge pixels.
                rectX = i * widthPerTexture - additionalWidth/2.0f; 
                rectY = j * heightPerTexture - additionalHeight/2.0f; 
                

                Rect textureRect = new Rect(rectX, rectY, rectWidth, rectHeight);
                Rect uvRect = new Rect(rectX / FullPuzzleImage.texture.width, rectY / FullPuzzleImage.texture.height, rectWidth / FullPuzzleImage.texture.width, rectHeight / FullPuzzleImage.texture.height );

                //adjust positions of mesh back if it was stretched
                float widthDisplacement = (rectWidth - stretchedWidth)/stretchedWidth / 2.0f * puzzleWidthPerPiece;
                float heightDisplacement = (rectHeight - stretchedHeight)/stretchedHeight / 2.0f * puzzleHeightPerPiece;
                if (newPiece.Right == PuzzlePiece.PuzzleSide.Edge) widthDisplacement *= -1.0f;
                if (newPiece.Top == PuzzlePiece.PuzzleSide.Edge) heightDisplacement *= -1.0f;

                // Places the group at its cell centre relative to the puzzle centre: column 0 of 8
                // with 12.5-unit cells sits at 0.5 * 12.5 - 50 = -43.75.
                newPuzzleGroup.transform.localPosition = new Vector3( (i + 0.5f) * puzzleWidthPerPiece + widthDisplacement - puzzleAreaWidth/2, (j + 0.5f) * puzzleHeightPerPiece + heightDisplacement - puzzleAreaHeight/2, 0);

                configureMeshRendererForPiece(newPiece, textureRect, uvRect);

                // A resumed puzzle waits until DeserializePuzzleGroups has restored state and then
                // draws every piece in the loop below.
                if (!resumedPuzzle) newPiece.UpdateImage(FullPuzzleImage.texture, mask, bevel, MaskMap);

                newPuzzleGroup.AddPieceToGroup(newPiece, false);

                MeshRenderer tempMeshRenderer = newPiece.GetComponent<MeshRenderer>();
				// Each new piece gets a higher sorting order, so later pieces draw above earlier
				// ones until a group is picked up.
				tempMeshRenderer.sortingOrder = ++currentSortingOrder;
            }
        }

        // The first locked group becomes the inset group. Edges stay incomplete while any group
        // other than that one still contains an edge piece.
        if (resumedPuzzle)
        {
            bool allEdgesFound = false;

            thisPuzzle.DeserializePuzzleGroups(puzzleGroups);
            foreach (PuzzleGroup group in puzzleGroups)
            {
                if (group.IsLocked() && insetGroup == null)
                {
                    insetGroup = group;
                    insetGroup.name = "Inset Group";
                }
                else if (group.HasEdgePiece()) 
                {
                    allEdgesFound = true;
                }
            }

            setEdgesComplete(!allEdgesFound);

            foreach (PuzzlePiece piece in puzzlePieces)
            {
                piece.UpdateImage(FullPuzzleImage.texture, mask, bevel, MaskMap);
            }
        }
    }

    /// <summary>
    /// Builds a piece quad from a pixel rect. Dividing by texture width / 50 maps pixels to
    /// half-extents in world units; 187.5 pixels of a 1000-pixel texture give ±9.375, an 18.75-unit
    /// quad, one and a half 12.5-unit cells.
    /// </summary>
    void configureMeshRendererForPiece(PuzzlePiece piece, Rect meshRect, Rect uvRect)
    {
        MeshFilter meshFilter = piece.GetComponent<MeshFilter>();
        Mesh oldMesh = meshFilter.mesh;
        Mesh mesh = new Mesh();
        mesh.name = "runtimeQuad";

        float parentSizePixelsW = FullPuzzleImage.texture.width / 50.0f;

        Vector3[] vertices =
        {
			new Vector3(-meshRect.width/parentSizePixelsW,-meshRect.height/parentSizePixelsW,0.0f),
			new Vector3(meshRect.width/parentSizePixelsW,meshRect.height/parentSizePixelsW,0.0f),
			new Vector3(meshRect.width/parentSizePixelsW,-meshRect.height/parentSizePixelsW,0.0f),
			new Vector3(-meshRect.width/parentSizePixelsW,meshRect.height/parentSizePixelsW,0.0f)
		};
        mesh.vertices = vertices;

        // UVs follow the same corner order as the vertices: bottom-left, top-right, bottom-right,
        // top-left. The prefab's triangles assume that order.
        Vector2[] uvs =
        {
			new Vector2(uvRect.x,uvRect.y),
			new Vector2(uvRect.x + uvRect.width,uvRect.y + uvRect.height),
			new Vector2(uvRect.x + uvRect.width,uvRect.y),
			new Vector2(uvRect.x,uvRect.y + uvRect.height),

		};
        mesh.uv = uvs;

        mesh.triangles = oldMesh.triangles;

        meshFilter.mesh = mesh;
    }

    #region piece edges
    /// <summary>
    /// Pieces are created column by column from the bottom, so the left neighbour (x-1, y) and
    /// bottom neighbour (x, y-1) already exist. Each shared side takes the opposite of the
    /// neighbour's side so a tab meets a blank. Free sides are random and outer sides are Edge.
    /// </summary>
    void setUpPieceEdges(PuzzlePiece newPiece, int xIndex, int yIndex)
    {
        // Get the x and y of the pieces
        int x = xIndex;
        int y = yIndex;

        if (x == 0)
        {
			newPiece.Left = PuzzlePiece.PuzzleSide.Edge;
			newPiece.Right = UnityEngine.Random.Range(0f, 1f) > 0.5f ? PuzzlePiece.PuzzleSide.In : PuzzlePiece.PuzzleSide.Out;
        }
        else if (x == width - 1)
        {
			newPiece.Right = PuzzlePiece.PuzzleSide.Edge;
			PuzzlePiece otherPiece = puzzlePieces[x - 1, y];
            var side = otherPiece.Right;
            
            newPiece.Left = side == PuzzlePiece.PuzzleSide.In ? PuzzlePiece.PuzzleSide.Out : PuzzlePiece.PuzzleSide.In;
			// Connections are added in both directions; DoesGroupConnect and the hint search read
			// them.
			otherPiece.AddConnection(newPiece);
			newPiece.AddConnection(otherPiece);
        }
        else
        {
			PuzzlePiece otherPiece = puzzlePieces[x - 1, y];

			var side = otherPiece.Right;
            newPiece.Left = side == PuzzlePiece.PuzzleSide.In ? PuzzlePiece.PuzzleSide.Out : PuzzlePiece.PuzzleSide.In;

            otherPiece.AddConnection(newPiece);
            newPiece.AddConnection(otherPiece);

			newPiece.Right = UnityEngine.Random.Range(0f, 1f) > 0.5f ? PuzzlePiece.PuzzleSide.In : PuzzlePiece.PuzzleSide.Out;
        }

        if (y == 0)
        {
			newPiece.Bottom = PuzzlePiece.PuzzleSide.Edge;
			newPiece.Top = UnityEngine.Random.Range(0f, 1f) > 0.5f ? PuzzlePiece.PuzzleSide.In : PuzzlePiece.PuzzleSide.Out;
        }
        else if (y == height - 1)
        {
			newPiece.Top = PuzzlePiece.PuzzleSide.Edge;
			PuzzlePiece otherPiece = puzzlePieces[x, y - 1];
            var side = otherPiece.Top;
            
            newPiece.Bottom = side == PuzzlePiece.PuzzleSide.In ? PuzzlePiece.PuzzleSide.Out : PuzzlePiece.PuzzleSide.In;
			otherPiece.AddConnection(newPiece);
			newPiece.AddConnection(otherPiece);

        }
        else
        {
			PuzzlePiece otherPiece = puzzlePieces[x, y - 1];
			var side = otherPiece.Top;
			newPiece.Bottom = side == PuzzlePiece.PuzzleSide.In ? PuzzlePiece.PuzzleSide.Out : PuzzlePiece.PuzzleSide.In;

			otherPiece.AddConnection(newPiece);
			newPiece.AddConnection(otherPiece);

			newPiece.Top = UnityEngine.Random.Range(0f, 1f) > 0.5f ? PuzzlePiece.PuzzleSide.In : PuzzlePiece.PuzzleSide.Out;
		}
    }

    /// <summary>
    /// Once edges are complete the edge-only button becomes non-interactive.
    /// </summary>
    void setEdgesComplete(bool complete)
    {
        thisPuzzle.EdgesComplete = complete;
        MenuBarEdgePiecesButton.button.interactable = !complete;
    }

    #endregion

    /// <summary>
    /// Same quad rebuild as setUpBackground for any object: half-extents from the rect size, with
    /// UVs and triangles reused from the existing mesh.
    /// </summary>
    void setUpQuad(GameObject obj, Rect meshRect)
    {
        MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
        Mesh oldMesh = meshFilter.mesh;
        Mesh mesh = new Mesh();

        float parentSizePixelsH = 2;
        Vector3[] vertices =
        {
			new Vector3(-meshRect.width/parentSizePixelsH,-meshRect.height/parentSizePixelsH,0.0f),
			new Vector3(meshRect.width/parentSizePixelsH,meshRect.height/parentSizePixelsH,0.0f),
			new Vector3(meshRect.width/parentSizePixelsH,-meshRect.height/parentSizePixelsH,0.0f),
			new Vector3(-meshRect.width/parentSizePixelsH,meshRect.height/parentSizePixelsH,0.0f)
		};
        mesh.vertices = vertices;

        mesh.uv = oldMesh.uv;
        mesh.uv2 = oldMesh.uv2;
        mesh.triangles = oldMesh.triangles;

        meshFilter.mesh = mesh;
    }

    #region game mechanics
    /// <summary>
    /// True only with no animation running, touches enabled and no prompt open; most buttons and
    /// all of Update's input handling depend on it.
    /// </summary>
    bool allowActions()
    {
		return piecesWorking == 0 && touchesAllowed && !showingPrompt;
    }
    /// <summary>
    /// The dimmer and the flag change together, so an open prompt both covers the screen and blocks
    /// allowActions.
    /// </summary>
    void setShowingPrompt(bool isShowingPrompt)
    {
        Dimmer.SetActive(isShowingPrompt);
        showingPrompt = isShowingPrompt;
    }

    float distanceBetweenPuzzleGroups(PuzzleGroup groupA, PuzzleGroup groupB)
    {
        return distanceBetweenPositions(groupA.transform.localPosition, groupB.transform.localPosition);
    }
    /// <summary>
    /// Plain Euclidean distance in three axes; every move and snap animation uses it to decide when
    /// to stop.
    /// </summary>
    float distanceBetweenPositions(Vector3 positionA, Vector3 positionB)
    {
        float x = positionA.x - positionB.x;
        float y = positionA.y - positionB.y;
        float z = positionA.z - positionB.z;

        return Mathf.Sqrt(x * x + y * y + z * z);
    }

    /// <summary>
    /// Moves every piece into the destination group and destroys the emptied source. While edge
    /// mode is on or edges are complete, edges count as done once every group holding an edge piece
    /// is locked, and then all pieces are shown again.
    /// </summary>
    void addGroupToGroup(PuzzleGroup sourceGroup, PuzzleGroup destinationGroup)
    {
        foreach (PuzzlePiece piece in sourceGroup.piecesInGroup)
        {
            destinationGroup.AddPieceToGroup(piece, false);
        }
        puzzleGroups.Remove(sourceGroup);

        Destroy(sourceGroup.gameObject);

        if (thisPuzzle.EdgesComplete || thisPuzzle.ShowingEdgesOnly)
        {
            bool checkEdgesComplete = true;
            foreach (PuzzleGroup group in puzzleGroups)
            {
                if (group.HasEdgePiece() && !group.IsLocked())
                {
                    checkEdgesComplete = false;
                }
            }
            if (checkEdgesComplete)
            {
                setEdgesComplete(true);
                setShowingOnlyEdgePieces(false);
            }
        }
    }

    void OnTapReset()
    {
        tapCount = 0;
    }

    /// <summary>
    /// In double-tap mode a pending first tap expires after one second, so a slow second tap starts
    /// over.
    /// </summary>
    void UpdateTap()
    {
    	if (UseDoubleTap && tapCount == 1)
    	{
    		if ((Time.time - tapOneTime) > 1.0f) OnTapReset();
    	}
    }

    /// <summary>
    /// Measures drift in pixels against a distance in inches times screen DPI, treating DPI below
    /// 100 as 100. At 326 DPI the single-tap limit of 0.05 inch is 16.3 pixels. In single-tap mode
    /// a touch longer than 0.3 seconds also counts as drift.
    /// </summary>
    bool CheckTapDrifted(Vector3 touchPosition)
    {
    	float xdif = touchPosition.x - tapOneDownPosition.x;
    	float ydif = touchPosition.y - tapOneDownPosition.y;

    	//clamp it at 1/4 inch
    	float maxDistance = 0.25f;

    	if (!UseDoubleTap) {
			maxDistance = 0.05f;
			if ((Time.time - tapOneTime) > 0.3f)
			{
				return true;
			}
		}

    	float dpiDistanceAllowed = maxDistance * Screen.dpi;


    	if (Screen.dpi < 100) //our DPI is under 100 so we should adjust to that
    	{
    		dpiDistanceAllowed = maxDistance * 100;
    	}

    	if ((Mathf.Abs(xdif) > dpiDistanceAllowed || Mathf.Abs(ydif) > dpiDistanceAllowed))
    	{
    		OnTapReset();
    		return true;
    	}
    	return false;
    }

    /// <summary>
    /// A tap that stayed in place either arms the double tap or, in single-tap mode, rotates the
    /// held group at once.
    /// </summary>
    void OnTapOne(Vector3 touchPosition)
    {
    	if (!CheckTapDrifted(touchPosition))
    	{
    		if (UseDoubleTap) {
		      tapCount = 1;
		      tappedPuzzleGroup = currentMovingPuzzleGroup;
		      tapOneTime = Time.time;
		    } else  {
		    	tappedPuzzleGroup = currentMovingPuzzleGroup;
		    	OnTapRotate();
		    }
    	}
    }

    /// <summary>
    /// Turns the group a quarter clockwise. The callback checks whether any collider still overlaps
    /// playArea and turns it back if not. The group is copied into a local so a later tap cannot
    /// change which group the callback uses.
    /// </summary>
    void OnTapRotate()
    {
    	
    	if (thisPuzzle.CanRotatePieces && !tappedPuzzleGroup.IsRotating())
		{
			//clockwise
			PuzzleGroup tappedGroup = tappedPuzzleGroup;
			tappedPuzzleGroup.RotateGroup(1, true, false, delegate ()
                {
                    if (!groupHasColliderOnPlayArea(tappedGroup))
                    {
                        //counter clockwise
                        tappedGroup.RotateGroup(-1, true);
                    }
                }
            );

		}

		OnTapReset();
    }

    /// <summary>
    /// On devices every active touch index is checked against the event system; in the editor only
    /// the mouse pointer is.
    /// </summary>
    bool IsOverUI()
    {
        if (!Application.isEditor)
        {
            for (int i = 0; i < Input.touchCount; ++i)
            {
                if (EventSystem.current.IsPointerOverGameObject(i))
                {
                    return true;
                }
            }
        }
        else if (EventSystem.current.IsPointerOverGameObject())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Casts through all colliders at the touch point and keeps the hit whose renderer has the
    /// highest sorting order. Only pieces whose parent is a visible, unlocked group count, so it
    /// returns null over empty table, hidden pieces or the inset group.
    /// </summary>
    PuzzleGroup detectTouchedGroup(Ray touchLocation)
    {
        PuzzleGroup tempPuzzleGroup = null;

        int sortingOrder = -1;
        RaycastHit[] hits = Physics.RaycastAll(touchLocation);
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                GameObject candidateObject = hits[i].collider.gameObject;
                if (candidateObject.transform.parent != null)
                {
                    PuzzleGroup group = hits[i].collider.gameObject.transform.parent.gameObject.GetComponent<PuzzleGroup>();
                    if (group != null && !group.IsHidden() && !group.IsLocked())
                    {
                        MeshRenderer renderer = hits[i].collider.gameObject.GetComponent<MeshRenderer>();
                        if (renderer.sortingOrder > sortingOrder)
                        {
                            sortingOrder = renderer.sortingOrder;
                            tempPuzzleGroup = group;
                        }
                    }
                }
            }
        }
        return tempPuzzleGroup;
    }

    /// <summary>
    /// Runs on frames with no touch. Each axis pans back by the overshoot past playArea divided by
    /// ExtraScreenBuffer, times 7.5 when that ratio is below 0.2 or above 0.8 and 15 between.
    /// </summary>
    void adjustCameraZoom()
    {
        float topBuffer = CameraZoom.Top - ExtraScreenBleed;
        float bottomBuffer = CameraZoom.Bottom + ExtraScreenBleed;
        float leftBuffer = CameraZoom.Left + ExtraScreenBleed;
        float rightBuffer = CameraZoom.Right - ExtraScreenBleed;

        Vector3 move = Vector3.zero;
        float panAdjuster = 0;
        float panAdjusterY = 0;
        float panSpeed = 7.5f;
        float zoomSpeed = 15f;

        if (leftBuffer < playArea.position.x)
        {
            panAdjuster = (playArea.position.x - leftBuffer) / ExtraScreenBuffer;
        }
        if (rightBuffer > playArea.position.x + playArea.width)
        {
          
            panAdjuster = (playArea.position.x + playArea.width - rightBuffer) / ExtraScreenBuffer;
        }
        if (bottomBuffer < playArea.position.y )
        {
            panAdjusterY = (playArea.position.y - bottomBuffer)/ ExtraScreenBuffer;
        }
        if (topBuffer > playArea.position.y + playArea.height)
        {
            panAdjusterY = (playArea.position.y + playArea.height - topBuffer) / ExtraScreenBuffer;
            
        }

        // Beyond the maximum size the adjustment is negative: size 165 with maximum 150 gives 15 /
        // 150 * -25 = -2.5, clamped to -25..-0.01. Below the minimum, size 40 with minimum 50
        // gives 10 / 50 * 25 = 5, clamped to 3..25.
        float zoomAdjust = 0.0f;
        float zoomMax = 25.0f;

		if (CameraZoom.mainCamera.orthographicSize > MaxCameraDistance)
		{
			zoomAdjust = Mathf.Clamp((CameraZoom.mainCamera.orthographicSize - MaxCameraDistance) / MaxCameraDistance * (-1.0f * zoomMax), -zoomMax, -0.01f);
		}
		else if (CameraZoom.mainCamera.orthographicSize < MinCameraDistance)
		{
			zoomAdjust = Mathf.Clamp((MinCameraDistance - CameraZoom.mainCamera.orthographicSize) / MinCameraDistance * 1.0f * zoomMax, 3, zoomMax);
		}

        move.x = panAdjuster;
        move.y = panAdjusterY;
        if ((Mathf.Abs(panAdjuster))>0.8 || (Mathf.Abs(panAdjuster))<0.2)
        {
            move.x *= panSpeed;
        }
        else
        {
            move.x *= zoomSpeed;
        }

        if ((Mathf.Abs(panAdjusterY))>0.8 || (Mathf.Abs(panAdjusterY))<0.2)
        {
            move.y *= panSpeed;
        }
        else
        {
            move.y *= zoomSpeed;
        }
        
        CameraZoom.PanCamera(move);
        CameraZoom.ZoomCamera(zoomAdjust);
		
    }

	/// <summary>
	/// Locked and hidden groups are never moved. Otherwise a group past any edge of the inset
	/// pieceArea starts sliding back, and true tells the caller an animation began.
	/// </summary>
	bool checkOutOfBounds(PuzzleGroup group)
	{
		if (group.IsLocked() || group.IsHidden()) return false;

		if (pieceOutsideBoardArea(group))
		{
			StartCoroutine(MovePieceBackIntoBoardArea(group));
			return true;
		}
		return false;
	}

    /// <summary>
    /// Tries, in order, a join with another group, a lock into the solved area and a return from
    /// out of bounds; true means one of them started. With no match and no move it only tries to
    /// save.
    /// </summary>
    bool checkMatch(PuzzleGroup group)
    {
        if (group.IsRotating()) return false;
        // Loop through all the other pieces
        foreach (PuzzleGroup otherGroup in puzzleGroups)
        {
            // don't bother checking if we are tagging ourselves
            // don't try to match if we are currently rotating 
            if (group != otherGroup && group.Rotation() == otherGroup.Rotation() && !group.IsRotating())
            {
                
                // The GridPoint difference is compared with the RelativeGridPoint difference and
                // the residual is the correction. Residuals of 0.4 and -0.3 against a 1.2
                // threshold snap, provided DoesGroupConnect agrees.
                Vector2 indeces = new Vector2(otherGroup.GridPoint().x - group.GridPoint().x, otherGroup.GridPoint().y - group.GridPoint().y);
                Vector2 relativeIndeces = new Vector2(otherGroup.RelativeGridPoint().x - group.RelativeGridPoint().x, otherGroup.RelativeGridPoint().y - group.RelativeGridPoint().y);

                float xDiff = indeces.x - relativeIndeces.x;
                float yDiff = indeces.y - relativeIndeces.y;

                //get the distance between the two
				if (Mathf.Abs(xDiff) < snapThreshold && Mathf.Abs(yDiff) < snapThreshold && otherGroup.DoesGroupConnect(group))
				{
					// Input stays off until the snap coroutine merges the groups and turns touches
					// back on.
					touchesAllowed = false;
					//our piece snapped to other piece

					//found a piece we can connect to
					Vector3 snapPosition = new Vector3(group.transform.localPosition.x + (relativeIndeces.x - indeces.x), group.transform.localPosition.y + (relativeIndeces.y - indeces.y), 0);

                    // AutoSolve places and merges at once; a player's snap is animated, counted
                    // toward the save threshold and given a sound.
                    if (autoSolving)
                    {
                        group.transform.localPosition = snapPosition;
                        addGroupToGroup(group, otherGroup);
                    }
                    else
                    {
						piecesMatchedSinceSave ++;
                       StartCoroutine(SnapGroupToNewGroup(group, snapPosition, otherGroup));

                        AudioManager.Instance.PlaySoundEffect("ConnectPieceSound");
                    }
                    
                    return true;
                }
            }
        }

        // Only an unrotated group can lock in place. Its target is derived from XOffset and
        // YOffset within the centred puzzle and compared with RelativeGridPoint using the same
        // threshold.
        if (group.Rotation() == 0)
        {
            Vector2 insetPiecePosition = new Vector2(group.XOffset() - (puzzleAreaWidth / 2), group.YOffset() + puzzleHeightPerPiece - (puzzleAreaHeight / 2));

            float xDiff = insetPiecePosition.x - group.RelativeGridPoint().x;
            float yDiff = insetPiecePosition.y - group.RelativeGridPoint().y;

            //get the distance between the two
			if (Mathf.Abs(xDiff) < snapThreshold && Mathf.Abs(yDiff) < snapThreshold)
			{
				touchesAllowed = false;
				//our piece snapped
				Vector3 snapPosition = new Vector3(group.transform.localPosition.x + xDiff, group.transform.localPosition.y + yDiff, 0);

                if (autoSolving)
                {
                    group.transform.localPosition = snapPosition;
                    group.Lock();

                    if (insetGroup == null)
                    {
                        // Set the inset group
                        insetGroup = group;
                        insetGroup.name = "Inset Group";
                    }
                    else
                    {
                        addGroupToGroup(group, insetGroup);
                    }
                }
                else
                {
					piecesMatchedSinceSave ++;
                    StartCoroutine(SnapGroupToInsetPosition(group, snapPosition));
                    AudioManager.Instance.PlaySoundEffect("PlacePieceSound");
                }

                return true;
            }
        }

        // A group that neither matched nor locked is pulled back if off the board; otherwise a
        // save is attempted after the move.
        if (checkOutOfBounds(group))
        {
            return true;
        }
        //we didn't find a match so check if we should save

        attemptSave();
        return false;
    }
    #endregion
    #endregion

    #region explosion and snapping to new positions
    /// <summary>
    /// Waits one second, plays a start sound chosen by group count (361 and more, 169 and more, or
    /// fewer), then pushes every group to a random distance and direction.
    /// </summary>
    IEnumerator ExplodePuzzle()
    {
        yield return new WaitForSeconds(1.0f);

        int pieceCount = puzzleGroups.Count;

        string explodeSfxEventName = "PuzzleStartSmallSound";
        if (pieceCount >= 361)
        {
            explodeSfxEventName = "PuzzleStartLargeSound";
        }
        else if (pieceCount >= 169)
        {
            explodeSfxEventName = "PuzzleStartMediumSound";
        }
        else
        {
            explodeSfxEventName = "PuzzleStartSmallSound";
        }
		AudioManager.Instance.PlaySoundEffect(explodeSfxEventName);

        int[] angles = new int[pieceCount];
        for (int i = 0; i < pieceCount; ++i)
        {
            // Each entry is a direction in radians, truncated to an int before Cos and Sin use it.
            // A random entry is picked per piece in the loop below, so directions can repeat.
            angles[i] = (int)(45 + i * (360f / pieceCount) * Mathf.PI / 180.0f);
        }

        // The minimum distance is lowered to MaxExplosionDistance when that is smaller, so
        // Random.Range never receives a minimum above its maximum.
        int minExplosionDistance = 20;

        if (MaxExplosionDistance < minExplosionDistance)
        {
            minExplosionDistance = MaxExplosionDistance;
        }

        for (int i = 0; i < pieceCount; ++i)
        {
            // Random.Range with ints excludes the maximum, so distances run from 20 to
            // MaxExplosionDistance - 1.
            int angleSelector = Random.Range(0, pieceCount);
            int movementScaler = Random.Range(minExplosionDistance, MaxExplosionDistance);

            PuzzleGroup group = puzzleGroups[i];
            Vector2 movement = new Vector2(movementScaler * Mathf.Cos(angles[angleSelector]), movementScaler * Mathf.Sin(angles[angleSelector]));

            StartCoroutine(ExplodePiece(group, movement));
        }

        // Started right after the per-group coroutines so it sees piecesWorking already raised and
        // waits for all of them.
        StartCoroutine(FinishedInitialExplosion());
    }

    /// <summary>
    /// Scatter used by the shuffle. StartCoroutine cannot run on an inactive object, so that case
    /// only logs a warning. The distance is drawn between the given minimum and
    /// MaxExplosionDistance, whichever is larger.
    /// </summary>
    void explodePuzzleGroup(PuzzleGroup group, float angle, int minExplosionDistance = 20)
    {
        if (!this.gameObject.activeInHierarchy)
        {
            Journal.LogWarning(this, "GameObject not active 1 ");
            return;
        }


        int movementScaler = MaxExplosionDistance;

        if (movementScaler < minExplosionDistance)
        {
            movementScaler = minExplosionDistance;
        }

        movementScaler = Random.Range(minExplosionDistance, movementScaler);

        Vector2 movement = new Vector2(movementScaler * Mathf.Cos(angle), movementScaler * Mathf.Sin(angle));

        StartCoroutine(ExplodePiece(group, movement));
    }

    /// <summary>
    /// Out-of-bounds pulls start first so they are counted too, then it waits until all animations
    /// end. initPuzzle must clear before savePuzzle, which stores nothing during setup; then
    /// touches and the timer start.
    /// </summary>
    IEnumerator FinishedInitialExplosion()
    {
        foreach (PuzzleGroup group in puzzleGroups)
        {
            checkOutOfBounds(group);
        }

        while (piecesWorking > 0)
        {
            yield return null;
        }
        initPuzzle = false;
        savePuzzle();
        touchesAllowed = true;
        Timer.StartTimer();
    }

    /// <summary>
    /// Clamps the move so the destination stays inside pieceArea's margin, then lerps with an
    /// accelerating step: each frame progress grows by deltaTime times a factor that rises by 0.25.
    /// Rotating puzzles also get a random number of quarter turns, reported to the group.
    /// </summary>
    IEnumerator ExplodePiece(PuzzleGroup group, Vector2 movement)
    {
        piecesWorking++;
        
        bool moving = true;
        
        float additionalBuffer = puzzleWidthPerPiece * ExtraEdgeBuffer;

        Vector3 localPosition = group.transform.localPosition;
        if (localPosition.x + movement.x < pieceArea.x + additionalBuffer)
        {

            movement.x = pieceArea.x + additionalBuffer - localPosition.x;
        }
        else if (localPosition.x + movement.x > pieceArea.x + pieceArea.width - additionalBuffer)
        {
            movement.x =  pieceArea.x + pieceArea.width - additionalBuffer - localPosition.x;
        }


        if (localPosition.y + movement.y < pieceArea.y + additionalBuffer)
        {

            movement.y = pieceArea.y - localPosition.y + additionalBuffer;
        }
        else if (localPosition.y + movement.y > pieceArea.y + pieceArea.height - additionalBuffer)
        {
            movement.y = pieceArea.y + pieceArea.height - additionalBuffer - localPosition.y;
        }

        Vector3 destination = new Vector3(group.transform.localPosition.x + movement.x,  group.transform.localPosition.y + movement.y, 0);

        Vector3 initialPosition = group.transform.localPosition;
        Vector3 initialRotation = group.transform.localEulerAngles;
        Vector3 finalRotation = initialRotation;

        //rotate the pieces randomly when we explode
        if (thisPuzzle.CanRotatePieces)
        {
            int rotation = Random.Range(0, 4);
            finalRotation = finalRotation + new Vector3(initialRotation.x, initialRotation.y, initialRotation.z - (90 * rotation));
            group.updateOrientation(rotation);
        }

        float progress = 0f;
        float accel = 1f;
		while (moving)
		{
			group.transform.localPosition = Vector3.Lerp(initialPosition, destination, progress);
			group.transform.localEulerAngles = Vector3.Lerp(initialRotation, finalRotation, progress);

			progress += (Time.deltaTime * accel);
			accel += 0.25f;

			// Once within a tenth of snapThreshold the group is placed exactly and piecesWorking
			// drops, ending the loop after this frame's yield.
			if (distanceBetweenPositions(group.transform.localPosition, destination) < snapThreshold * 0.1)
			{
				moving = false;
				group.transform.localPosition = destination;
				piecesWorking--;
			}
			yield return null;
		}

        group.SyncOrientation();

    }
    /// <summary>
    /// Moves a third of the remaining gap each frame, so a 1-unit gap shrinks to 0.67, 0.44 and so
    /// on, stopping within a tenth of snapThreshold. Then it merges and re-enables touches.
    /// Rotation is switched off first so the group cannot turn mid-snap.
    /// </summary>
    IEnumerator SnapGroupToNewGroup(PuzzleGroup movingGroup, Vector3 destination, PuzzleGroup otherGroup)
    {
        movingGroup.AllowRotation(false);
        movingGroup.name = movingGroup.name + " (Moving)";
        bool moving = true;
        while (moving)
        {
            movingGroup.transform.localPosition = Vector3.Lerp(movingGroup.transform.localPosition, destination, 0.33f);

            if (distanceBetweenPositions(movingGroup.transform.localPosition, destination) < snapThreshold * 0.1)
            {
                moving = false;
                movingGroup.transform.localPosition = destination;
                addGroupToGroup(movingGroup, otherGroup);
                touchesAllowed = true;
                attemptSave();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same easing as SnapGroupToNewGroup, but the group is locked on arrival. The first locked
    /// group becomes the inset group; later ones are merged into it.
    /// </summary>
    IEnumerator SnapGroupToInsetPosition(PuzzleGroup movingGroup, Vector3 destination)
    {
        movingGroup.AllowRotation(false);
        movingGroup.name = movingGroup.name + " (Inset)";
        bool moving = true;
        while (moving)
        {
            movingGroup.transform.localPosition = Vector3.Lerp(movingGroup.transform.localPosition, destination, 0.33f);

            if (distanceBetweenPositions(movingGroup.transform.localPosition, destination) < snapThreshold * 0.1)
            {
                moving = false;
                movingGroup.transform.localPosition = destination;
                movingGroup.Lock();

                if (insetGroup == null)
                {
                    // Set the inset group
                    insetGroup = movingGroup;
                    insetGroup.name = "Inset Group";
                }
                else
                {
                    addGroupToGroup(movingGroup, insetGroup);
                }
                touchesAllowed = true;
                attemptSave();
            }
            yield return null;
        }
    }

    bool pieceOutsideBoardArea(PuzzleGroup group)
    {
        if (pieceOutsideBoardAreaForSide(group, PuzzleGroup.PuzzleGroupSide.Top) ||
                pieceOutsideBoardAreaForSide(group, PuzzleGroup.PuzzleGroupSide.Left) ||
                pieceOutsideBoardAreaForSide(group, PuzzleGroup.PuzzleGroupSide.Right) ||
                pieceOutsideBoardAreaForSide(group, PuzzleGroup.PuzzleGroupSide.Bottom))
        {
            return true;
        }
        return false;
    }
	/// <summary>
	/// Checks each collider's bounds shrunk to the central half in each axis, so a group counts as
	/// on the play area only if that inner part of some piece overlaps playArea.
	/// </summary>
	bool groupHasColliderOnPlayArea(PuzzleGroup group)
	{
        foreach (Collider collider in group.GetComponentsInChildren<Collider>())
        {
            Rect colliderRect = new Rect((collider.bounds.center.x - collider.bounds.extents.x/2.0f), (collider.bounds.center.y - collider.bounds.extents.y/2.0f) , collider.bounds.size.x/2.0f , collider.bounds.size.y/2.0f);

            if (playArea.Overlaps(colliderRect)) return true;
        }
        return false;
	}
	/// <summary>
	/// Compares only the group's pivot position, not its pieces' extents, with the edges of
	/// pieceArea inset by the edge buffer.
	/// </summary>
	bool pieceOutsideBoardAreaForSide(PuzzleGroup group, PuzzleGroup.PuzzleGroupSide side)
    {
        float additionalBuffer = puzzleWidthPerPiece * ExtraEdgeBuffer;
		Vector3 localPosition = group.transform.localPosition;
        switch (side)
        {
            case PuzzleGroup.PuzzleGroupSide.Top:
                float topYOverride = pieceArea.y + pieceArea.height - additionalBuffer;
                return localPosition.y > topYOverride;
            case PuzzleGroup.PuzzleGroupSide.Left:
                float leftXOverride = pieceArea.x + additionalBuffer;
                return localPosition.x < leftXOverride;
            case PuzzleGroup.PuzzleGroupSide.Right:
                float rightXOverride = pieceArea.x + pieceArea.width - additionalBuffer;
                return localPosition.x > rightXOverride;
            case PuzzleGroup.PuzzleGroupSide.Bottom:
                float bottomYOverride = pieceArea.y + additionalBuffer;
                return localPosition.y < bottomYOverride;
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// First slides to the violated bound on each axis, easing by a third per frame. Then, while no
    /// collider's full bounds overlap playArea, it drifts a tenth toward the play-area centre per
    /// frame. piecesWorking holds input off throughout.
    /// </summary>
    IEnumerator MovePieceBackIntoBoardArea(PuzzleGroup group)
    {
        #region basic logic
		piecesWorking++;

        bool moving = true;
		Vector3 localPosition = group.transform.localPosition;
        Vector3 movement = Vector3.zero;

		float additionalBuffer = puzzleWidthPerPiece * ExtraEdgeBuffer;
        float xLeftBound = pieceArea.x + additionalBuffer;
        float xRightBound = pieceArea.x + pieceArea.width - additionalBuffer;
        float yTopBound = pieceArea.y + pieceArea.height - additionalBuffer;
        float yBottomBound = pieceArea.y + additionalBuffer;

        if (pieceOutsideBoardAreaForSide(group, PuzzleGroup.PuzzleGroupSide.Left))
        {
            movement.x = xLeftBound - localPosition.x;
        }
        else if (pieceOutsideBoardAreaForSide(group, PuzzleGroup.PuzzleGroupSide.Right))
        {
            movement.x = xRightBound - localPosition.x;
        }

        if (pieceOutsideBoardAreaForSide(group, PuzzleGroup.PuzzleGroupSide.Top))
        {
            movement.y = yTopBound - localPosition.y;
        }
        else if (pieceOutsideBoardAreaForSide(group, PuzzleGroup.PuzzleGroupSide.Bottom))
        {
            movement.y = yBottomBound - localPosition.y;
        }
        #endregion        

        Vector3 destination = new Vector3(group.transform.localPosition.x + movement.x, group.transform.localPosition.y + movement.y, 0);
        while (moving)
        {
            group.transform.localPosition = Vector3.Lerp(group.transform.localPosition, destination, 0.33f);

            if (distanceBetweenPositions(group.transform.localPosition, destination) < snapThreshold * 0.1)
            {
                moving = false;
                group.transform.localPosition = destination;
            }

            yield return null;
        }

        bool inPlayArea = false;

        while (!inPlayArea)
        {
            foreach (Collider collider in group.GetComponentsInChildren<Collider>())
            {
                Rect colliderRect = new Rect((collider.bounds.center.x - collider.bounds.extents.x), (collider.bounds.center.y - collider.bounds.extents.y), collider.bounds.size.x, collider.bounds.size.y);

                if (playArea.Overlaps(colliderRect))
                {
                    inPlayArea = true;
                    break;
                }
            }

            if (!inPlayArea)
            {
                group.transform.localPosition = Vector3.Lerp(group.transform.localPosition, playArea.center, 0.1f);

                if (distanceBetweenPositions(group.transform.localPosition, playArea.center) < snapThreshold * 0.1)
                {
                    group.transform.localPosition = destination;
                }
            }

            yield return null;
        }

        

        attemptSave();
		piecesWorking--;
    }

    /// <summary>
    /// HiddenCount counts pending hides: +1 per hide request, -1 per show. A show is ignored while
    /// other hides remain. Otherwise the active state is set at once and _Alpha moves 0.1 per
    /// frame, so a fade from 1 to 0 takes about ten frames.
    /// </summary>
    IEnumerator ChangePieceOpacity(PuzzlePiece piece, float targetOpacity)
    {
        piecesWorking++;
        piece.HiddenCount += targetOpacity <= 0f ? 1 : -1;

        if (piece.HiddenCount > 0 && targetOpacity > 0f)
        {
            // ignore.
        } 
        else if (piece.HiddenCount <= 1) // Only change color if there is just this action or none.
        {
            float _targetOpacity = Mathf.Clamp01(targetOpacity);

            piece.gameObject.SetActive(targetOpacity > 0f);
            MeshRenderer renderer = piece.GetComponent<MeshRenderer>();
            float opacityShiftLeft = _targetOpacity - renderer.material.GetFloat("_Alpha");
            float shiftRate = 0.1f;


            int direction = 1;
            if (opacityShiftLeft < 0f)
            {
                opacityShiftLeft *= -1f;
                direction *= -1;
            }

            while (opacityShiftLeft > 0f)
            {
                foreach (var mat in renderer.materials)
                {
                    mat.SetFloat("_Alpha", mat.GetFloat("_Alpha") + direction * shiftRate);
                }
                opacityShiftLeft -= shiftRate;
                yield return null;
            }
        }
		piecesWorking--;
    }

    /// <summary>
    /// Asking for edges only after edges are complete does nothing. Locked groups and groups
    /// holding an edge piece are never faded; every other piece fades out or back in.
    /// </summary>
    private void setShowingOnlyEdgePieces(bool showOnlyEdgePieces)
    {
		if (showOnlyEdgePieces && thisPuzzle.EdgesComplete)
		{
			return;
		}
		if (!this.gameObject.activeInHierarchy)
		{
			Journal.LogWarning(this, "GameObject not active setShowingOnlyEdgePieces ");
			return;
		}
        thisPuzzle.ShowingEdgesOnly = showOnlyEdgePieces;
        MenuBarEdgePiecesButton.SetSpriteState(showOnlyEdgePieces);

        foreach (PuzzleGroup group in puzzleGroups)
        {
			if (group.IsLocked())
			{
				continue;
			}
			if (group.HasEdgePiece())
			{
				continue;
			}
            foreach (PuzzlePiece piece in group.piecesInGroup)
            {
                StartCoroutine(ChangePieceOpacity(piece, showOnlyEdgePieces ? 0.0f : 1.0f));
            }
        }
    }

	/// <summary>
	/// forced bypasses allowActions for pause, resume and completion, which run while prompts or
	/// menu slides block actions.
	/// </summary>
	public void SetShowingAllPieces(bool showingAllPieces, bool forced = false)
    {
		if (!allowActions() && !forced)
		{
			return;
		}

		if (!this.gameObject.activeInHierarchy)
		{
			Debug.Log("GameObject not active SetShowingAllPieces ");
			return;
		}

        if (!showingAllPieces)
        {
            foreach (PuzzleGroup group in puzzleGroups)
            {
                foreach (PuzzlePiece piece in group.piecesInGroup)
                {
                    StartCoroutine(ChangePieceOpacity(piece, 0.0f));
                }
            }
        }
        else
        {
            foreach (PuzzleGroup group in puzzleGroups)
            {
                foreach (PuzzlePiece piece in group.piecesInGroup)
                {
                    StartCoroutine(ChangePieceOpacity(piece, 1.0f));
                }
            }
        }
    }

    /// <summary>
    /// Builds a square around the solved area, its side the renderer width times the local x scale.
    /// Groups with RelativeGridPoint or the opposite corner inside are pushed out to at least 60%
    /// of that side; the inset group stays.
    /// </summary>
    public void ExplodeGroupsInInsetArea()
    {
        MeshRenderer renderer = solvedPuzzleArea.GetComponent<MeshRenderer>();
		Bounds bounds = renderer.bounds;
        var width = bounds.size.x;
        width *= solvedPuzzleArea.transform.localScale.x;
        Rect insetRect = new Rect(bounds.center.x - width / 2, bounds.center.y - width / 2, width, width);
		
        int pieceCount = puzzleGroups.Count;

        string explodeSfxEventName = "PuzzleShuffleSmallSound";
        if (pieceCount >= 361)
        {
            explodeSfxEventName = "PuzzleShuffleLargeSound";
        }
        else if (pieceCount >= 169)
        {
            explodeSfxEventName = "PuzzleShuffleMediumSound";
        }
        else
        {
            explodeSfxEventName = "PuzzleShuffleSmallSound";
        }
		AudioManager.Instance.PlaySoundEffect(explodeSfxEventName);

        foreach (PuzzleGroup group in puzzleGroups)
        {
            Vector2 relativeGridPoint = group.RelativeGridPoint();
            Vector2 relativeGridPoint2 = new Vector2(relativeGridPoint.x + group.RelativeSize().x, relativeGridPoint.y - group.RelativeSize().y);
            
            Vector2 groupCenter = new Vector2((relativeGridPoint.x + relativeGridPoint2.x) / 2f, (relativeGridPoint.y + relativeGridPoint2.y) / 2f);


            if (insetRect.Contains(relativeGridPoint) || insetRect.Contains(relativeGridPoint2))
            {
                
                if (group == insetGroup) continue;


                // atan of dy/dx only covers half a turn, so π is added when the group lies left of
                // the centre. A group to the right thus gets a positive cosine and moves right,
                // away from the centre.
                Vector2 delta = new Vector2(insetRect.center.x - groupCenter.x, insetRect.center.y - groupCenter.y);
                float angle = Mathf.Atan(delta.y / delta.x);
                if (delta.x > 0) angle += Mathf.PI;

                explodePuzzleGroup(group, angle, (int)(insetRect.width * 0.6));
            }
		}
	}
    #endregion
	
    #region Menu
    /// <summary>
    /// Slides the menu down by its own height. Touches stay off until SlideMenu finishes and turns
    /// them back on.
    /// </summary>
    private void hideMenu()
    {
        if (!isMenuOpened) return;

        isMenuOpened = false;

        touchesAllowed = false;
        RectTransform rTransform = PuzzleMenu.GetComponent<RectTransform>();
        Vector3 movement = new Vector3(0, -rTransform.rect.height, 0);
        StartCoroutine(SlideMenu(movement));
    }

    /// <summary>
    /// Records the menu as open before sliding it up by its own height.
    /// </summary>
    private void showMenu(bool changeTouchAllowedState = true)
    {
        isMenuOpened = true;

        // When reconnecting to the game after the menu has been closed, the touches allowed
        // state is left alone; changing it disabled autoscroll and stopped taps from rotating pieces.
        if (changeTouchAllowedState)
        {
            touchesAllowed = false;
        }
        RectTransform rTransform = PuzzleMenu.GetComponent<RectTransform>();
        Vector3 movement = new Vector3(0, rTransform.rect.height, 0);
        StartCoroutine(SlideMenu(movement, changeTouchAllowedState));
    }

    /// <summary>
    /// Eases a third of the gap per frame and stops within 5% of the travel distance. After an
    /// upward slide the hint tooltip shows once per install; otherwise any open tooltip is
    /// dismissed.
    /// </summary>
    IEnumerator SlideMenu(Vector3 movement, bool changeTouchAllowedState = true)
    {
        bool slidingMenu = true;
        Vector3 destination = new Vector3(PuzzleMenu.transform.localPosition.x + movement.x, PuzzleMenu.transform.localPosition.y + movement.y, PuzzleMenu.transform.localPosition.z + movement.z);
        while (slidingMenu)
        {
            PuzzleMenu.transform.localPosition = Vector3.Lerp(PuzzleMenu.transform.localPosition, destination, 0.33f);


            if (distanceBetweenPositions(PuzzleMenu.transform.localPosition, destination) < movement.magnitude * 0.05)
            {
                PuzzleMenu.transform.localPosition = destination;
                slidingMenu = false;

                if (changeTouchAllowedState)
                {
                    touchesAllowed = true;
                }
            }
            yield return null;
        }

        if (movement.y > 0 && !DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.HAS_SHOWN_HINT_TOOLTIP).Value)
        {
            showHintTooltip();
        }
        else if (TooltipController.CurrentTooltip != null)
        {
            TooltipController.CurrentTooltip.DismissTooltip();
        }
    }

    /// <summary>
    /// On phones the tooltip is shifted 260 units left and given the matching horizontal offset.
    /// The global flag is set right away so it never appears again.
    /// </summary>
    private void showHintTooltip()
    {
        TooltipController tooltip = Instantiate(Resources.Load<TooltipController>("TOOLTIP"));
        Vector2 absoluteOffset = Vector2.zero;
        float horizontalOffset = 0;

        if (!LazyLayoutController.IsTablet())
        {
            absoluteOffset = new Vector2(-260, 0);
            horizontalOffset = absoluteOffset.x * -1;
        }

        tooltip.Initialize("The Hint Button reveals\nwhere a piece goes!", 5, HintButton.GetComponent<RectTransform>(), TooltipController.ToolTipDirection.Above, absoluteOffset, horizontalOffset);
        DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.HAS_SHOWN_HINT_TOOLTIP).Value = true;
    }
    #endregion
    /// <summary>
    /// Saves when more than MatchedPiecesThreshold snaps happened, when TimeElapsedThreshold
    /// seconds passed, or when forced; a save resets both counters. Returns whether a save ran.
    /// </summary>
    private bool attemptSave(bool forceSave = false)
    {
		bool save = false;

		if (piecesMatchedSinceSave > MatchedPiecesThreshold)
		{
			save = true;
		}

		if ((Time.time - timeLastSave) > TimeElapsedThreshold)
		{
			save = true;
		}

        if (forceSave)
        {
            save = true;
        }
        if (save)
		{        
            savePuzzle();
            DataManager.Instance.Save ();
            timeLastSave = Time.time;
			piecesMatchedSinceSave = 0;
		}
		return save;
    }
    /// <summary>
    /// Stores nothing for a completed puzzle or during setup, so a half-finished scatter is never
    /// written. Otherwise the group layout is serialised into thisPuzzle and handed to the puzzle
    /// data manager.
    /// </summary>
    private void savePuzzle()
    {
        if (thisPuzzle.Completed || initPuzzle)
        {
            return;
        }
        thisPuzzle.SerializePuzzleGroups(puzzleGroups);
        
		if (UnitySingleton<PuzzleDataManager>.Instance == null || thisPuzzle == null)
		{
			if (thisPuzzle == null)
			{
				Journal.LogError(this, "[PuzzleController] ThisPuzzle Should never be null. Catching error");
			}
			return;
		}
		UnitySingleton<PuzzleDataManager>.Instance.SavePuzzle (thisPuzzle);
    }

    void movePuzzleDataToCompleted()
    {
        UnitySingleton<PuzzleDataManager>.Instance.CompletePuzzle(thisPuzzle);
    }

    #region Background and foreground
    /// <summary>
    /// Locks the camera, hides the menu and button, stops the timer and marks the puzzle completed.
    /// It then draws the full picture on the solved area and moves the camera over 0.2 seconds. The
    /// end overlay follows one second later.
    /// </summary>
    void puzzleFinished()
	{
		puzzleCompleted = true;
        CameraZoom.SetZoomLock(true);
		hideMenu();
		MenuButton.gameObject.SetActive(false);
		Timer.StopTimer();

        movePuzzleDataToCompleted();

        // With the completed-puzzles row on, the pieces and their lines go and the solved area shows
        // the plain picture.
        if (DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.HIDE_LINES_IN_COMPLETED_PUZZLE).Value)
        {
            SetShowingAllPieces(false, true);
        }
        PuzzlePreview.gameObject.SetActive(false);
        touchesAllowed = false;

        AudioManager.Instance.PlaySoundEffect("SolvePuzzleSound");

        MeshRenderer mesh = solvedPuzzleArea.GetComponent<MeshRenderer>();
        insetTexture = mesh.material.GetTexture("_MainTex");
        mesh.material.SetTexture("_MainTex", FullPuzzleImage.texture);
        mesh.material.SetColor("_Color", Color.white);

        float timeToFinishZoom = 0.2f;

        CameraZoom.SetCameraPosition(new Vector3(0f, 12.5f, -10f), timeToFinishZoom);
        CameraZoom.SetCameraZoom(100f, timeToFinishZoom);

        Invoke("ShowEndGameOverlay", 1f);
    }

    /// <summary>
    /// Navigates to the end-game overlay and gives it the image, the elapsed time string and both
    /// puzzle records.
    /// </summary>
    void ShowEndGameOverlay()
    {
        string time = Timer.GetTimeElapsedString();

        NavigationHelper navigationHelper = this.gameObject.AddComponent<NavigationHelper>();
        navigationHelper.Destination = NavigationHelper.NavigationDestination.EndGameOverlay;
        GameObject result = navigationHelper.DoNavigateToDestination();

        EndGameOverlayController endGameOverlayController = result.GetComponent<EndGameOverlayController>();
        endGameOverlayController.Initialize (FullPuzzleImage.texture, time, curPuzzle, thisPuzzle);
    }
    #endregion

    /// <summary>
    /// Used as the callback for thisPuzzle.GetPuzzle when resuming, replacing the selected puzzle
    /// record.
    /// </summary>
    private void GetPuzzleCallback(Puzzle puzzle)
    {
        curPuzzle = puzzle;
    }

	// Use this for initialization
	void Awake ()
    {
		// Reading the instance creates the audio manager if needed, before any Start method plays
		// sounds.
		AudioManager audioManager = AudioManager.Instance; //forces audio manager to spawn
		Instance = this;		
    }
    // Use this for initialization
    void Start()
    {
        // Start needs the selected puzzle, the table-lock flag and a save time base before
        // anything else reads them.
        curPuzzle = CurrentPuzzleData.CurrentSelectedPuzzle;
        
        gameTableLock = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.GAME_TABLE_LOCK).Value;
        timeLastSave = Time.time;

        if (AutoCompleteButton != null)
        {
			AutoCompleteButton.SetActive(false);
        }

        LazyLayoutController.Instance.AddListener(this);
        LazyLayoutController.Instance.AddEarlyListener(this);
        // Setup mode is on and touches off until FinishedInitialExplosion runs.
        initPuzzle = true;
        touchesAllowed = false;

        bool resumedPuzzle = false;

        DataVar<int> puzzleMaxPieces = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PUZZLE_SIZE);

        CurrentPuzzleData.SkipDataCheck();
        bool canRotate = false;
        thisPuzzle = CurrentPuzzleData.CurrentPuzzle;
        bool loadNew = false;
        // A load that throws or returns null falls back to a new puzzle built from the requested
        // puzzle's ID, piece count and rotation flag.
        if (CurrentPuzzleData.CurrentPuzzle != null)
        {
            try
            {
                thisPuzzle = UnitySingleton<PuzzleDataManager>.Instance.LoadPuzzleData(CurrentPuzzleData.CurrentPuzzle);

                if (thisPuzzle == null)
                {
                    loadNew = true;
                }
            }
            catch
            {
                Journal.LogError(this, "Resuming puzzle data failed = " + Newtonsoft.Json.JsonConvert.SerializeObject(CurrentPuzzleData.CurrentPuzzle));
                thisPuzzle = null;
                loadNew = true;
            }
        }
        if (loadNew)
        {
            CurrentPuzzleData.NewPuzzleNameID = CurrentPuzzleData.CurrentPuzzle.PuzzleID;
            // The requested piece count is written into the puzzle-size global, which the
            // new-puzzle branch then reads back.
            puzzleMaxPieces.Value = CurrentPuzzleData.CurrentPuzzle.NumberOfPieces;
            canRotate = CurrentPuzzleData.CurrentPuzzle.CanRotatePieces;
        }


        // Resuming means saved data was found; the saved piece count and elapsed time win over the
        // globals.
        resumedPuzzle = (thisPuzzle != null);


        if (resumedPuzzle)
        {
            thisPuzzle.GetPuzzle(GetPuzzleCallback);
            Timer.SetTimeElapsed(thisPuzzle.TimeElapsed);
            NumberOfPieces = thisPuzzle.NumberOfPieces;
            thisPuzzle.LastPlayedTicks = System.DateTime.Now.Ticks;
        }
        else
        {
            CurrentPuzzleData.SkipDataCheck(); //check some data so we can see what the incoming value looks like
            if (CurrentPuzzleData.NewPuzzleNameID == string.Empty)
            {
                Journal.LogError(this, "Missing CurrentPuzzleData.NewPuzzleNameID for new puzzle ");
            }
            NumberOfPieces = puzzleMaxPieces.Value;
            string description = string.Empty;
            if (CurrentPuzzleData.CurrentSelectedPuzzle != null)
            {
                description = CurrentPuzzleData.CurrentSelectedPuzzle.Description;
            }
            // The new record gets its ID from the stored name, with the piece count, description
            // and rotation flag. Custom puzzles skip pack data; others take it from the current
            // pack or derive it from the puzzle ID.
            thisPuzzle = new PuzzleData(PuzzleData.ExtractIDFromFullPath(CurrentPuzzleData.NewPuzzleNameID), NumberOfPieces, description, canRotate);
            if (thisPuzzle.IsCustomPuzzle)
            {
                // Do Nothing
            }
            else if (CurrentPuzzleData.CurrentPuzzlePack == null)
            {
                if (!loadNew)
                {
                    Journal.LogError(this, "[PuzzleController] CurrentPuzzleData.CurrentPuzzlePack is null PID = " + CurrentPuzzleData.NewPuzzleNameID);
                }
                thisPuzzle.PuzzlePackName = UnitySingleton<PuzzlePackManager>.Instance.ExtractPackNameFromPuzzleID(CurrentPuzzleData.NewPuzzleNameID);
                thisPuzzle.PuzzlePackID = UnitySingleton<PuzzlePackManager>.Instance.ExtractPackIDFromPuzzleID(CurrentPuzzleData.NewPuzzleNameID);
            }
            else
            {
                thisPuzzle.PuzzlePackName = CurrentPuzzleData.CurrentPuzzlePack.Name;
                thisPuzzle.PuzzlePackID = CurrentPuzzleData.CurrentPuzzlePack.ID;
            }

			CurrentPuzzleData.SetCurrentPack(thisPuzzle, CurrentPuzzleData.CurrentPuzzlePack, CurrentPuzzleData.IsTournament);
        }

		CurrentPuzzleData.PuzzleInPackStarted();

        // Phones always use the Large limit; tablets choose by TableSize and also show the menu at
        // once without touching the touch state.
        bool isTablet = LazyLayoutController.IsTablet();
        MaxCameraDistance = MaxCameraDistanceLarge;
        if (isTablet)
        {
            CameraZoom.LockSquareFrustum = !thisPuzzle.FullSized;
        }

        CameraZoom.SetMinCameraZoom(MinCameraDistance);

        if (isTablet)
        {
            switch (thisPuzzle.TableSize)
            {
                case 0:
                    MaxCameraDistance = MaxCameraDistanceSmall;
                    break;
                case 1:
                    MaxCameraDistance = MaxCameraDistanceMedium;
                    break;
                default:
                case 2:
                    //default is large
                    break;
            }
            CameraZoom.SetMaxCameraZoom(MaxCameraDistance);
            showMenu(false);
        }
        else
        {
            CameraZoom.SetMaxCameraZoom(MaxCameraDistance);
        }

        if (PrideDex.LazyLayout.LazyLayoutController.IsPortrait())
        {
            // In portrait the start size is scaled by 0.5625 and by 1/aspect: 100 * 0.5625 / 0.5 =
            // 112.5 on a screen twice as tall as wide.
            StartCameraDistance *= 0.5625f;
            StartCameraDistance *= (1f / UnityEngine.Camera.main.aspect);
        }
        else
        {
            StartCameraDistance = 55f;
        }


        CameraZoom.SetCameraZoom(StartCameraDistance);

        playArea = CameraZoom.MaxFrustum;

        // The ad height is a fraction of playArea: 0.1 of a 200-unit area removes 20 units from
        // the bottom of pieceArea.
        float adHeight = UnitySingleton<AdManager>.Instance.LoadedAdHeight() * playArea.height;
        pieceArea = new Rect(playArea.x, playArea.y + adHeight, playArea.width, playArea.height - adHeight);
        ExtraScreenBuffer *= playArea.width;
        ExtraZoomBuffer *= Mathf.Abs(MaxCameraDistance - MinCameraDistance);

        currentSortingOrder = 0;

        // A square grid large enough for the requested count: 150 pieces give ceil(12.25) = 13, so
        // 169 cells.
        width = height = (int)Mathf.Ceil(Mathf.Sqrt(NumberOfPieces));

        puzzleWidthPerPiece = puzzleAreaWidth / width;
        puzzleHeightPerPiece = puzzleAreaHeight / height;

        setUpBackground();

        solvedPuzzleArea = Instantiate(Resources.Load<GameObject>("SolvedPuzzleArea"));
		solvedPuzzleArea.transform.localPosition = new Vector3(0, 0, 1);
        setUpSolvedPuzzleArea();

        puzzlePieces = new PuzzlePiece[width, height];
        puzzleGroups = new List<PuzzleGroup>();

        // Pieces are built only when the image arrives. A null texture is logged and the game
        // never starts, leaving touches off.
        ic.GetPuzzleFullImage(thisPuzzle, (Texture2D texture) => {
            if (texture != null)
            {
                texture.wrapMode = TextureWrapMode.Clamp; //set with wrap mode for perimeter pieces
                FullPuzzleImage.texture = texture;
                StartGamePlay(resumedPuzzle);
                PuzzlePreview.SetPreviewTexture(FullPuzzleImage.texture);
            }
            else
            {
                Journal.LogError(this, "[GenerateCompletedImageAction] Bad texture");
            }
        });

        SubscribeBackButtonHandler();


        touchList = new List<Touch>();
        AnalyticsManager.SendEvent(new PuzzleStartEvent(thisPuzzle));

    }

    /// <summary>
    /// A resumed puzzle with edge mode saved clears the flag and fades every piece back in.
    /// ResetHiddenCount then zeroes the counters those show calls pushed below zero. It skips the
    /// scatter and goes straight to FinishedInitialExplosion.
    /// </summary>
    void StartGamePlay(bool resumedPuzzle)
    {
        setUpPieces(resumedPuzzle);
        if (resumedPuzzle)
        {
            if (thisPuzzle.ShowingEdgesOnly)
            {
                thisPuzzle.ShowingEdgesOnly = false;
                setShowingOnlyEdgePieces(thisPuzzle.ShowingEdgesOnly);
            }

            ResetHiddenCount();

            StartCoroutine(FinishedInitialExplosion());
        }
        else
        {
            StartCoroutine(ExplodePuzzle()); 
        }
    }

    /// <summary>
    /// Unregisters from the layout controller so rotation callbacks do not reach a destroyed
    /// controller.
    /// </summary>
    void OnDestroy()
    {
		Instance = null;
        LazyLayoutController.Instance.RemoveEarlyListener(this);
        LazyLayoutController.Instance.RemoveListener(this);
        UnsubscribeBackButtonHandler();
    }

    /// <summary>
    /// Runs when the scene unloads. It records the puzzle as last played unless completed, clears
    /// the image cache and current data, and forces a save; savePuzzle still skips completed
    /// puzzles.
    /// </summary>
    void OnDisable()
    {
        if (!thisPuzzle.Completed)
        {
            DataVar<string> puzzle = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.LAST_PLAYED_PUZZLE_NAME);
            puzzle.Value = thisPuzzle.PuzzleID;
        }

        ic.Cleanup();

        CurrentPuzzleData.Clear();

        attemptSave(true);
    }

    // Update is called once per frame
    void Update ()
    {   
		// The double-tap timeout is checked every frame, before any early exit.
		UpdateTap();
		// After completion only the back key is handled.
		if (puzzleSolved)
		{
			OnBackButtonPressed();
			return;
		}

		thisPuzzle.TimeElapsed = Timer.GetTimeElapsed();
		// Recomputed every frame so a change to SnapThresholdFactor, as in AutoSolve, applies on
		// the next frame.
		snapThreshold = puzzleAreaWidth * 2 / width * SnapThresholdFactor;

		// Solved when a single group remains and an inset group exists; setup must be over so the
		// unscattered grid never counts.
		if (!initPuzzle && puzzleGroups.Count == 1 && insetGroup != null)
		{
			puzzleSolved = true;
            puzzleFinished();
		}


		// Make sure touches are allowed
		if (allowActions()) {

            

			Vector3 fingerPosition = Vector3.zero;
			Vector3 worldPoint = Vector3.zero;

			int touchCount = 0;
   			bool isMouseInsteadOfTouch = false;

			// The editor uses the mouse as a single touch; on devices the first touch is used,
			// with the mouse as fallback when no finger is down.
			if (Application.isEditor)
			{
				fingerPosition = Input.mousePosition;
                worldPoint = fingerPosition;
				touchCount = 0;

				if (Input.GetMouseButton(0))
				{
					touchCount = touchCount + 1;
				}
			}
			else
			{
				touchCount = Input.touchCount;
				if (touchCount > 0)
				{
					Touch touch = Input.GetTouch(0);
					fingerPosition = touch.position;
				}

                worldPoint = fingerPosition;
                if(Input.GetMouseButton(0) && Input.touchCount == 0)
                {
					touchCount = 1;
					fingerPosition = Input.mousePosition;
                    worldPoint = fingerPosition;
   					isMouseInsteadOfTouch = true;
				}
			}

           
            if (touchCount > 0)
            {
				if (TooltipController.CurrentTooltip != null) // If another tooltip is active kill it.
				{
					TooltipController.CurrentTooltip.DismissTooltip();
				}

				TouchStatus.color = Color.green;

                // Convert from pixel space to world space
				var zDistanceFromCamera = Camera.main.transform.position.z;
				worldPoint.z = -zDistanceFromCamera;
                worldPoint = Camera.main.ScreenToWorldPoint(worldPoint);

                heldTouchPosition_Touch1 = fingerPosition;

                // A second finger cancels any tap; a touch starting from no touches with no
                // pending tap records the tap's start position and time.
                if (touchCount > 1)
                {
                    OnTapReset();
                }
                else if (prevTouchCount == 0  && tapCount == 0)
                {
                    tapOneDownPosition = heldTouchPosition_Touch1;
                    tapOneTime = Time.time;
                }

                // A 2D physics hit at the screen position counts as touching the preview; the
                // whole touch then goes to it and no tap is recorded.
                if (PuzzlePreview.gameObject.activeInHierarchy)
                {
                    RaycastHit2D rHit = Physics2D.Raycast(fingerPosition, Vector2.zero);
                    if (rHit != null && rHit.collider != null)
                    {
                        GameObject hitObject = rHit.collider.gameObject;
                        if (hitObject != null)
                        {
                            touchingPreview = true;
                            OnTapReset();
                        }
                    }
                }

                // On devices the second finger's world point is kept while it is down and cleared
                // otherwise; a non-zero value later selects pinch handling.
                if (!Application.isEditor)
                {
                    if (touchCount > 1)
                    {
                        multiTouchPoint = Input.GetTouch(1).position;

                        // Convert from pixel space to world space
                        multiTouchPoint.z = -zDistanceFromCamera;
                        multiTouchPoint = Camera.main.ScreenToWorldPoint(multiTouchPoint);

                        if (heldTouchPosition_Touch2 == Vector3.zero)
                        {
                            heldTouchPosition_Touch2 = multiTouchPoint;
                        }

                    }
                    else
                    {
                        multiTouchPoint = Vector3.zero;
                        heldTouchPosition_Touch2 = Vector3.zero;
                    }
                }

				bool isOverUI = IsOverUI();
				tapOneDownOnUI = isOverUI;
				// A group is picked only on a new single-finger touch not on the preview; a touch
				// starting over UI returns early so it is not passed to the table.
				if (canGrabPiece || currentMovingPuzzleGroup != null)
				{
					if (!touchingPreview && touchCount == 1)
					{
						if (isOverUI) // If the touch is over a UI and it's a new touch (non-drag)
						{
							prevTouchCount = touchCount;
							return; // Don't pass it through
						}

						canGrabPiece = false;
						if (currentMovingPuzzleGroup == null)
						{
							currentMovingPuzzleGroup = detectTouchedGroup(Camera.main.ScreenPointToRay(fingerPosition));

							if (currentMovingPuzzleGroup != null)
							{
								// The picked group gets the next sorting order so it draws above
								// all others while held.
								currentMovingPuzzleGroup.GroupSelected(true, ++currentSortingOrder);
							}
						}
					}
				}

                // Putting down a second finger drops the held group without a match check and
                // clears the pan point.
                if (currentMovingPuzzleGroup != null && touchCount == 2)
                {
                    currentMovingPuzzleGroup = null;
                    lastTouchPoint = Vector2.zero;
                }
			}
			else
            {
				TouchStatus.color = Color.white;
                touchingPreview = false;
			    canGrabPiece = true;
				// On release the held group is deselected and checked for a match. If nothing
				// happened and the touch did not start on UI, tap handling decides whether this
				// was a first tap, a matching second tap or a new first tap.
				if (currentMovingPuzzleGroup != null)
                {
                    currentMovingPuzzleGroup.GroupSelected(false, currentSortingOrder);

                    if (checkMatch(currentMovingPuzzleGroup))
                    {
                        
                    }
                    else if (!tapOneDownOnUI)
                    {
                        if (tapCount == 0)
                        {
                            OnTapOne(heldTouchPosition_Touch1);
                        }
                        else if (tappedPuzzleGroup == currentMovingPuzzleGroup)
                        {
                            if(CheckTapDrifted(heldTouchPosition_Touch1))
                            {
                                OnTapReset();
                            }
                            else
                            {
                                OnTapRotate();
                            }
                        } else {
                            OnTapOne(heldTouchPosition_Touch1);
                        }
                    }
					tapOneDownOnUI = false;
					currentMovingPuzzleGroup = null;
					if (!Application.isEditor)
						multiTouchPoint = Vector3.zero;
					lastTouchPoint = Vector3.zero;
				}
			}

            float deltaXOffset = 0f, deltaYOffset = 0f;

            // The pan delta is last frame's point minus this frame's, so dragging right gives a
            // negative delta. Over the preview without a held group it is measured in screen
            // pixels, which the preview's Translate expects.
            if (lastTouchPoint != Vector3.zero && multiTouchPoint == Vector3.zero)
            {
                if (touchingPreview)
                {
                    if (currentMovingPuzzleGroup == null)
                    {
                        deltaXOffset = Camera.main.WorldToScreenPoint(lastTouchPoint).x - Camera.main.WorldToScreenPoint(worldPoint).x;
                        deltaYOffset = Camera.main.WorldToScreenPoint(lastTouchPoint).y - Camera.main.WorldToScreenPoint(worldPoint).y;
                    }
                    else
                    {
                        deltaXOffset = lastTouchPoint.x - worldPoint.x;
                        deltaYOffset = lastTouchPoint.y - worldPoint.y;
                    }
                }
                else
                {
                    deltaXOffset = lastTouchPoint.x - worldPoint.x;
                    deltaYOffset = lastTouchPoint.y - worldPoint.y;
                }
            }
            
			// Holding a group or touching the preview tracks the raw point; when panning the table
			// the point is shifted by the delta because the camera itself moves under the finger.
			if (touchingPreview || currentMovingPuzzleGroup != null)
				lastTouchPoint = worldPoint;
			else
                lastTouchPoint = new Vector3(worldPoint.x + deltaXOffset, worldPoint.y + deltaYOffset, worldPoint.z);

            // If targeting regular touch panning, also allow dragging a puzzle piece as well.
            // This is to fix some automated testing issues.
			if (currentMovingPuzzleGroup != null && touchCount == 1)
			{
				// The group's rotation is cleared while its position is set and restored right
				// after.
				Quaternion rotation = currentMovingPuzzleGroup.transform.localRotation;
				currentMovingPuzzleGroup.transform.localRotation = Quaternion.identity;
				Vector3 offsetPoint = Vector3.zero;
				Vector3 touchPositionScreenSpace = Vector3.zero;
				if (Application.isEditor)
				{
					touchPositionScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
				}
				else if (isMouseInsteadOfTouch)
				{
					touchPositionScreenSpace = Input.mousePosition;
				}
				else
				{
					Touch touch = Input.GetTouch(0);
					touchPositionScreenSpace = new Vector3(touch.position.x, touch.position.y, 0);
				}
				offsetPoint = Camera.main.ScreenToWorldPoint(touchPositionScreenSpace);
				offsetPoint.z = 0;
				// Mark the beginning of a drag operation where the drag offset is stored until we are done dragging.
				if (!isDraggingPiece)
				{
					isDraggingPiece = true;
					dragOffset = currentMovingPuzzleGroup.transform.position - offsetPoint;
				}
				currentMovingPuzzleGroup.transform.position = offsetPoint + dragOffset;

				currentMovingPuzzleGroup.transform.localRotation = rotation;

				// Dragging any group ends a visible hint.
				if (showingHint) endHint();
			}
			else
			{
				// Detect the end of a drag.  Currently if we make a match we may or may not have detected the finger raised elsewhere.
				dragOffset = Vector3.zero;
                isDraggingPiece = false;

				if (touchingPreview)
				{
					TouchStatus.color = Color.yellow;

					// Pinching over the preview zooms it one step in or out by whether the finger
					// distance grew or shrank since the last frame.
					if (multiTouchPoint != Vector3.zero && Input.touchCount > 1)
					{
						Touch touchZeroPos = Input.GetTouch(0);
						Touch touchOnePos = Input.GetTouch(1);

						Vector2 currentZoomDistance = touchZeroPos.position - touchOnePos.position;
						Vector2 prevZoomDistance = (touchZeroPos.position - touchZeroPos.deltaPosition) - (touchOnePos.position - touchOnePos.deltaPosition);
						float deltaZoomDistance = currentZoomDistance.magnitude - prevZoomDistance.magnitude;

						float zoomDirection = 0;
						if (deltaZoomDistance > 0)
						{
							zoomDirection = 1;
						}
						else if (deltaZoomDistance < 0)
						{
							zoomDirection = -1;
						}

                        PuzzlePreview.ZoomPreview(zoomDirection);
					}
					else
					{

						//does not intersect the puzzle, okay to pan the preview
						int screenWidthOrHeight;
						if (Screen.width < Screen.height)
						{
							screenWidthOrHeight = Screen.width;
						}
						else
						{
							screenWidthOrHeight = Screen.height;
						}

						float tenPercentOfWidthOrHeight = screenWidthOrHeight * 0.1f;

						float screen_x = Screen.width / 2.0f;
						float screen_y = Screen.height / 2.0f;

						var pictureArea = PuzzlePreview.PictureArea;
						if(pictureArea == null)
						{
							prevTouchCount = touchCount;
							return;
						}
                        var scrollingViewRectTransform = pictureArea.GetComponent<RectTransform>();
						var scrollRectTransform = PuzzlePreview.GetComponent<RectTransform>();

						bool previewRightEdgeVisible = !(((PuzzlePreview.transform.localPosition.x + (scrollRectTransform.sizeDelta.x / 2.0f) * (scrollingViewRectTransform.localScale.x - 1)) + (scrollingViewRectTransform.sizeDelta.x * scrollingViewRectTransform.localScale.x / 2.0f) - tenPercentOfWidthOrHeight - deltaXOffset) < (-screen_x));
						bool previewLeftEdgeVisible = !(((PuzzlePreview.transform.localPosition.x) - scrollRectTransform.sizeDelta.x / 2.0f + tenPercentOfWidthOrHeight - deltaXOffset) > (screen_x));

						if (previewRightEdgeVisible || previewLeftEdgeVisible)
						{
							deltaXOffset = 0;                        
						}

						bool previewTopEdgeVisible = !(((PuzzlePreview.transform.localPosition.y) + scrollRectTransform.sizeDelta.y / 2.0f - ((tenPercentOfWidthOrHeight) * 2.0f) - deltaYOffset) < (-screen_y));
						bool previewBottomEdgeVisible = !(((PuzzlePreview.transform.localPosition.y - (scrollRectTransform.sizeDelta.y / 2.0f) * (scrollingViewRectTransform.localScale.y - 1)) + (scrollingViewRectTransform.sizeDelta.y * (scrollingViewRectTransform.localScale.y / 2.0f)) - tenPercentOfWidthOrHeight - deltaYOffset) > screen_y);

						if (previewTopEdgeVisible || previewBottomEdgeVisible)
						{
							deltaYOffset = 0;
						}

						PuzzlePreview.transform.Translate(new Vector2(-deltaXOffset, -deltaYOffset));
					}
				}
				else if (touchCount > 0 && lastTouchPoint != Vector3.zero)
				{

					// Pinch on the table. Distance changes under 2 pixels are ignored; otherwise
					// the size changes by -(delta * 336) / Screen.width, so a 10-pixel spread on a
					// 1080-wide screen gives about -3.1.
					if (multiTouchPoint != Vector3.zero && Input.touchCount > 1)
					{
                        Touch touchZeroPos = Input.GetTouch(0);
                        Touch touchOnePos = Input.GetTouch(1);

                        Vector2 currentZoomDistance = touchZeroPos.position - touchOnePos.position;
                        Vector2 prevZoomDistance = (touchZeroPos.position - touchZeroPos.deltaPosition) - (touchOnePos.position - touchOnePos.deltaPosition);
                        float deltaZoomDistance = currentZoomDistance.magnitude - prevZoomDistance.magnitude;

                        if (Mathf.Abs(deltaZoomDistance) < 2.0f)
                        {
							prevTouchCount = touchCount;
                            return;
                        }

                        deltaXOffset = 0;
						deltaYOffset = 0;
						float touchSensitivity = 1.0f;
						float zoomAdjuster = 336;
						float zoomUnit = -(deltaZoomDistance * zoomAdjuster) / Screen.width;
						CameraZoom.ZoomCamera(zoomUnit * touchSensitivity);

                        multitouchActive = true;

					}
					else
					{
                        if (multitouchActive)
                        {
							deltaXOffset = 0;
							deltaYOffset = 0;

                            multitouchActive = false;
                        }

						// Unlocked tables pan with soft resistance: the adjuster shrinks toward 0
						// as the camera passes the play-area edge plus buffer. Each axis delta is
						// clamped to ±5 units per frame.
						if (!gameTableLock)
						{
						float deltaXAdjuster = 1.0f, deltaYAdjuster = 1.0f;
						if (CameraZoom.Left + deltaXOffset < playArea.position.x)
						{
							deltaXAdjuster -= Mathf.Abs(((CameraZoom.Left + deltaXOffset) - playArea.position.x) / ExtraScreenBuffer);
						}
						else if (CameraZoom.Right + deltaXOffset > playArea.position.x + playArea.width + ExtraScreenBuffer)
						{
							deltaXAdjuster -= Mathf.Abs((playArea.position.x + playArea.width + ExtraScreenBuffer) - CameraZoom.Right);
						}

						if (CameraZoom.Bottom + deltaYOffset < playArea.position.y - ExtraScreenBuffer)
						{
							deltaYAdjuster -= Mathf.Abs((playArea.position.y - ExtraScreenBuffer) - CameraZoom.Bottom);
						}
						else if (CameraZoom.Top + deltaYOffset > playArea.position.y + playArea.height + ExtraScreenBuffer)
						{
							deltaYAdjuster -= Mathf.Abs((playArea.position.y + playArea.height + ExtraScreenBuffer) - CameraZoom.Top);
						}
						deltaXAdjuster = Mathf.Clamp01(deltaXAdjuster);
						deltaYAdjuster = Mathf.Clamp01(deltaYAdjuster);

						deltaXOffset = Mathf.Clamp(deltaXOffset, -5, 5);
						deltaYOffset = Mathf.Clamp(deltaYOffset, -5, 5);



						lastTouchPoint = new Vector3(worldPoint.x + (deltaXOffset * deltaXAdjuster), worldPoint.y + (deltaYOffset * deltaYAdjuster), worldPoint.z);

						CameraZoom.PanCamera(new Vector2(deltaXOffset * deltaXAdjuster, deltaYOffset * deltaYAdjuster));
						}
						else
						{

							// With the table locked, each delta is cut so the camera edges, less
							// the bleed, never pass playArea.
							float CameraTop = CameraZoom.Top - ExtraScreenBleed;
							float CameraBottom = CameraZoom.Bottom + ExtraScreenBleed;
							float CameraLeft = CameraZoom.Left + ExtraScreenBleed;
							float CameraRight = CameraZoom.Right - ExtraScreenBleed;

							if (CameraLeft + deltaXOffset < playArea.position.x)
							{
								deltaXOffset = playArea.position.x - CameraLeft;
							}
							else if (CameraRight + deltaXOffset > playArea.position.x + playArea.width)
							{
								deltaXOffset = (playArea.position.x + playArea.width) - CameraRight;
							}

							if (CameraBottom + deltaYOffset < playArea.position.y)
							{
								deltaYOffset = playArea.position.y - CameraBottom;
							}
							else if (CameraTop + deltaYOffset > playArea.position.y + playArea.height)
							{
								deltaYOffset = (playArea.position.y + playArea.height ) - CameraTop;
							}

							lastTouchPoint = new Vector3(worldPoint.x + (deltaXOffset), worldPoint.y + (deltaYOffset));

							CameraZoom.PanCamera(new Vector2(deltaXOffset, deltaYOffset));

						}
					}
				}
				else
				{
					// With no touch the pan point is cleared and adjustCameraZoom eases the camera
					// back within bounds and zoom limits.
					lastTouchPoint = Vector3.zero;
					adjustCameraZoom();
				}
			}
            // Stored only on frames that ran the whole input block; early returns set it
            // themselves first.
            prevTouchCount = touchCount;
        }
		// The Escape key is polled here each frame rather than through a subscribed handler.
		OnBackButtonPressed();

    }

    #region Hint Logical block
    /**
	 * Enables the hint.
	 **/
    public void TryShowHint() {
        // Does nothing while the preview is on the solved area. With the scroll locked, the player
        // must confirm unlocking unless the global flag allows it. ScrollLockButtonPressed then
        // toggles the lock off.
        if (previewInsetActive)
        {
            return;
        }
        if (CameraZoom.cameraZoomLock) {
            bool zoomOnHintOk = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.ZOOM_ON_HINT_OK).Value;
            if (!zoomOnHintOk) {
                GameObject go = JigsawMenuManager.Instance.PushOverlay("Overlay_YES_NO_TOGGLE_DIALOG");
                YesNoToggleDialogController yesNoToggle = go.GetComponent<YesNoToggleDialogController>();
                yesNoToggle.SetTitleText("Unlock Scroll");
                yesNoToggle.SetBodyText("Using Hint will Unlock Scrolling.\nDo you wish to continue?");
                yesNoToggle.SetToggleText("Don't show me this again.");
                yesNoToggle.ConfirmAction = (showAgain) =>
                {
                    confirmShowHint(showAgain);
                };
            } else {
                ScrollLockButtonPressed();
                ShowHint();
            }
        } else {
            ShowHint();
        }
    }

    /// <summary>
    /// Stores the dialog's toggle in the ZOOM_ON_HINT_OK global before unlocking the scroll and
    /// showing the hint.
    /// </summary>
    void confirmShowHint(bool showWarningAgain) {
        ScrollLockButtonPressed();
        DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.ZOOM_ON_HINT_OK).Value = showWarningAgain;
        ShowHint();
    }

	/**
	 * Shows the hint.
	 **/
    public void ShowHint()
    {
        // Zooms out to MaxCameraDistance over 0.25 seconds and plays the hint sound. If a hint is
        // already showing, its sparkles are removed and its render-queue shifts undone, since the
        // code below applies them again for the next group.
        hideMenu();
        CameraZoom.SetCameraZoom(MaxCameraDistance, 0.25f);
        AnalyticsManager.SendEvent(new PuzzleToolsHint());
        AudioManager.Instance.PlaySoundEffect("PuzzleShowHintSound");

        if (showingHint)
        {
            ParticleSystem[] particles = hintGroup.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; i++)
            {
                Destroy(particles[i].gameObject);
            }
            for (int i = 0; i < puzzleControllerMaterials.Length; i++)
            {
                increaseRenderQueue(puzzleControllerMaterials[i]);
            }
            foreach (PuzzlePiece piece in hintGroup.piecesInGroup)
            {
                decreaseRenderQueue(piece.GetComponent<MeshRenderer>().material, true);
            }
        }
        showingHint = true;

        // An unfinished fade from endHint is stopped and its background and shadow destroyed at
        // once.
        if (EndHintFadeOutCoroutine != null)
        {
            StopCoroutine(EndHintFadeOutCoroutine);
            EndHintFadeOutCoroutine = null;
            Destroy(hintBackground);
            Destroy(hintShadowGroup.gameObject);
        }

        // Gathered on the first hint from every renderer under this object plus the solved area;
        // later hints reuse the array.
        if (puzzleControllerMaterials == null)
        {
            //Grab all Renderers and Material properties for hint shader
            MeshRenderer[] rends = GetComponentsInChildren<MeshRenderer>();
            List<Material> mats = new List<Material>(rends.Length);
            for (int i = 0; i < rends.Length; i++)
            {
                mats.Add(rends[i].material);
            }

            mats.Add(solvedPuzzleArea.GetComponent<MeshRenderer>().material);

            puzzleControllerMaterials = mats.ToArray();
        }
        // The hint backdrop reuses the background's mesh at twice its scale; destroyHint destroys
        // it, so it is rebuilt after each fade.
        if (hintBackground == null)
        {
            hintBackground = Instantiate(Resources.Load<GameObject>("PuzzleHintBackground"));
            hintBackground.transform.SetParent(puzzleBackground.transform.parent);
            MeshRenderer renderer = hintBackground.GetComponent<MeshRenderer>();
            hintBackground.GetComponent<MeshFilter>().mesh = puzzleBackground.GetComponent<MeshFilter>().mesh;
            hintBackground.transform.localScale = new Vector2(2.0f, 2.0f);
        }

        if (hintShadowGroup != null)
        {
            Destroy(hintShadowGroup.gameObject);
            hintShadowGroup = null;
        }

        // The previous hint group is passed so a different group is chosen when possible.
        hintGroup = getPuzzleGroupForHint(hintGroup);
        hintGroup.GroupSelected(false, ++currentSortingOrder);

        // Every collected material drops by 1000 and the hint group's pieces rise by 2000, so they
        // end 1000 above normal and draw over the dimmed scene.
        foreach (Material material in puzzleControllerMaterials)
        {
            decreaseRenderQueue(material);
        }
        foreach (PuzzlePiece piece in hintGroup.piecesInGroup)
        {
            increaseRenderQueue(piece.GetComponent<MeshRenderer>().material, true);
        }

        Texture2D maskTex = null;

        // The shadow is a copy of the hint group turned upright, half transparent and washed out.
        // Each of its pieces gets a shimmer masked by its own cut-out shape. The colliders are
        // removed so detectTouchedGroup never hits the shadow.
        hintShadowGroup = Instantiate(hintGroup);  // hintGroup has been created already at this point.
        hintShadowGroup.transform.SetParent(hintGroup.transform.parent);


        hintShadowGroup.RotateGroupToUp(false);
        ParticleSystem sparkles = Resources.Load<ParticleSystem>("Inside_Shimmer");
        foreach (PuzzlePiece piece in hintShadowGroup.piecesInGroup)
        {

            Material mat = piece.GetComponent<MeshRenderer>().material;
            mat.SetFloat("_WashOut", 1.0f);
            mat.SetFloat("_Alpha", 0.5f);
            decreaseRenderQueue(mat);
            if (maskTex == null)
            {
                maskTex = mat.GetTexture("_MaskTex") as Texture2D;
            }

            //sparkles!
            ParticleSystem mySparkles = Instantiate(sparkles);
            mySparkles.transform.SetParent(piece.transform);
            mySparkles.transform.localPosition = Vector3.zero;
            ParticleSystem.ShapeModule mySparkleShape = mySparkles.shape;
            mySparkleShape.mesh = piece.GetComponent<MeshFilter>().mesh;
            RectTransform mySparkleTransform = mySparkles.GetComponent<RectTransform>();
            mySparkleTransform.sizeDelta = new Vector2(puzzleWidthPerPiece, puzzleHeightPerPiece);
            SpriteMask mySparkleMask = mySparkles.GetComponent<SpriteMask>();
            Rect maskRect = piece.GetTextureMapForPiece(this.MaskMap); //UV
            // The piece's UV rect is converted to pixels of the mask texture before the sprite is
            // cut from it.
            maskRect = new Rect(maskRect.x * maskTex.width, maskRect.y * maskTex.height, maskRect.width * maskTex.width, maskRect.height * maskTex.height);
            float pixelsPerUnit = 1.735f * width;
            Sprite mySparkleSprite = Sprite.Create(maskTex, maskRect, new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, SpriteMeshType.FullRect);
            mySparkleMask.sprite = mySparkleSprite;

            //we don't need to move the mesh since its moved by its parent mesh
            BoxCollider collider = piece.GetComponent<BoxCollider>();
            Destroy(collider);
        }
        


        //sparkles!
        float intensityChange = 1.0f;
        // Sparkles shrink by 0.75 for each whole 50 pieces: 200 pieces give 0.75 to the fourth,
        // about 0.32.
        for (int i = 0; i < NumberOfPieces / 50; i++) intensityChange *= 0.75f;
        ParticleSystem particle = Resources.Load<ParticleSystem>("Emitter");
        foreach (PuzzlePiece piece in hintGroup.piecesInGroup)
        {
            ParticleSystem mySparkles = Instantiate(particle);
            mySparkles.transform.SetParent(piece.transform);
            mySparkles.transform.localPosition = Vector3.zero;

            ParticleSystemRenderer psr = mySparkles.GetComponent<ParticleSystemRenderer>();
            psr.minParticleSize *= intensityChange;
            psr.maxParticleSize *= intensityChange;

            ParticleSystem.MainModule psMain = mySparkles.main;

            psMain.startSpeed = new ParticleSystem.MinMaxCurve(psMain.startSpeed.constantMin * intensityChange, psMain.startSpeed.constantMax * intensityChange);

            ParticleSystem.ShapeModule psShape = mySparkles.shape;
            psShape.radius *= intensityChange;

        }

        // The shadow is placed at the group's solved position, using the same target as
        // checkMatch's inset test shifted by half the group's size in pieces.
        hintShadowGroup.transform.localPosition = new Vector2(hintGroup.XOffset() - (puzzleAreaWidth / 2) + (puzzleWidthPerPiece / 2*(hintGroup.PiecesWide())),
                                                              hintGroup.YOffset() + puzzleHeightPerPiece - (puzzleAreaHeight / 2) - (puzzleHeightPerPiece / 2 * (hintGroup.PiecesHigh())));
    }

	/**
	 * Gets the puzzle group to use for the hint.
	 * @param previousPuzzleGroup the last puzzle groups used by the hint, will be null if this is the first time showing a hint
	 * @return a PuzzleGroup that exists on the game board that contains a different puzzle piece from the others returned from this method
	 **/
    private PuzzleGroup getPuzzleGroupForHint(PuzzleGroup previousPuzzleGroup)
    {
        // Search order: a group with an edge piece, then one with two or more connections to the
        // inset group, then any group connecting to it, then a random unlocked one. The previous
        // group is skipped unless this is the first hint or only two groups remain.
        bool ignorePrevious = puzzleGroups.Count == 2 || previousPuzzleGroup == null;
        // 1. Check to see if we have a group with an edge.
        PuzzleGroup candidate = null;
        for (int i = 0; i < puzzleGroups.Count; i++)
        {
            candidate = puzzleGroups[i];
            if ((candidate == previousPuzzleGroup && !ignorePrevious) || candidate.IsLocked())
            {
                continue;
            }
            if (candidate.HasEdgePiece())
            {
                return candidate;
            }
        }
        // 2. Check if there is a group that has more than one connection with the inset group.
        if (insetGroup != null)
        {
            int connectionCount = 0;
            for (int i = 0; i < puzzleGroups.Count; i++)
            {
                connectionCount = 0;
                candidate = puzzleGroups[i];
                if ((candidate == previousPuzzleGroup && !ignorePrevious) || candidate.IsLocked()) continue;

                foreach (PuzzlePiece piece in candidate.piecesInGroup)
                {
                    foreach (PuzzlePiece innerPiece in insetGroup.piecesInGroup)
                    {
                        if (piece.connections.Contains(innerPiece))
                        {
                            connectionCount++;
                        }
                    }
                }
                if (connectionCount >= 2)
                {
                    return candidate;
                }
            }
            // 3. Otherwise, return a piece attachment to the inset piece.
            for (int i = 0; i < puzzleGroups.Count; i++)
            {
                candidate = puzzleGroups[i];
                if (candidate == previousPuzzleGroup && !ignorePrevious) continue;
                if (candidate.DoesGroupConnect(insetGroup) && !candidate.IsLocked())
                {
                    return candidate;
                }
            }
        }
        // Draws random groups until one is unlocked and, unless previous groups are allowed,
        // different from the last hint.
        do
        {
            candidate = puzzleGroups[UnityEngine.Random.Range(0, puzzleGroups.Count)];
        } while ((candidate != null) && ((!candidate.IsLocked()) && ((candidate != previousPuzzleGroup) || ignorePrevious)) == false);
        return candidate;
    }

    /// <summary>
    /// Hint pieces shift by 2000 and everything else by 1000, which lets the hint group end above
    /// the rest after both shifts.
    /// </summary>
    private void increaseRenderQueue(Material material, bool isHintGroup=false)
    {
        modifyRenderQueue(material, isHintGroup ? 2000 : 1000);
    }

    private void decreaseRenderQueue(Material material, bool isHintGroup=false)
    {
        modifyRenderQueue(material, isHintGroup ? -2000 : -1000);
    }

    private void modifyRenderQueue(Material material, int modification)
    {
        material.renderQueue += modification;
    }

    /// <summary>
    /// Returns at once when no hint is showing, so the queue shifts are never undone twice. It
    /// reverses ShowHint's queue changes, removes the sparkles, then fades and destroys the shadow
    /// and backdrop.
    /// </summary>
    private void endHint()
    {
        if (!showingHint) return;
        showingHint = false;
        foreach (Material material in puzzleControllerMaterials)
        {
            increaseRenderQueue(material);
        }
        foreach (PuzzlePiece piece in hintGroup.piecesInGroup)
        {
            decreaseRenderQueue(piece.GetComponent<MeshRenderer>().material, true);
        }
        if (hintGroup != null)
        {
            ParticleSystem[] particles = hintGroup.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; i++)
            {
                Destroy(particles[i].gameObject);
            }
        }
        EndHintFadeOutCoroutine = StartCoroutine(destroyHint());
    }

    /// <summary>
    /// Fades the shadow and backdrop alpha from 29/30 to 0 over 30 frames, then destroys both and
    /// clears the coroutine handle.
    /// </summary>
    IEnumerator destroyHint()
    {
        List<Material> materialsList = new List<Material>();
        foreach (PuzzlePiece piece in hintShadowGroup.piecesInGroup)
        {
            materialsList.Add(piece.GetComponent<MeshRenderer>().material);
        }
        materialsList.Add(hintBackground.GetComponent<MeshRenderer>().material);
        Material[] materials = materialsList.ToArray();
        int ticks = 30;
        float originalTicks = ticks;
        while (ticks-- > 0)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetFloat("_Alpha", ticks / originalTicks);
            }
            yield return null;
        }
        Destroy(hintBackground);
        Destroy(hintShadowGroup.gameObject);
        EndHintFadeOutCoroutine = null;
    }
    #endregion

    #region auto solving
    /// <summary>
    /// A second call while solving is ignored, and an inactive object only logs because the
    /// coroutine could not start.
    /// </summary>
    public void AutoSolvePuzzle(bool animated)
    {
        if (autoSolving)
        {
            return;
        }

		if (!this.gameObject.activeInHierarchy)
		{
			Journal.LogWarning(this, "GameObject not active AutoSolvePuzzle ");
			return;
		}

        //set our state
        autoSolving = true;

        //start the autosolve coroutine
        StartCoroutine(AutoSolve(animated));
    }

    /// <summary>
    /// Picks a random group other than the inset group, turns it upright and runs checkMatch.
    /// autoSolving and the huge SnapThresholdFactor make every check place a group at once. It
    /// stops when one group remains and an inset group exists, waiting 0.1 seconds per step when
    /// animated.
    /// </summary>
    IEnumerator AutoSolve(bool animated)
    {
        touchesAllowed = false;

        //pick random groups and snap each one into place until all pieces are matched.
        SnapThresholdFactor = 1000;
        while (puzzleGroups.Count > 1 || insetGroup == null)
        {
            int randomGroupIndex = UnityEngine.Random.Range(0, puzzleGroups.Count);
            if (puzzleGroups[randomGroupIndex] == insetGroup)
            {
                continue;
            }

            PuzzleGroup group = puzzleGroups[randomGroupIndex];

            if (group.Rotation() != 0)
            {
                group.RotateGroupToUp();
            }
            checkMatch(group);

            if (animated)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            { 
                yield return null;
            }
        }
    }
    #endregion

    #region ILazyLayoutControllerProtocol implementation

    /// <summary>
    /// Slides the open menu again after a rotation with the touch state left unchanged.
    /// </summary>
    public void OrientationChangedFromRotation()
    {
        if (isMenuOpened)
        {
            showMenu(false);
        }
    }

    /// <summary>
    /// Portrait multiplies the limit by 1.33 and landscape divides it back, so 150 becomes 199.5
    /// and returns to 150.
    /// </summary>
    public void EarlyOrientationChangedFromRotation()
    {
        if (LazyLayoutController.IsPortrait())
        {
            MaxCameraDistance = MaxCameraDistance * 1.33f;
            CameraZoom.SetMaxCameraZoom(MaxCameraDistance);
        }
        else
        {
            MaxCameraDistance = MaxCameraDistance / 1.33f;
            CameraZoom.SetMaxCameraZoom(MaxCameraDistance);
        }
    }
    #endregion

    #region UI Interactions
    /// <summary>
    /// Captures an image of the finished puzzle with its piece count and hands it to the sharing
    /// manager with a store link and message.
    /// </summary>
    public void OnButtonShare()
	{
        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
        AnalyticsManager.SendEvent(new PuzzleShareClickedEvent(thisPuzzle, JigsawAnalytics.ShareLocation.PuzzleComplete));

        string url = "https://play.google.com/store/apps/details?id=com.example.jigsawpuzzle";
        PuzzleImageCaptureController.DoCapture(
            FullPuzzleImage.texture,
            NumberOfPieces,
            (Texture2D captureTexture) =>
            {
                SocialSharingManager.Share(captureTexture, string.Empty, string.Empty, url + "\nCheck out the puzzle I just completed with Jigsaw Puzzle!");
            });
    }
    #endregion

    #region BACK KEY INTERACTION
    /// <summary>
    /// Subscribes the back button handler.
    /// </summary>
    public void SubscribeBackButtonHandler()
    {
    }
    /// <summary>
    /// Unsubscribes the back button handler.
    /// </summary>
    public void UnsubscribeBackButtonHandler()
    {
    }

    /// <summary>
    /// Called when the back button handler is notified that the back button was pressed.
    /// </summary>
    public void OnBackButtonPressed()
    {
        // Called from Update every frame. A completed puzzle leaves at once; otherwise a
        // confirmation dialog opens.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
            if (puzzleCompleted)
            {
                GoToMainMenu();
            }
            else
            {
                confirmBackButton();
            }
        }

        
    }
    void confirmBackButton()
    {
        // The Yes action is confirmBackButtonYesAction; declining only closes the dialog.
        GameObject go = JigsawMenuManager.Instance.PushOverlay("Overlay_YES_NO_DIALOG");
        YesNoDialogController yesNo = go.GetComponent<YesNoDialogController>();
        yesNo.SetTitleText("Exit Puzzle");
        yesNo.SetBodyText(string.Format("Would you like to return to the main menu?"));
        yesNo.ConfirmAction = confirmBackButtonYesAction;
    }
    void confirmBackButtonYesAction()
    {
        // While paused, Yes resumes the game instead of leaving.
        if (isPaused)
        {
            ResumeTimerButtonPressed();
        }
        else
        {
            GoToMainMenu();
        }
    }

    /// <summary>
    /// Sent When the back button is pressed. Navigates back to the main screen.
    /// </summary>
    public void GoToMainMenu()
    {   
        // Shows the loading screen and logs the quit once; repeated calls return early because of
        // the guard.
        if (goingToMainMenu)
        {
            return;
        }
        goingToMainMenu = true;

        JigsawMenuManager.Instance.ShowLoading(true);
        AudioManager.Instance.PlaySoundEffect("GenericButtonForward");
        AnalyticsManager.SendEvent(new PuzzleQuitEvent(thisPuzzle));

        StartCoroutine(LoadMainMenuAsync(false));
    }

    /// <summary>
    /// Goes to puzzle details from the end game overlay during a recommendation cross promo
    /// </summary>
    public void GoToPuzzleDetails(PuzzlePack pack, bool isMarquee)
    {
        // The analytics location starts as a paid placement and is replaced according to the
        // puzzle's type. It is pushed onto the store path before the main scene loads with panel
        // override on.
        if (goingToMainMenu)
        {
            return;
        }

        CurrentPuzzleData.StorePreviewPuzzlePack = pack;

        JigsawAnalytics.LocationNames location = JigsawAnalytics.LocationNames.EndGamePaidRecommendedPack;
        if (isMarquee)
        {
            location = JigsawAnalytics.LocationNames.EndGamePaidMarquee;
        }

        if (thisPuzzle != null)
        {
            switch (thisPuzzle.GetPuzzleType())
            {
                case PuzzleType.Custom:
                    {
                        if (isMarquee)
                        {
                            location = JigsawAnalytics.LocationNames.EndGameCustomMarquee;
                        }
                        else
                        {
                            location = JigsawAnalytics.LocationNames.EndGameCustomRecommendedPack;
                        }
                        break;
                    }

                case PuzzleType.DailyFree:
                    {
                        if (isMarquee)
                        {
                            location = JigsawAnalytics.LocationNames.EndGameDailyMarquee;
                        }
                        else
                        {
                            location = JigsawAnalytics.LocationNames.EndGameDailyRecommendedPack;
                        }
                        break;
                    }

                case PuzzleType.EmbeddedFree:
                    {
                        if (isMarquee)
                        {
                            location = JigsawAnalytics.LocationNames.EndGameFreeMarquee;
                        }
                        else
                        {
                            location = JigsawAnalytics.LocationNames.EndGameFreeRecommendedPack;
                        }
                        break;
                    }
            }
        }

        StoreManager.StoreEntryPath.PushLocation(new LocationNode(location, CurrentPuzzleData.StorePreviewPuzzlePack.DisplayName, CurrentPuzzleData.StorePreviewPuzzlePack.ID), true);

        goingToMainMenu = true;

        StartCoroutine(LoadMainMenuAsync(true));
    }

    /// <summary>
    /// Coroutine to transition from the puzzle to the main  menu scene.
    /// </summary>
    private IEnumerator LoadMainMenuAsync(bool overridePanels)
    {
        // Touches are turned off and the override flag written before yielding. Loading the main
        // scene in Single mode unloads this one, which runs OnDisable and its forced save.
        touchesAllowed = false;

        AsyncOperation op = SceneManager.LoadSceneAsync(JigsawConstants.Scenes.GAME, LoadSceneMode.Single);
        op.allowSceneActivation = true;
        DataVar<bool> overridePanelPush = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.OVERRIDE_PANEL);
        overridePanelPush.Value = overridePanels;

        yield return op;
    }
    #endregion END BACK KEY INTERACTIVE
}
