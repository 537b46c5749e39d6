/*
 * Drives a paging image scroller over the puzzles of a pack and acts as the EnhancedScroller's
 * data delegate. When a pack is set and isFPOD is false, data index 0 and every index past
 * pack.Count are empty spacer cells, so Puzzles[i] sits at data index i + 1. In isFPOD mode there
 * is a single cell showing CurrentPuzzleData.CurrentSelectedPuzzle. Arrow taps, touch begin and
 * end events, and scroll-stop callbacks all update currentIndex, fire PuzzleIndexChangedDelegate
 * and tween the scroller. Preview images are requested from imageCache as cells are built and are
 * released together in OnDisable.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using PrideDex.LazyLayout;
using UnityEngine;
using UnityEngine.UI;

public abstract class ImageScrollOverlayController : OverlayController, IEnhancedScrollerDelegate, ILazyLayoutControllerProtocol
{
    protected delegate void CurrentPuzzleIndexChanged();
    /// <summary>
    /// Invoked after currentIndex changes through ScrollLeft, ScrollRight or a flick; when it is
    /// null, nothing is notified.
    /// </summary>
    protected CurrentPuzzleIndexChanged PuzzleIndexChangedDelegate;

    public EnhancedScroller ScrollView;

    public ScrollViewTouchController scrollViewTouchController;

    public Button LeftArrowButton;

    public Button RightArrowButton;

    public ImageScrollOverlayEnhancedScrollerCellView CellView;
    /// <summary>
    /// Holds the most recently enabled controller; enabling a different one destroys the previous
    /// component.
    /// </summary>
    public static ImageScrollOverlayController Instance;
    protected PuzzlePack pack;
    protected ImageCache imageCache;
    /// <summary>
    /// Number of touches currently down on the scroll view. Only the first touch down and the last
    /// touch up take any action.
    /// </summary>
    protected int touchCount;
    /// <summary>
    /// Zero-based puzzle position that the arrows and flick snapping step from; updateButtonStates
    /// compares it with 0 and pack.Count - 1.
    /// </summary>
    protected int currentIndex;
    /// <summary>
    /// When true, the scroller shows one cell with the currently selected puzzle and is forced to a
    /// square aspect on enable.
    /// </summary>
    protected bool isFPOD;
    protected abstract void UpdateForRotation();

    protected ImageScrollOverlayController() { }

    /// <summary>
    /// Keeps a cache handle together with its callback so that the exact pair can be handed back to
    /// DerefImage.
    /// </summary>
    protected struct imageCacheUse
    {
        public ImageCacheInfo ici;
        public Action<Texture2D> action;
    }
    /// <summary>
    /// Filled by GetCellView and emptied in OnDisable. It gains one entry for every cell that is
    /// built, including recycled cell views.
    /// </summary>
    protected List<imageCacheUse> activeCacheUse = new List<imageCacheUse>();

    protected override void OnEnable()
    {
        base.OnEnable();

        if (Instance != null && Instance != this)
        {
            Destroy(Instance);
        }

        Instance = this;

        if (ScrollView != null)
        {
            // Becoming the Delegate makes the scroller ask this class for the cell count, cell
            // sizes and cell views.
            ScrollView.Delegate = this;
            // Plain assignment replaces any earlier handler, so only ScrollerScrolled hears
            // scroll-state changes until OnDisable clears it.
            ScrollView.scrollerScrollingChanged = new ScrollerScrollingChangedDelegate(ScrollerScrolled);

            if (isFPOD)
            {
                // The AspectFitter is expected on the scroller; a ratio of 1 makes the single cell
                // square.
                var aspectFitter = ScrollView.GetComponent<AspectFitter>();
                aspectFitter.AspectRatio = 1.0f;
                aspectFitter.ForceUpdateApsectRatio();
            }
        }

        if (scrollViewTouchController != null)
        {
            // Mirrored by the removals in OnDisable so that enable and disable cycles do not stack
            // handlers.
            scrollViewTouchController.TouchesBegan += touchBegan;
            scrollViewTouchController.TouchesEnded += touchEnded;
        }

        // Paired with RemoveListener in OnDisable.
        LazyLayoutController.Instance.AddListener(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (ScrollView != null)
        {
            ScrollView.scrollerScrollingChanged = null;
        }

        if (scrollViewTouchController != null)
        {
            scrollViewTouchController.TouchesBegan -= touchBegan;
            scrollViewTouchController.TouchesEnded -= touchEnded;
        }

        LazyLayoutController.Instance.RemoveListener(this);

        // Entries are dereferenced and the list cleared, so a later disable releases only the
        // requests made since the next enable.
        foreach (var cacheUse in activeCacheUse)
        {
            imageCache.DerefImage(cacheUse.ici, cacheUse.action);
        }
        activeCacheUse.Clear();
    }

    /// <summary>
    /// Reads pack.Count, so pack must be set. For a pack of 5, index 0 disables Left, index 4
    /// disables Right, and indices 1 to 3 enable both.
    /// </summary>
    protected void updateButtonStates()
    {
        if (currentIndex == 0)
        {
            LeftArrowButton.interactable = false;
        }
        else
        {
            LeftArrowButton.interactable = true;
        }

        if (currentIndex == pack.Count - 1)
        {
            RightArrowButton.interactable = false;
        }
        else
        {
            RightArrowButton.interactable = true;
        }
    }

    protected void ScrollerScrolled(EnhancedScroller scroller, bool scrolling)
    {
        // The buttons are refreshed only when scrolling stops, so they match the page the scroller
        // settled on.
        if (scrolling) return;

        updateButtonStates();
    }

    public void ScrollLeft()
    {
        if (ScrollView == null)
            return;

        // At index 0 the index stays 0, but the delegate still fires and the scroller still jumps.
        var newIndex = Mathf.Max(0, currentIndex - 1);

        currentIndex = newIndex;
        if (PuzzleIndexChangedDelegate != null)
        {
            PuzzleIndexChangedDelegate();
        }

        // Updates Left at once, before the tween starts; updateButtonStates below then sets both
        // buttons from currentIndex.
        LeftArrowButton.interactable = newIndex != 0;

        // Cancelling first ensures that only one jump tween runs at a time.
        if (ScrollView.IsTweening)
            ScrollView.CancelJumpToAnimation();

        ScrollView.JumpToDataIndex(newIndex, 0f, 0f, false, EnhancedScroller.TweenType.linear, JigsawConstants.OVERLAY_IMAGE_SELECT_SCROLL_SPEED, null);
        updateButtonStates();
    }

    public void ScrollRight()
    {
        if (ScrollView == null)
            return;

        var numberOfCells = GetNumberOfCells(ScrollView);

        // The upper clamp is the cell count, which includes the spacer cells: a pack of 5 gives 7.
        var newIndex = Mathf.Min(currentIndex + 1, numberOfCells);

        currentIndex = newIndex;
        if (PuzzleIndexChangedDelegate != null)
        {
            PuzzleIndexChangedDelegate();
        }

        RightArrowButton.interactable = newIndex != numberOfCells;

        if (ScrollView.IsTweening)
            ScrollView.CancelJumpToAnimation();

        ScrollView.JumpToDataIndex(newIndex, 0f, 0f, false, EnhancedScroller.TweenType.linear, JigsawConstants.OVERLAY_IMAGE_SELECT_SCROLL_SPEED, null);
        updateButtonStates();
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        // If the pack has not been initialized, to stop centeringOnStart problems with the EnhancedScroller
        if (pack == null || isFPOD)
        {
            // Without a pack, or in isFPOD mode, the scroller has exactly one cell.
            return 1;
        }

        // Adds one leading and one trailing spacer: with 5 puzzles there are 7 cells, and data
        // indices 0 and 6 are empty.
        return pack.Count + 2;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Each cell is as large as the scroller's own rect height, so exactly one page fills the
        // view.
        var rectTransform = scroller.GetComponent<RectTransform>();
        return rectTransform.rect.height;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // Takes a pooled view of the CellView prefab from the scroller, which may be one that
        // previously showed another puzzle.
        var cellView = (ImageScrollOverlayEnhancedScrollerCellView)scroller.GetCellView(CellView);
        var renderImage = cellView.GetComponent<RawImage>();

        if (!isFPOD)
        {
            // Spacer cells hide their image and return without making a cache request. For
            // example, with 5 puzzles, indices 0 and 6 are hidden.
            if (dataIndex == 0 || dataIndex > pack.Count)
            {
                renderImage.texture = null;
                renderImage.enabled = false;
                return cellView;
            }
        }
        renderImage.enabled = true;

        // This is the isFPOD choice; it is also the fallback when pack or its Puzzles list is
        // null.
        Puzzle puzzle = CurrentPuzzleData.CurrentSelectedPuzzle;
        if (pack != null && pack.Puzzles != null && !isFPOD)
        {
            // Subtracting one skips the leading spacer: data index 1 shows Puzzles[0].
            puzzle = pack.Puzzles[dataIndex - 1];
        }
        cellView.SetPuzzle(puzzle);

        cellView.name = string.Format("Container{0}-{1}", cellIndex, puzzle.Name);
        {
            var cacheUse = new imageCacheUse();
            // A recycled page ignores the late image of the puzzle it showed before.
            cacheUse.action = tex => { if (cellView.Puzzle == puzzle) cellView.SetImage(tex); };
            // The request is recorded so that OnDisable can dereference it with the same callback.
            cacheUse.ici = imageCache.GetPuzzlePreviewImage(puzzle, pack, false, cacheUse.action);
            activeCacheUse.Add(cacheUse);
        }
        return cellView;
    }

    protected int getCurrentIndex()
    {
        if (ScrollView == null)
        {
            return 0;
        }

        // Rounds to the nearest page: a ScrollPosition of 260 with a cellSize of 100 gives 2.6,
        // which rounds to 3.
        return Mathf.RoundToInt(ScrollView.ScrollPosition / ScrollView.cellSize);
    }

    protected void touchBegan()
    {
        // The first finger down stops any running jump and samples the page under the view, so a
        // drag starts from a settled index.
        if (touchCount++ == 0)
        {
            ScrollView.CancelJumpToAnimation();
            currentIndex = getCurrentIndex();
        }
    }

    protected void touchEnded()
    {
        // Acts only when the last finger lifts and no jump is already tweening.
        if (--touchCount == 0)
        {
            if (!ScrollView.IsTweening)
            {
                // A flick faster than snapVelocityThreshold moves one page against the sign of the
                // velocity: a positive x velocity steps back by one.
                if (ScrollView.Velocity.magnitude > ScrollView.snapVelocityThreshold)
                {
                    var indexOffset = ScrollView.Velocity.x > 0 ? -1 : 1;

                    // At the first or last puzzle a flick toward the edge returns without any jump
                    // being started.
                    if ((indexOffset > 0 && currentIndex == pack.Count - 1) || (indexOffset < 0 && currentIndex == 0))
                    {
                        return;
                    }

                    currentIndex += indexOffset;
                    if (PuzzleIndexChangedDelegate != null)
                    {
                        PuzzleIndexChangedDelegate();
                    }

                    // Passing updateButtonStates as the completion callback refreshes the arrows
                    // once the tween ends.
                    ScrollView.JumpToDataIndex(currentIndex, 0f, 0f, false, EnhancedScroller.TweenType.linear, JigsawConstants.OVERLAY_IMAGE_SELECT_SCROLL_SPEED, updateButtonStates);
                }
                else
                {
                    // A slow release snaps to the nearest page.
                    ScrollView.JumpToDataIndex(getCurrentIndex(), 0f, 0f, false, EnhancedScroller.TweenType.linear, JigsawConstants.OVERLAY_IMAGE_SELECT_SCROLL_SPEED, updateButtonStates);
                }
            }
        }
    }

    public void OrientationChangedFromRotation()
    {
        // Forwards orientation changes to the subclass.
        UpdateForRotation();
    }
}
