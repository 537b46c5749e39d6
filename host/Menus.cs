/*
 * Builds the menus' panels, overlays, rows and cells in code and registers each builder with
 * StandIn under a name. Containers get their cell and row prefabs through Resources.Load on the
 * same paths they are registered under, so a registration path and its load path must stay equal.
 * Most layout goes through a few helpers. Child parents new objects. Sized sets sizeDelta, adding
 * a RectTransform if none. Panel and Overlay size a 768x1024 screen. Scroller stretches an
 * EnhancedScroller over its parent. NavigationButton and ImageButton wire buttons. GridRow
 * registers and loads a row prefab in one step.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The menus' prefabs: the main menu's rows and tiles, the pack tile, See-All with its sort popup, the
// played-puzzle lists, a pack's puzzle grid and the new-game overlay, with the inspector values and
// button calls the code relies on.
public static partial class GameHost
{
    /// <summary>
    /// Public so the other builders and push calls use exactly the registered names.
    /// </summary>
    public const string SeeAllPanel = "Panel_SEE_ALL";
    public const string InProgressPanel = "Panel_PUZZLES_IN_PROGRESS";
    public const string CompletedPanel = "Panel_COMPLETED_PUZZLES";
    public const string SelectImagePanel = "Panel_SELECT_IMAGE";
    public const string NewGameOverlay = "Overlay_NEW_GAME";
    public const string SortOverlay = "Overlay_SORT";

    /// <summary>
    /// One path for both registering and loading the pack tile; PackCell loads it for every row and
    /// grid that shows packs.
    /// </summary>
    const string PackCellPrefab = "Menus/PuzzlePackCell";
    /// <summary>
    /// The pack tile's width. Tiles are PackCellWidth / 0.7538462 tall, about 265.3 for 200, and
    /// the pack rows use this width as their scroller cell size.
    /// </summary>
    const float PackCellWidth = 200f;

    /// <summary>
    /// The row lambdas call PackCell only when they run, not while registering, so the pack cell's
    /// registration just above is already there by then.
    /// </summary>
    static partial void RegisterMenus()
    {
        StandIn.RegisterPrefab(PackCellPrefab, BuildPuzzlePackCell);
        // Marquee cells are 768 wide, the full row, and the null destination means no see-all
        // button.
        StandIn.RegisterPrefab("Menus/MarqueeRow", go => BuildRow<MainMenuMarqeeCellContainer>(go, 300f, 768f, Resources.Load<StoreMarqueeCell>(StoreMarqueeCell), null));
        // The free and my-puzzles rows lead to See-All and the recommended row to the store. All
        // three are 300 tall with 200-wide pack tiles.
        StandIn.RegisterPrefab("Menus/FreeRow", go => BuildRow<MainMenuFreeCellContainer>(go, 300f, PackCellWidth, PackCell(), NavigationHelper.NavigationDestination.SeeAll));
        StandIn.RegisterPrefab("Menus/MyPuzzlesRow", go => BuildRow<MainMenuMyPuzzlesCellContainer>(go, 300f, PackCellWidth, PackCell(), NavigationHelper.NavigationDestination.SeeAll));
        StandIn.RegisterPrefab("Menus/RecommendedRow", go => BuildRow<MainMenuRecommendedContainer>(go, 300f, PackCellWidth, PackCell(), NavigationHelper.NavigationDestination.Store));
        StandIn.RegisterPrefab(SeeAllPanel, BuildSeeAll);
        StandIn.RegisterPrefab(SortOverlay, BuildSortOverlay);
        // One builder serves two panels that differ only in the played-puzzle type they are given.
        StandIn.RegisterPrefab(InProgressPanel, go => BuildPlayedPuzzles(go, PlayedPuzzlesDisplayController.PlayedPuzzleType.InProgress));
        StandIn.RegisterPrefab(CompletedPanel, go => BuildPlayedPuzzles(go, PlayedPuzzlesDisplayController.PlayedPuzzleType.Completed));
        StandIn.RegisterPrefab("PuzzleCell", BuildPuzzleCell);
        StandIn.RegisterPrefab(SelectImagePanel, BuildSelectImage);
        StandIn.RegisterPrefab(NewGameOverlay, BuildNewGame);
        StandIn.RegisterPrefab("Menus/NewGamePuzzleImageCell", BuildNewGamePuzzleCell);
        StandIn.RegisterPrefab("Menus/PlayedPuzzleCell", BuildPlayedPuzzleCell);
        StandIn.RegisterPrefab("Menus/SortCell", BuildSortCell);
    }

    static PuzzlePackCell PackCell()
    {
        // Loaded on every call; nothing is cached here.
        return Resources.Load<PuzzlePackCell>(PackCellPrefab);
    }

    // The menu's own pieces around the rows MainMenu builds: navigation buttons with the daily and
    // in-progress tiles, the gallery, the footer, and the row prefabs.
    static void BuildMainMenuRows(MainMenu menu)
    {
        // Needs the scrollContent that BuildMainMenu set, so RegisterCustom runs BuildMainMenu
        // before this.
        GameObject content = menu.scrollContent.gameObject;
        // These are the row paths that RegisterMenus registers.
        menu.marqueePrefab = Resources.Load<MainMenuMarqeeCellContainer>("Menus/MarqueeRow");
        menu.freePuzzlesPrefab = Resources.Load<MainMenuFreeCellContainer>("Menus/FreeRow");
        menu.myPuzzlesPrefab = Resources.Load<MainMenuMyPuzzlesCellContainer>("Menus/MyPuzzlesRow");
        menu.recommendedPuzzlesPrefab = Resources.Load<MainMenuRecommendedContainer>("Menus/RecommendedRow");

        // Fixed heights in the 768-wide layout: navigation 300, dividers 10, gallery 120, footers
        // 100.
        menu.MainNavigationButtons = Sized(Child(content, "NavigationButtons"), 768f, 300f);
        menu.NavigationDivider = Sized(Child(content, "Divider"), 768f, 10f);
        menu.MyGallery = Sized(Child(content, "MyGallery"), 768f, 120f);
        // The gallery block is itself a button that navigates to completed puzzles.
        NavigationButton(menu.MyGallery, NavigationHelper.NavigationDestination.CompletedPuzzles);
        menu.MyGalleryDivider = Sized(Child(content, "GalleryDivider"), 768f, 10f);
        menu.Footers = Sized(Child(content, "Footers"), 768f, 100f);

        GameObject daily = Child(menu.MainNavigationButtons, "DailyFreePuzzle");
        DailyFreePuzzleCell dailyCell = daily.AddComponent<DailyFreePuzzleCell>();
        dailyCell.NoNetwork = Child(daily, "NoNetwork");
        dailyCell.LoadingIndicator = Child(daily, "LoadingIndicator");
        dailyCell.DailyPuzzleImage = Child(daily, "Image").AddComponent<RawImage>();
        // The helper holds the NewGame destination, but no listener calls NavigateToDestination;
        // the click only runs PuzzleSelected.
        daily.AddComponent<NavigationHelper>().Destination = NavigationHelper.NavigationDestination.NewGame;
        daily.AddComponent<Button>().onClick.AddListener(dailyCell.PuzzleSelected);
        menu.DailyFreePuzzleCell = dailyCell;

        GameObject inProgress = Child(menu.MainNavigationButtons, "PuzzlesInProgress");
        PuzzlesInProgressMainMenuCell inProgressCell = inProgress.AddComponent<PuzzlesInProgressMainMenuCell>();
        inProgressCell.PuzzlesInProgressText = Child(inProgress, "Text").AddComponent<TextMeshProUGUI>();
        Child(inProgress, "Image").AddComponent<RawImage>();
        // NavigationButton puts the Button and helper on the tile itself, so a click navigates to
        // the in-progress list.
        NavigationButton(inProgress, NavigationHelper.NavigationDestination.PuzzlesInProgress);
        menu.PuzzlesInProgressMainMenuCell = inProgressCell;
    }

    // A pack tile (of an owned pack unless the row says otherwise): image, select button (a plain
    // pack opens its puzzles), delete button, progress and the generic faces.
    static void BuildPuzzlePackCell(GameObject go)
    {
        // 200 wide and 200 / 0.7538462 ≈ 265.3 tall.
        Sized(go, PackCellWidth, PackCellWidth / 0.7538462f);
        go.AddComponent<LayoutElement>();
        PuzzlePackCell cell = go.AddComponent<PuzzlePackCell>();
        cell.cellIdentifier = "PackCell";
        cell.IsOwnedOrEmbedded = true;
        cell.DownloadImage = Child(go, "Image").AddComponent<RawImage>();
        GameObject select = Child(go, "SelectButton");
        select.AddComponent<Image>();
        cell.SelectButton = select.AddComponent<Button>();
        cell.NavHelper = select.AddComponent<NavigationHelper>();
        // The helper holds SamplePack, but the button's only listener is PackSelected; nothing
        // here calls NavigateToDestination on click.
        cell.NavHelper.Destination = NavigationHelper.NavigationDestination.SamplePack;
        cell.SelectButton.onClick.AddListener(cell.PackSelected);
        cell.DeleteButton = Child(go, "DeleteButton").AddComponent<Button>();
        cell.DeleteButton.onClick.AddListener(cell.DeletePack);
        cell.progressText = Child(Child(go, "Progress"), "Text").AddComponent<TextMeshProUGUI>();
        cell.DeletionAnimator = Child(go, "Deletion").AddComponent<Animator>();
        cell.TagController = StoreTag(go);
        GameObject generic = Child(go, "Generic");
        cell.GenericCell = generic.AddComponent<GenericCell>();
        // One empty child per generic face, named by the enum's ToString: "Store", "Upgrade",
        // "CreateYourOwn".
        foreach (PuzzlesCellType face in new[] { PuzzlesCellType.Store, PuzzlesCellType.Upgrade, PuzzlesCellType.CreateYourOwn })
        {
            Child(generic, face.ToString());
        }
    }

    // A horizontal row of the main menu; its "see all" button tells the row, then navigates.
    static void BuildRow<T>(GameObject go, float height, float cellSize, EnhancedScrollerCellView cellPrefab, NavigationHelper.NavigationDestination? seeAll) where T : PackCellScrollContainer
    {
        // Every row spans the 768 width. cellSize is the horizontal scroller's cell size: 768 for
        // the marquee, 200 for pack rows.
        Sized(go, 768f, height);
        go.AddComponent<LayoutElement>();
        T row = go.AddComponent<T>();
        row.CellPrefab = cellPrefab;
        row.TitleLabel = Child(go, "Title").AddComponent<TextMeshProUGUI>();
        row.ScrollerView = Scroller(Child(go, "Scroller"), EnhancedScroller.ScrollDirectionEnum.Horizontal);
        row.ScrollerView.cellSize = cellSize;
        // A null destination means the row gets no see-all button at all.
        if (seeAll != null)
        {
            GameObject button = Child(go, "SeeAllButton");
            Button seeAllButton = button.AddComponent<Button>();
            // Listeners run in the order they were added, so the row's OpenSeeAllView runs before
            // navigation. ResetStoreEntryPath is set on this helper.
            seeAllButton.onClick.AddListener(row.OpenSeeAllView);
            NavigationHelper nav = button.AddComponent<NavigationHelper>();
            nav.Destination = seeAll.Value;
            nav.ResetStoreEntryPath = true;
            seeAllButton.onClick.AddListener(nav.NavigateToDestination);
        }
    }

    static void BuildSeeAll(GameObject go)
    {
        Panel(go);
        SeeAllController seeAll = go.AddComponent<SeeAllController>();
        seeAll.ScrollView = Scroller(Child(go, "ScrollView"), EnhancedScroller.ScrollDirectionEnum.Vertical);
        // Each See-All row gets the pack tile as its cell prefab; the wiring lambda runs when the
        // row is built, not now.
        seeAll.cellContainerPrefab = GridRow<SeeAllPuzzlePackCellContainer>("Menus/SeeAllRow", row => row.puzzlePackPrefab = PackCell());
        seeAll.sortText = Child(go, "SortText").AddComponent<TextMeshProUGUI>();
        seeAll.titleText = Child(go, "Title").AddComponent<TextMeshProUGUI>();
        seeAll.RestoreButton = Child(go, "RestoreButton").AddComponent<Button>();
        seeAll.RestoreButton.onClick.AddListener(seeAll.OnRestore);
        SortButton(go, seeAll);
        // The toggle's new bool goes straight to OnSetDeleteMode as a dynamic argument.
        Toggle manage = Child(go, "ManageToggle").AddComponent<Toggle>();
        manage.onValueChanged.AddListener(seeAll.OnSetDeleteMode);
        NavigationButton(Child(go, "BackButton"), NavigationHelper.NavigationDestination.PopPanel);
    }

    static void BuildPlayedPuzzles(GameObject go, PlayedPuzzlesDisplayController.PlayedPuzzleType type)
    {
        Panel(go);
        PlayedPuzzlesDisplayController played = go.AddComponent<PlayedPuzzlesDisplayController>();
        played.PlayedPuzzleDisplayType = type;
        played.ScrollView = Scroller(Child(go, "ScrollView"), EnhancedScroller.ScrollDirectionEnum.Vertical);
        // Registered with the base cell view type and no wiring. The played tiles themselves come
        // from completedPuzzleContainer.
        played.playedPuzzleScrollerCell = GridRow<EnhancedScrollerCellView>("Menus/PlayedRow", null);
        // Loaded from the path RegisterMenus registers BuildPlayedPuzzleCell under.
        played.completedPuzzleContainer = Resources.Load<PlayedPuzzleCell>("Menus/PlayedPuzzleCell");
        played.sortText = Child(go, "SortText").AddComponent<TextMeshProUGUI>();
        played.titleText = Child(go, "Title").AddComponent<TextMeshProUGUI>();
        SortButton(go, played);
        Child(go, "ManageButton").AddComponent<Button>().onClick.AddListener(played.ManageButtonPressed);
        Child(go, "DoneButton").AddComponent<Button>().onClick.AddListener(played.DoneButtonPressed);
        played.DeleteAllButton = Child(go, "DeleteAllButton").AddComponent<Button>();
        played.DeleteAllButton.onClick.AddListener(played.DeleteAllButtonPressed);

        // Each prompt is built with yes and no buttons wired to confirm and cancel, then hidden.
        played.DeleteAllPrompt = Child(go, "DeleteAllPrompt");
        Child(played.DeleteAllPrompt, "YesButton").AddComponent<Button>().onClick.AddListener(played.DeleteAllConfirmButtonPressed);
        Child(played.DeleteAllPrompt, "NoButton").AddComponent<Button>().onClick.AddListener(played.DeleteAllCancelButtonPressed);
        played.DeleteAllPrompt.SetActive(false);

        played.DeletePlayedPuzzlePrompt = Child(go, "DeletePrompt");
        Child(played.DeletePlayedPuzzlePrompt, "TXT_DELETE_SAVED").AddComponent<TextMeshProUGUI>();
        Child(played.DeletePlayedPuzzlePrompt, "YesButton").AddComponent<Button>().onClick.AddListener(played.DeletePuzzleRecordConfirmButtonPressed);
        Child(played.DeletePlayedPuzzlePrompt, "NoButton").AddComponent<Button>().onClick.AddListener(played.DeletePuzzleRecordCancelButtonPressed);
        played.DeletePlayedPuzzlePrompt.SetActive(false);
        NavigationButton(Child(go, "BackButton"), NavigationHelper.NavigationDestination.PopPanel);
    }

    static void BuildPlayedPuzzleCell(GameObject cellObject)
    {
        // The same 200 by about 265.3 size as a pack tile.
        Sized(cellObject, PackCellWidth, PackCellWidth / 0.7538462f);
        cellObject.AddComponent<LayoutElement>();
        PlayedPuzzleCell cell = cellObject.AddComponent<PlayedPuzzleCell>();
        cell.DownloadImage = Child(cellObject, "Image").AddComponent<RawImage>();
        // Select calls PuzzleSelected and delete calls DeleteSelected. This cell has no navigation
        // helper.
        Child(cellObject, "SelectButton").AddComponent<Button>().onClick.AddListener(cell.PuzzleSelected);
        cell.DeleteButton = Child(cellObject, "DeleteButton").AddComponent<Button>();
        cell.DeleteButton.onClick.AddListener(cell.DeleteSelected);
    }

    // The sort popup: one SortCell per option under CellParent.
    static void BuildSortOverlay(GameObject go)
    {
        Overlay(go);
        SortPackController sort = go.AddComponent<SortPackController>();
        // Overlay's Sized gave the root a RectTransform first, so Child gives the popup one;
        // without it, GetComponent would find none.
        sort.BGPopup = Child(go, "Popup").GetComponent<RectTransform>();
        // Sort cells go directly under the popup rect.
        sort.CellParent = sort.BGPopup;
        sort.CellPrefab = Resources.Load<SortCell>("Menus/SortCell");
    }

    static void BuildSortCell(GameObject go)
    {
        // A 400x100 row. The whole cell is the button, and selecting it calls OnSelected.
        Sized(go, 400f, 100f);
        go.AddComponent<LayoutElement>();
        SortCell cell = go.AddComponent<SortCell>();
        cell.titleText = Child(go, "Text").AddComponent<TextMeshProUGUI>();
        cell.Selected = Child(go, "Selected");
        go.AddComponent<Button>().onClick.AddListener(cell.OnSelected);
    }

    // A pack's puzzle grid: rows of puzzle cells, the store slot, and the featured packs row.
    static void BuildSelectImage(GameObject go)
    {
        Panel(go);
        SelectImagePanelController select = go.AddComponent<SelectImagePanelController>();
        select.ScrollView = Scroller(Child(go, "ScrollView"), EnhancedScroller.ScrollDirectionEnum.Vertical);
        select.HeaderPackName = Child(go, "Header").AddComponent<TextMeshProUGUI>();
        select.puzzleCellContainer = GridRow<PuzzleCellContainer>("Menus/PuzzleRow", null);
        // Unlike the other grid rows, the featured row holds its own horizontal scroller of pack
        // tiles.
        select.featuredCellContainer = GridRow<FeaturedPuzzlePackCellContainer>("Menus/FeaturedRow", row =>
        {
            row.CellPrefab = PackCell();
            row.scroller = Scroller(Child(row.gameObject, "Scroller"), EnhancedScroller.ScrollDirectionEnum.Horizontal);
        });
        // NavigationButton returns the Button, so the store button is kept and also navigates to
        // the store on click.
        select.StoreButton = NavigationButton(Child(go, "StoreButton"), NavigationHelper.NavigationDestination.Store);
        // Padding and spacing are the same across phone and both tablet orientations.
        select.PhoneLeftPadding = select.TabletPortraitLeftPadding = select.TabletLandscapeLeftPadding = 20;
        select.PhoneHorizontalSpacing = select.TabletPortraitHorizontalSpacing = select.TabletLandscapeHorizontalSpacing = 10;
        select.PhoneVerticalSpacing = select.TabletPortraitVerticalSpacing = select.TabletLandscapeVerticalSpacing = 10;
        NavigationButton(Child(go, "BackButton"), NavigationHelper.NavigationDestination.PopPanel);
    }

    static void BuildPuzzleCell(GameObject go)
    {
        // A 300x300 cell.
        Sized(go, 300f, 300f);
        go.AddComponent<LayoutElement>();
        // The one puzzle-cell prefab of every grid; its type is the history cell's, which custom history rows fill.
        PuzzleCell cell = go.AddComponent<CustomHistoryImageButton>();
        cell.DownloadImage = Child(go, "Image").AddComponent<RawImage>();
        // navigateOnClick is false, so the button's only listener is PuzzleSelected; the NewGame
        // helper is still kept.
        cell.SelectButton = NavigationButton(Child(go, "SelectButton"), NavigationHelper.NavigationDestination.NewGame, false);
        // NavigationHelper is fetched back because NavigationButton returns only the Button.
        cell.NavHelper = cell.SelectButton.GetComponent<NavigationHelper>();
        cell.SelectButton.onClick.AddListener(cell.PuzzleSelected);
    }

    // The new-game overlay: a paged scroller of the pack's puzzles with arrows, the piece-count
    // slider (pieces per side 4..20), rotation and play.
    static void BuildNewGame(GameObject go)
    {
        Overlay(go);
        NewGameOverlayController newGame = go.AddComponent<NewGameOverlayController>();
        GameObject scroll = Child(go, "ScrollView");
        newGame.ScrollView = Scroller(scroll, EnhancedScroller.ScrollDirectionEnum.Horizontal);
        RectTransform scrollRect = scroll.GetComponent<RectTransform>();
        // These lines replace the stretch that Scroller applied. With both anchors at the centre,
        // sizeDelta is the actual size, 600x400, before the fitter acts.
        scrollRect.anchorMin = scrollRect.anchorMax = new Vector2(0.5f, 0.5f);
        scrollRect.sizeDelta = new Vector2(600f, 400f);
        // Width over height: three square pages, the chosen puzzle in the middle; the daily puzzle's overlay makes it square.
        AspectFitter fitter = scroll.AddComponent<AspectFitter>();
        fitter.AspectMode = AspectFitter.AspectFitterMode.WidthControlsHeight;
        fitter.AspectRatio = 3f;
        newGame.scrollViewTouchController = scroll.AddComponent<ScrollViewTouchController>();
        newGame.CellView = Resources.Load<NewGamePuzzleImageCellController>("Menus/NewGamePuzzleImageCell");
        newGame.LeftArrowButton = ImageButton(go, "LeftArrow");
        newGame.LeftArrowButton.onClick.AddListener(newGame.ScrollLeft);
        newGame.RightArrowButton = ImageButton(go, "RightArrow");
        newGame.RightArrowButton.onClick.AddListener(newGame.ScrollRight);
        newGame.RotateButton = ImageButton(go, "RotateButton");
        // This stores a persistent call that passes true to UpdateRotationState. UnityEventTools
        // comes from UnityEditor.Events, so this builder needs the editor assembly.
        UnityEventTools.AddBoolPersistentListener(newGame.RotateButton.onClick, newGame.UpdateRotationState, true);
        newGame.TextNumberOfPieces = Child(go, "NumberOfPieces").AddComponent<TextMeshProUGUI>();
        newGame.PuzzleSizeSlider = PiecesSlider(go);
        // A hidden configurator inside the overlay. The create-your-own panel does the reverse and
        // holds a hidden new-game overlay.
        newGame.CustomPuzzleContainer = Child(go, "CustomPuzzle");
        newGame.CustomPuzzle = newGame.CustomPuzzleContainer.AddComponent<CustomPuzzleConfigurator>();
        newGame.CustomPuzzleContainer.SetActive(false);
        ImageButton(go, "PlayButton").onClick.AddListener(newGame.PlayPuzzleButtonPressed);
        NavigationButton(Child(go, "CloseButton"), NavigationHelper.NavigationDestination.PopOverlay);
    }

    static void BuildNewGamePuzzleCell(GameObject cellObject)
    {
        Sized(cellObject, 400f, 400f);
        // The RawImage goes on the cell root and is fetched back as PuzzleImage.
        cellObject.AddComponent<RawImage>();
        NewGamePuzzleImageCellController cell = cellObject.AddComponent<NewGamePuzzleImageCellController>();
        cell.cellIdentifier = "NewGamePuzzle";
        cell.PuzzleImage = cellObject.GetComponent<RawImage>();
        // Cut lines are measured against the cell's own rect, which Sized created.
        cell.CutLines = CutLines(cellObject, cellObject.GetComponent<RectTransform>());
    }

    // The cut lines drawn over a puzzle's picture, with blank line sprites.
    static PuzzleCutlines CutLines(GameObject parent, RectTransform reference)
    {
        // The parent must carry a RectTransform, or the cut lines get a plain transform.
        GameObject go = Child(parent, "CutLines");
        PuzzleCutlines cutLines = go.AddComponent<PuzzleCutlines>();
        cutLines.CutlineImage = go.AddComponent<Image>();
        cutLines.ReferenceParent = reference;
        // All three thicknesses share one new blank sprite, made fresh on each call.
        cutLines.SpriteThin = cutLines.SpriteMedium = cutLines.SpriteThick = BlankSprite();
        return cutLines;
    }

    // The piece-count slider of the new-game overlay: pieces per side 4..20.
    static NewGameSlider PiecesSlider(GameObject parent)
    {
        Slider slider = Child(parent, "PiecesSlider").AddComponent<Slider>();
        // Whole numbers only, so the slider has 17 settings: 4, 5, …, 20.
        slider.minValue = 4f;
        slider.maxValue = 20f;
        slider.wholeNumbers = true;
        return slider.gameObject.AddComponent<NewGameSlider>();
    }

    // Missing art: a blank placeholder.
    static Sprite BlankSprite()
    {
        // A new 32x32 texture on every call, so no two cut-line objects share a texture.
        return WholeSprite(new Texture2D(32, 32));
    }

    // A sprite showing the whole of a texture (a plain colour one: WholeSprite(Plain(color))).
    static Sprite WholeSprite(Texture2D texture)
    {
        // The rect covers the full texture, for 32x32 that is (0, 0, 32, 32), with the pivot at
        // its centre.
        return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    // A row prefab of a vertical grid: a cell view laying its cells out side by side.
    static T GridRow<T>(string path, System.Action<T> wire) where T : EnhancedScrollerCellView
    {
        // Registers the builder and then loads from the same path. The path doubles as the row's
        // cellIdentifier, so rows of different grids keep distinct identifiers.
        StandIn.RegisterPrefab(path, go =>
        {
            // Each row is 768x300 with its cells laid side by side by the HorizontalLayoutGroup.
            Sized(go, 768f, 300f);
            go.AddComponent<HorizontalLayoutGroup>();
            go.AddComponent<LayoutElement>();
            T row = go.AddComponent<T>();
            row.cellIdentifier = path;
            // A null wire leaves the row with only the shared setup.
            if (wire != null)
            {
                wire(row);
            }
        });
        return Resources.Load<T>(path);
    }

    static void SortButton(GameObject go, GridCellController grid)
    {
        // NavigationButton adds navigation to the sort overlay first, so the grid's
        // ShowSortOverlay runs after it on each click.
        Button sort = NavigationButton(Child(go, "SortButton"), NavigationHelper.NavigationDestination.SortOverlay);
        sort.onClick.AddListener(grid.ShowSortOverlay);
    }

    static Button NavigationButton(GameObject go, NavigationHelper.NavigationDestination destination, bool navigateOnClick = true)
    {
        Button button = go.AddComponent<Button>();
        NavigationHelper nav = go.AddComponent<NavigationHelper>();
        nav.Destination = destination;
        // With false, the caller supplies its own listener, and the helper only carries the
        // destination.
        if (navigateOnClick)
        {
            button.onClick.AddListener(nav.NavigateToDestination);
        }
        return button;
    }

    // A button with its image, calling onClick in order.
    static Button ImageButton(GameObject parent, string name, params UnityAction[] onClick)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        // With no actions the params array is empty and the button has no listeners; every caller
        // here adds its listeners afterward.
        foreach (UnityAction action in onClick)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    static EnhancedScroller Scroller(GameObject go, EnhancedScroller.ScrollDirectionEnum direction)
    {
        // Needs a RectTransform on go; Child gives one when the parent had it.
        Stretch(go.GetComponent<RectTransform>());
        go.AddComponent<ScrollRect>();
        EnhancedScroller scroller = go.AddComponent<EnhancedScroller>();
        scroller.scrollDirection = direction;
        return scroller;
    }

    // Filling its parent.
    static void Stretch(RectTransform rect)
    {
        // Corner anchors with a zero sizeDelta make the rect exactly its parent's size; the
        // position is left as it was.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
    }

    // A full-screen panel with its slide transition (popping a panel waits for it).
    static void Panel(GameObject go)
    {
        // The 768x1024 size that the canvases use as their reference resolution.
        Sized(go, 768f, 1024f);
        go.AddComponent<CanvasGroup>();
        go.AddComponent<PanelTransitionController>();
    }

    static void Overlay(GameObject go)
    {
        // Overlays are only sized; they get no CanvasGroup or transition here.
        Sized(go, 768f, 1024f);
    }

    static GameObject Sized(GameObject go, float width, float height)
    {
        // A RectTransform is added only when none is found. With a new RectTransform's centred
        // anchors, sizeDelta is the size, e.g. 768x1024 for a panel. Returning go allows chaining
        // such as Sized(Child(...), w, h).
        RectTransform rect = go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, height);
        return go;
    }
}
