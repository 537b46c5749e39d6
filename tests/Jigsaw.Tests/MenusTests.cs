/*
 * Drives the menus as a player would, from boot through the pack rows, the new-game overlay, the
 * played-puzzles list, See-All sorting and the back key. The last test covers the separate
 * UIManager stack. Taps go through StandIn.Click and waits through GameHost.RunUntil, so each step
 * proceeds only once the panel it needs has settled.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXTADOR.Core.Data;
using Jigsaw.UI;
using UnityEngine;
using Xunit;

public class MenusTests
{
    // Boots to the main menu with the pack list downloaded from the server stand-in.
    static void BootToMenu(string data = null)
    {
        Assert.True(GameFixture.Boot(() => GameHost.MainMenuOpen() && !JigsawDataManager.PListFromResource, data));
        // A condition that never holds makes the run last its full bound of 10, giving the rows
        // time to fill.
        GameHost.RunUntil(() => false, 10);
    }

    // The packs the row's visible tiles show, in order.
    static List<string> RowPacks<T>() where T : PackCellScrollContainer
    {
        // Cells are ordered by dataIndex rather than by child order. A cell without a pack is
        // named by its CellType, which is how entries such as CreateYourOwn and Upgrade appear.
        return GameFixture.Shown<T>().GetComponentsInChildren<PuzzlePackCell>()
            .OrderBy(c => c.dataIndex)
            .Select(c => c.Pack != null ? c.Pack.Name : c.CellType.ToString()).ToList();
    }

    static PuzzlePackCell FreeTile(int packId)
    {
        // First throws if no shown free tile has that pack ID.
        return GameFixture.Shown<MainMenuFreeCellContainer>().GetComponentsInChildren<PuzzlePackCell>().First(c => c.Pack != null && c.Pack.ID == packId);
    }

    [Fact]
    public void TheRowsListThePacksOfTheCatalogue()
    {
        BootToMenu();

        List<string> free = RowPacks<MainMenuFreeCellContainer>();
        List<string> recommended = RowPacks<MainMenuRecommendedContainer>();
        // Only the first two free entries are fixed, while the recommended row must match in full.
        // No My Puzzles row is shown at boot.
        Assert.Equal(new[] { "Starter Landscapes", "Starter Animals" }, free.Take(2));
        Assert.Equal(new[] { "CreateYourOwn", "Lighthouses", "Old Cities", "Upgrade" }, recommended);
        Assert.Null(GameFixture.Shown<MainMenuMyPuzzlesCellContainer>());
    }

    [Fact]
    public void APackPuzzleAndAPieceCountChosenInTheNewGameOverlayStartThatPuzzle()
    {
        BootToMenu();
        // A start-free pack: the first tap downloads its zip, the next unzips it and opens it.
        StandIn.Click(FreeTile(1000).SelectButton.gameObject);
        Assert.True(GameHost.RunUntil(() => PuzzlePackManager.Instance.GetOwnedPuzzle(1000).DownloadStatus == PackDownloadStatus.Downloaded_Zipped));
        StandIn.Click(FreeTile(1000).SelectButton.gameObject);
        // Waits both for the panel to settle and for at least one active puzzle cell, so the
        // lookup below finds Pack1000-1.
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.SelectImagePanel)
            && Object.FindObjectsOfType<PuzzleCell>().Any(c => c.currentPuzzle != null && c.gameObject.activeInHierarchy)));

        PuzzleCell first = Object.FindObjectsOfType<PuzzleCell>().First(c => c.currentPuzzle != null && c.currentPuzzle.Name == "Pack1000-1");
        StandIn.Click(first.SelectButton.gameObject);
        // The lambda adjusts the overlay before play. The right arrow moves the choice from
        // Pack1000-1 to Pack1000-2, and slider value 6 gives 6 × 6 = 36 pieces.
        GameFixture.PlayFromNewGameOverlay(overlay =>
        {
            StandIn.Click(overlay.RightArrowButton.gameObject);
            overlay.PuzzleSizeSlider.GetComponent<UnityEngine.UI.Slider>().value = 6f;
        });

        Assert.Equal("Pack1000-2", CurrentPuzzleData.CurrentPuzzle.PuzzleID);
        Assert.Equal(36, PuzzleController.Instance.NumberOfPieces);
    }

    [Fact]
    public void TheDailyPuzzlePlayedFromItsTileStartsWithTheChosenCountAndRotation()
    {
        BootToMenu();
        DailyFreePuzzleCell tile = GameFixture.Shown<DailyFreePuzzleCell>();
        // The tile is tapped only once it has stopped loading and shows no network error.
        Assert.True(GameHost.RunUntil(() => !tile.LoadingIndicator.activeSelf && !tile.NoNetwork.activeSelf));
        // Read before the tap so it can be compared with the puzzle that starts.
        string daily = PuzzlePackManager.Instance.GetDailyFreePuzzle().DailyName();
        StandIn.Click(tile.gameObject);
        GameFixture.PlayFromNewGameOverlay(overlay =>
        {
            // Rotate turns on piece rotation, and slider value 5 gives 5 × 5 = 25 pieces.
            StandIn.Click(overlay.RotateButton.gameObject);
            overlay.PuzzleSizeSlider.GetComponent<UnityEngine.UI.Slider>().value = 5f;
        });

        Assert.Equal(daily, CurrentPuzzleData.CurrentPuzzle.PuzzleID);
        Assert.Equal(25, PuzzleController.Instance.NumberOfPieces);
        Assert.True(CurrentPuzzleData.CurrentPuzzle.CanRotatePieces);
    }

    [Fact]
    public void DeletingAPlayedPuzzleRemovesItFromTheListAndFromDisk()
    {
        BootToMenu();
        PuzzleData kitten = new PuzzleData("Kitten", 36, "A kitten.");
        kitten.PuzzlePackID = 4;
        kitten.PuzzlePackName = "FreeAnimal";
        PuzzleDataManager.Instance.SavePuzzle(kitten);
        // The saved file is named by the puzzle's ID under the saved-games folder; it is checked
        // before and after the delete.
        string saved = Path.Combine(Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_SAVED_GAMES, kitten.ID.ToString());
        Assert.True(File.Exists(saved));

        // Back on the menu (from See-All) the in-progress tile shows; it opens the list.
        StandIn.Click(GameFixture.Shown<MainMenuFreeCellContainer>().transform.Find("SeeAllButton").gameObject);
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.SeeAllPanel)));
        StandIn.Click(GameFixture.Shown<SeeAllController>().transform.Find("BackButton").gameObject);
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.MainMenuPanel) && GameFixture.Shown<PuzzlesInProgressMainMenuCell>() != null));
        StandIn.Click(GameFixture.Shown<PuzzlesInProgressMainMenuCell>().gameObject);
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.InProgressPanel) && ShownPlayed().Contains("Kitten")));

        PlayedPuzzlesDisplayController list = GameFixture.Shown<PlayedPuzzlesDisplayController>();
        // Manage comes before the cell's delete button, and the delete goes through only with the
        // prompt's Yes.
        StandIn.Click(list.transform.Find("ManageButton").gameObject);
        PlayedPuzzleCell cell = Object.FindObjectsOfType<PlayedPuzzleCell>().First(c => c.gameObject.activeInHierarchy && c.PuzzleData.PuzzleID == "Kitten");
        StandIn.Click(cell.DeleteButton.gameObject);
        StandIn.Click(list.DeletePlayedPuzzlePrompt.transform.Find("YesButton").gameObject);
        GameHost.RunUntil(() => false, 5);

        // The deletion is checked in three places: the shown list, the file on disk and the
        // manifest, which ends empty.
        Assert.DoesNotContain("Kitten", ShownPlayed());
        Assert.False(File.Exists(saved));
        Assert.Empty(PuzzleDataManager.Instance.GetPuzzleDataManifest());
    }

    static List<string> ShownPlayed()
    {
        return Object.FindObjectsOfType<PlayedPuzzleCell>().Where(c => c.gameObject.activeInHierarchy).Select(c => c.PuzzleData.PuzzleID).ToList();
    }

    [Fact]
    public void ASortPickedInSeeAllReordersThePacksAndIsKept()
    {
        BootToMenu();
        StandIn.Click(GameFixture.Shown<MainMenuFreeCellContainer>().transform.Find("SeeAllButton").gameObject);
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.SeeAllPanel)));
        SeeAllController seeAll = GameFixture.Shown<SeeAllController>();
        StandIn.Click(seeAll.transform.Find("SortButton").gameObject);
        // Picks the sort cell whose SortType equals ZtoA, cast to int to match the field.
        SortCell zToA = Object.FindObjectsOfType<SortCell>().First(c => c.SortType == (int)PackSortCriteria.ZtoA);
        StandIn.Click(zToA.gameObject);
        GameHost.RunUntil(() => false, 5);

        // Packs sit in several containers, so they are ordered by container dataIndex and then by
        // position within it, which gives the on-screen order.
        List<string> shown = seeAll.GetComponentsInChildren<PuzzlePackCell>()
            .Where(c => c.gameObject.activeInHierarchy && c.Pack != null)
            .OrderBy(c => c.transform.parent.GetComponent<SeeAllPuzzlePackCellContainer>().dataIndex).ThenBy(c => c.transform.GetSiblingIndex())
            .Select(c => c.Pack.DisplayName).ToList();
        // At least two names are needed for the order check to mean anything. The names must then
        // run Z to A ignoring case, the sort list must be closed, and the choice must be stored
        // under PACK_SORT_CRITERIA_MYPACKS.
        Assert.True(shown.Count >= 2);
        Assert.Equal(shown.OrderByDescending(n => n, System.StringComparer.OrdinalIgnoreCase), shown);
        Assert.Null(GameFixture.Shown<SortPackController>());
        Assert.Equal((int)PackSortCriteria.ZtoA, DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PACK_SORT_CRITERIA_MYPACKS).Value);
    }

    [Fact]
    public void APanelWithoutATransitionLeftByBackIsGoneAndTheMenuUnderItAnswers()
    {
        BootToMenu();
        // A prefab holding only a PanelController, so the panel has no transition to play on its
        // way out.
        StandIn.RegisterPrefab("Panel_PLAIN", go => go.AddComponent<PanelController>());
        JigsawMenuManager menu = JigsawMenuManager.Instance;
        GameObject plain = menu.PushPanel("Panel_PLAIN");
        Assert.True(GameFixture.Settled("Panel_PLAIN"));

        GameFixture.PressBack();
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.MainMenuPanel), 100));
        // Compared with == rather than Assert.Null, because Unity's overloaded equality reports a
        // destroyed object as null while the C# reference remains.
        Assert.True(plain == null);
        Assert.Null(menu.GetPanelByName("Panel_PLAIN"));
    }

    [Fact]
    public void BackClosesAnAlertAndThenTheOverlayUnderIt()
    {
        BootToMenu();
        JigsawMenuManager menu = JigsawMenuManager.Instance;
        menu.PushOverlay("Overlay_WHATS_NEW");
        menu.ShowAlertPopup("Network Unavailable", null);

        // The first back closes the alert pushed last, and the second closes the overlay beneath
        // it. A short run then lets the overlay go.
        GameFixture.PressBack();
        GameFixture.PressBack();
        GameHost.RunUntil(() => false, 2);
        Assert.Null(GameFixture.Shown<OverlayController>());
        Assert.Equal(string.Empty, menu.CurrentOverlay);
    }

    [Fact]
    public void PoppingToAPanelKeepingNonePushesItAndRunsTheCallback()
    {
        BootToMenu();
        bool done = false;
        // With none of the history kept, the settings panel is pushed on its own, so the main menu
        // leaves the history and the callback runs.
        JigsawMenuManager.Instance.PopToPanel(GameHost.SettingsPanel, 0, () => done = true);

        Assert.True(GameHost.RunUntil(() => done && GameFixture.Settled(GameHost.SettingsPanel), 100));
        Assert.False(JigsawMenuManager.Instance.IsPanelInHistory(GameHost.MainMenuPanel));
    }

    // The second UI stack (UIManager), on its own canvas.
    [Fact]
    public void TheUIStackStartsEmptyAndAnOverlayPoppedWithoutAnimationIsDestroyed()
    {
        GameHost.Reset(GameFixture.NewFolder("menus"));
        // Prefabs are registered by name so PushUI can build them: one marked as a panel, one as
        // an overlay.
        StandIn.RegisterPrefab("Panel_UI", go => go.AddComponent<UIView>().IsPanel = true);
        StandIn.RegisterPrefab("Overlay_UI", go => go.AddComponent<OverlayController>());
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<CanvasGroup>();
        canvas.AddComponent<PrideDex.LazyLayout.LazyLayoutController>();
        GameObject go = new GameObject("UI");
        go.transform.SetParent(canvas.transform);
        UIManager ui = go.AddComponent<UIManager>();
        ui.OverlayMask = new GameObject("Mask").AddComponent<UnityEngine.UI.Image>();
        ui.OverlayMask.transform.SetParent(go.transform);
        Assert.Null(ui.GetTopPanel());

        ui.PushUI("Panel_UI");
        ui.PushUI("Overlay_UI");
        UIView overlay = ui.GetTopOverlay();
        ui.PopOverlay(false);
        // Unity destroys objects at the end of a frame, so one frame runs before checking that the
        // popped overlay is gone.
        StandIn.RunFrames(1);
        Assert.True(overlay == null);
        Assert.Null(ui.GetTopOverlay());
    }
}
