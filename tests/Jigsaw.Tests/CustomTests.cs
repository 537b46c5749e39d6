using System;
using System.IO;
using System.Linq;
using IXTADOR.Core.Data;
using Jigsaw.UI;
using NatCamU.Core;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Custom puzzles from the start: the create-your-own screen opened from the main menu, a photo from
// the camera, the album or the history, played.
public class CustomTests
{
    /// <summary>
    /// With the default file name, Path.Combine skips the empty part and gives the folder itself,
    /// which the tests list, delete and recreate.
    /// </summary>
    static string History(string file = "")
    {
        return Path.Combine(Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_CUSTOM_HISTORY, file);
    }

    // The game run to the main menu, premium set by the test (the button shows only with it), and
    // create-your-own opened from the menu's button.
    static CustomPuzzleConfigurator OpenCreateYourOwn(string dataPath = null)
    {
        Assert.True(GameFixture.Boot(GameHost.MainMenuOpen, dataPath));
        DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.PREMIUM_USER).Value = true;
        MainMenu menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
        // The menu re-reads its data, so the premium flag set just above takes effect before the
        // button is clicked.
        menu.SyncData();
        StandIn.Click(menu.CustomPuzzleButton);
        // Waits for the panel to settle, so the configurator is looked up in the finished menu
        // object.
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.CreateYourOwnPanel)));
        return JigsawMenuManager.Instance.CurrentMenuObject.GetComponentInChildren<CustomPuzzleConfigurator>();
    }

    static GameObject Named(Component root, string name)
    {
        // Inactive children are searched too, and First throws when no object has the name, which
        // fails the test at once.
        return root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    }

    /// <summary>
    /// Pixel i lies in column i % width, so every row holds the same run of colours; with width
    /// 2000, index 2001 is column 1. Because all rows match, the bottom-up row order of SetPixels
    /// makes no difference. The path is returned so the call can be used inline.
    /// </summary>
    static string ImageFile(string path, int width, int height, Func<int, Color> column)
    {
        Texture2D image = new Texture2D(width, height);
        Color[] pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = column(i % width);
        }
        image.SetPixels(pixels);
        File.WriteAllBytes(path, image.EncodeToJPG());
        return path;
    }

    // The camera button (camera permission granted when asked), the shutter, and the stand-in
    // camera delivering the photo file.
    static void TakePhoto(CustomPuzzleConfigurator config, string photo)
    {
        StandIn.Click(Named(config, "CameraButton"));
        if (JigsawMenuManager.Instance.CurrentOverlay != GameHost.CameraOverlay)
        {
            EtceteraAndroid.StandInAnswerPermissions(true);
        }
        Assert.Equal(GameHost.CameraOverlay, JigsawMenuManager.Instance.CurrentOverlay);
        CameraController camera = UnityEngine.Object.FindObjectOfType<CameraController>();
        Assert.True(GameHost.RunUntil(() => NatCam.IsPlaying));
        StandIn.Click(Named(camera, "CaptureButton"));
        NatCam.StandInDeliverPhoto(photo);
        // Delivering the photo must close the overlay.
        Assert.Equal(string.Empty, JigsawMenuManager.Instance.CurrentOverlay);
    }

    // Play pressed; runs until the puzzle scene has laid its pieces out.
    static Texture Play(CustomPuzzleConfigurator config)
    {
        StandIn.Click(config.PlayPuzzleButton.gameObject);
        // Pieces exist once PuzzleController has PuzzleGroup children, and the texture returned is
        // the puzzle's full image.
        Assert.True(GameHost.RunUntil(() => PuzzleController.Instance != null && PuzzleController.Instance.GetComponentsInChildren<PuzzleGroup>().Length > 0));
        return PuzzleController.Instance.FullPuzzleImage.texture;
    }

    [Fact]
    public void Photo_Played_IsSavedAsFullPreviewAndThumbnail_AndIsThePuzzle()
    {
        CustomPuzzleConfigurator config = OpenCreateYourOwn();
        // There is no history yet, so the history button is hidden.
        Assert.False(config.HistoryButton.gameObject.activeSelf);
        // A 2000x1500 photo, green in the side bands that the square crop leaves out, red between.
        string photo = ImageFile(Path.Combine(GameFixture.NewFolder("photo"), "photo.jpg"), 2000, 1500, x => x < 250 || x >= 1750 ? Color.green : Color.red);

        TakePhoto(config, photo);
        Assert.True(config.PlayPuzzleButton.interactable);

        Texture2D puzzle = (Texture2D)Play(config);

        // The test relies on the full image's name sorting before its Preview- and Thumb- copies,
        // so saved[0] is the full image and the other two must be exactly its prefixed names.
        string[] saved = Directory.GetFiles(History()).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        Assert.Equal(3, saved.Length);
        string name = saved[0];
        Assert.Equal(new[] { name, "Preview-" + name, "Thumb-" + name }, saved);
        // The puzzle's ID is the saved file name without its extension.
        Assert.Equal(Path.GetFileNameWithoutExtension(name), CurrentPuzzleData.CurrentPuzzle.PuzzleID);
        // The 1500-pixel square taken from the photo comes out 1536 on each side.
        Assert.Equal(1536, puzzle.width);
        Assert.Equal(1536, puzzle.height);
        // Column 2 is at the left edge: a centred crop of 1500 from 2000 starts at column (2000 -
        // 1500) / 2 = 250, so the edge reads red, and it would read green if the side band had
        // been kept.
        Color edge = puzzle.GetPixel(2, 768);
        Assert.True(edge.r > 0.8f && edge.g < 0.2f);
    }

    [Fact]
    public void Photo_RotatedBeforePlay_IsPlayedTurnedClockwise()
    {
        CustomPuzzleConfigurator config = OpenCreateYourOwn();
        // Red on the left half, green on the right.
        TakePhoto(config, ImageFile(Path.Combine(GameFixture.NewFolder("photo"), "photo.jpg"), 1536, 1536, x => x < 768 ? Color.red : Color.green));
        // One press of rotate; the photo is already a 1536 square, so only the turn changes it.
        StandIn.Click(config.RotateImageButton.gameObject);

        Texture2D puzzle = (Texture2D)Play(config);

        // A quarter turn clockwise: the left half on top (y counts up from the bottom).
        Color top = puzzle.GetPixel(768, 1500);
        Color bottom = puzzle.GetPixel(768, 30);
        Assert.True(top.r > 0.8f && top.g < 0.2f);
        Assert.True(bottom.g > 0.8f && bottom.r < 0.2f);
    }

    [Fact]
    public void Photo_Rotated_KeepsItsTurnWhenTheDeviceTurns()
    {
        CustomPuzzleConfigurator config = OpenCreateYourOwn();
        // A plain red square, because only the image's rotation on screen is checked.
        TakePhoto(config, ImageFile(Path.Combine(GameFixture.NewFolder("photo"), "photo.jpg"), 400, 400, x => Color.red));
        StandIn.Click(config.RotateImageButton.gameObject);

        // A landscape resolution stands in for the device turning, and two frames let the layout
        // react. localEulerAngles reads in 0 to 360, so the clockwise quarter turn (-90) shows as
        // 270, compared to one decimal place.
        Screen.SetResolution(1920, 1080, true);
        StandIn.RunFrames(2);

        // A quarter turn clockwise on screen, as the button showed it.
        Assert.Equal(270f, config.PuzzleImage.GetComponent<RectTransform>().localEulerAngles.z, 1);
    }

    // The history folder gone when Play is pressed: the screen stays, and Play pressed again once
    // the folder is back plays the picture turned once.
    [Fact]
    public void Photo_SaveFailing_IsNotPlayedUntilItIsSaved()
    {
        CustomPuzzleConfigurator config = OpenCreateYourOwn();
        TakePhoto(config, ImageFile(Path.Combine(GameFixture.NewFolder("photo"), "photo.jpg"), 1536, 1536, x => x < 768 ? Color.red : Color.green));
        StandIn.Click(config.RotateImageButton.gameObject);
        // With the folder gone, saving at Play fails.
        Directory.Delete(History(), true);

        StandIn.Click(config.PlayPuzzleButton.gameObject);
        // Sixty frames give the failed attempt time to run; the puzzle scene must not start and
        // the configurator stays active.
        StandIn.RunFrames(60);
        Assert.Null(PuzzleController.Instance);
        Assert.True(config.isActiveAndEnabled);

        // With the folder back, the same Play succeeds. The top of column 768 still being red
        // shows that the single rotate press was kept through the failed attempt, since without
        // the turn that pixel would be green.
        Directory.CreateDirectory(History());
        Texture2D puzzle = (Texture2D)Play(config);
        Color top = puzzle.GetPixel(768, 1500);
        Assert.True(top.r > 0.8f && top.g < 0.2f);
    }

    [Fact]
    public void HistoryPick_PlaysThatImage()
    {
        // A custom puzzle saved in an earlier session: full image blue, its preview and thumbnail.
        string dataPath = GameFixture.NewFolder("custom");
        // Written before boot, so the game finds them in its data folder at start.
        string folder = Directory.CreateDirectory(Path.Combine(dataPath, JigsawConstants.ResourceFiles.DIR_CUSTOM_HISTORY)).FullName;
        ImageFile(Path.Combine(folder, "Custom_Image_7.jpg"), 800, 800, x => new Color(0f, 0f, 1f));
        ImageFile(Path.Combine(folder, "Preview-Custom_Image_7.jpg"), 500, 500, x => new Color(0f, 0f, 1f));
        ImageFile(Path.Combine(folder, "Thumb-Custom_Image_7.jpg"), 200, 200, x => new Color(0f, 0f, 1f));

        CustomPuzzleConfigurator config = OpenCreateYourOwn(dataPath);
        // With files in the history, the history button is shown, unlike for a fresh start.
        Assert.True(config.HistoryButton.gameObject.activeSelf);
        StandIn.Click(config.HistoryButton.gameObject);
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.CustomHistoryPanel)));
        // Single: the three files make one entry, so the Preview- and Thumb- copies are not listed
        // as puzzles of their own.
        PuzzleCell cell = JigsawMenuManager.Instance.CurrentMenuObject.GetComponentsInChildren<PuzzleCell>().Single();
        StandIn.Click(cell.SelectButton.gameObject);
        // Selecting returns to create-your-own, and the wait covers both the panel settling and
        // the configurator becoming active.
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.CreateYourOwnPanel) && config.isActiveAndEnabled));
        Assert.True(config.PlayPuzzleButton.interactable);

        Texture2D puzzle = (Texture2D)Play(config);

        Assert.Equal("Custom_Image_7", CurrentPuzzleData.CurrentPuzzle.PuzzleID);
        // Still 800 wide: the saved full image is played as it is, not cut to 1536 like a new
        // photo.
        Assert.Equal(800, puzzle.width);
        // Still three files, so playing from history writes no new copies.
        Assert.Equal(3, Directory.GetFiles(History()).Length);
    }

    [Fact]
    public void History_ListsEachSavedImageWithItsPicture()
    {
        // Two custom puzzles saved in an earlier session, their previews 40 and 80 pixels wide.
        string dataPath = GameFixture.NewFolder("custom");
        string folder = Directory.CreateDirectory(Path.Combine(dataPath, JigsawConstants.ResourceFiles.DIR_CUSTOM_HISTORY)).FullName;
        // Preview widths of 40 and 80 differ so that each cell's picture can be told apart; no
        // thumbnails are written.
        foreach (int n in new[] { 1, 2 })
        {
            ImageFile(Path.Combine(folder, "Custom_Image_" + n + ".jpg"), 100, 100, x => Color.red);
            ImageFile(Path.Combine(folder, "Preview-Custom_Image_" + n + ".jpg"), 40 * n, 40 * n, x => Color.red);
        }

        CustomPuzzleConfigurator config = OpenCreateYourOwn(dataPath);
        StandIn.Click(config.HistoryButton.gameObject);
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.CustomHistoryPanel)));
        // Ordered by path, so the first cell goes with Custom_Image_1 and the second with
        // Custom_Image_2.
        PuzzleCell[] cells = JigsawMenuManager.Instance.CurrentMenuObject.GetComponentsInChildren<PuzzleCell>().OrderBy(c => c.customPuzzlePath).ToArray();

        // Previews load after the panel settles, so the wait lasts until every cell has a texture.
        Assert.True(GameHost.RunUntil(() => cells.All(c => c.DownloadImage.texture != null)));
        // Each cell shows its own preview, not the 100-wide full image.
        Assert.Equal(new[] { 40, 80 }, cells.Select(c => c.DownloadImage.texture.width));
    }

    // A saved preview left empty (its save cut short): its cell shows no picture and stops loading.
    [Fact]
    public void History_AnEmptyPreviewFile_LeavesItsCellEmpty()
    {
        string dataPath = GameFixture.NewFolder("custom");
        string folder = Directory.CreateDirectory(Path.Combine(dataPath, JigsawConstants.ResourceFiles.DIR_CUSTOM_HISTORY)).FullName;
        // The only file is a zero-byte preview, yet one cell is listed for it below.
        File.WriteAllBytes(Path.Combine(folder, "Preview-Custom_Image_3.jpg"), new byte[0]);

        CustomPuzzleConfigurator config = OpenCreateYourOwn(dataPath);
        StandIn.Click(config.HistoryButton.gameObject);
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.CustomHistoryPanel)));
        PuzzleCell cell = JigsawMenuManager.Instance.CurrentMenuObject.GetComponentsInChildren<PuzzleCell>().Single();

        // No texture, and the loading indicator hidden rather than left showing.
        Assert.Null(cell.DownloadImage.texture);
        Assert.False(cell.LoadingIndicator.activeSelf);
    }

    [Fact]
    public void AlbumPick_IsCroppedAndPlayed()
    {
        CustomPuzzleConfigurator config = OpenCreateYourOwn();
        // At 1000 by 1600 the picture is taller than wide, yet it is still cut to the 1536 square
        // size checked below.
        string picture = ImageFile(Path.Combine(GameFixture.NewFolder("album"), "picture.jpg"), 1000, 1600, x => Color.red);
        StandIn.Click(Named(config, "AlbumButton"));
        EtceteraAndroid.StandInPickFromAlbum(picture);
        Assert.True(config.PlayPuzzleButton.interactable);
        Assert.False(JigsawMenuManager.Instance.LoadingOverlay.activeSelf);

        Texture2D puzzle = (Texture2D)Play(config);

        // Treated like a camera photo: 1536 wide and saved as three history files.
        Assert.Equal(1536, puzzle.width);
        Assert.Equal(3, Directory.GetFiles(History()).Length);
    }

    [Fact]
    public void AlbumMissingFile_AfterAPicture_LeavesNoLoadingAndNothingToPlay()
    {
        CustomPuzzleConfigurator config = OpenCreateYourOwn();
        string folder = GameFixture.NewFolder("album");
        StandIn.Click(Named(config, "AlbumButton"));
        EtceteraAndroid.StandInPickFromAlbum(ImageFile(Path.Combine(folder, "picture.jpg"), 400, 400, x => Color.red));
        StandIn.Click(Named(config, "AlbumButton"));
        // A second pick, after a good one, points to a file that does not exist.
        EtceteraAndroid.StandInPickFromAlbum(Path.Combine(folder, "missing.jpg"));

        // The failed pick must not leave the loading overlay showing.
        Assert.False(JigsawMenuManager.Instance.LoadingOverlay.activeSelf);
        // Play is pressed anyway; an empty history after 30 frames shows that the failed pick also
        // dropped the earlier picture instead of saving and playing it.
        StandIn.Click(config.PlayPuzzleButton.gameObject);
        StandIn.RunFrames(30);
        Assert.Empty(Directory.GetFiles(History()));
    }

    [Fact]
    public void AlbumCancelled_LeavesNoLoadingAndNoFiles()
    {
        CustomPuzzleConfigurator config = OpenCreateYourOwn();
        StandIn.Click(Named(config, "AlbumButton"));
        // The loading overlay shows while the picker is open.
        Assert.True(JigsawMenuManager.Instance.LoadingOverlay.activeSelf);

        EtceteraAndroid.StandInCancelAlbum();
        // After cancelling, two frames are enough for the overlay to go; Play stays disabled and
        // nothing is saved.
        StandIn.RunFrames(2);

        Assert.False(JigsawMenuManager.Instance.LoadingOverlay.activeSelf);
        Assert.False(config.PlayPuzzleButton.interactable);
        Assert.Empty(Directory.GetFiles(History()));
    }
}
