/*
 * Exercises the pack catalogue and its files against a local game server. It covers the list
 * download, packs found on disk, puzzle lookups, thumbnails, download and unzip, deletion, the
 * daily puzzle, and a download retried after the server goes down. Most tests start through Boot,
 * which waits for the list download, and DownloadAndUnzip runs the two stages a pack cell's tap
 * runs.
 */
using System;
using System.IO;
using GameServerStandIn;
using UnityEngine;
using Xunit;

public class PacksTests
{
    // Starts the game as the host does and waits until the pack list has come from the server.
    static void Boot(string serverData = null)
    {
        GameFixture.Start(null, serverData);
        bool done = false;
        // Subscribed after Start, so the completion must arrive on a later run of the host rather
        // than during Start itself.
        JigsawDataManager.Instance.OnPlistDownloadCompleted += () => done = true;
        Assert.True(GameHost.RunUntil(() => done), "pack list never downloaded");
    }

    // What a pack cell's tap does for a pack that is not on disk: download, then unzip.
    static OwnedPuzzlePack DownloadAndUnzip(PuzzlePack pack)
    {
        pack.DownloadPack(string.Empty, false);
        OwnedPuzzlePack owned = PuzzlePackManager.Instance.GetOwnedPuzzle(pack.ID);
        Assert.True(GameHost.RunUntil(() => owned.DownloadStatus == PackDownloadStatus.Downloaded_Zipped));
        bool unzipped = false;
        // Unzipping starts only once the zip is in place and reports through its callback.
        DownloadManager.Instance.UnzipPuzzlePack(owned, () => unzipped = true);
        Assert.True(GameHost.RunUntil(() => unzipped));
        return owned;
    }

    [Fact]
    public void TheDownloadedPackListBecomesTheCatalogue()
    {
        string serverData = GameFixture.CopyServerData();
        string list = Path.Combine(serverData, "api", "get_puzzle_packs.php");
        // Inserts pack 30 at the head of the server's Packs array, so only the downloaded list can
        // name it.
        File.WriteAllText(list, File.ReadAllText(list).Replace("\"Packs\": [", "\"Packs\": [ { \"ID\": 30, \"Name\": \"Only On The Server\", \"Count\": 2, \"IsFree\": true },"));

        Boot(serverData);

        Assert.False(JigsawDataManager.PListFromResource);
        Assert.Equal("Only On The Server", PuzzlePackManager.Instance.packForID(30).Name);
        Assert.Equal("Lighthouses", PuzzlePackManager.Instance.packForID(20).Name);
        Assert.Equal(new[] { 20, 21 }, PremiumBundleManager.Instance.BundleForId(9).GetPuzzlePackIds());
        // The downloaded list is also written to disk, and the new pack appears there.
        Assert.Contains("Only On The Server", File.ReadAllText(PuzzlePackPlistDownload.GetPuzzlePackPlistJSONFullPath()));
        // The request carries the market and version query the game sends.
        Assert.Contains(GameHost.Server.Requests, r => r.Contains("get_puzzle_packs.php?market=google&v=1036000"));
    }

    [Fact]
    public void APackFolderFoundOnDiskAtTheFirstStartIsOwnedAsDownloaded()
    {
        string data = GameFixture.NewFolder("data");
        Directory.CreateDirectory(data + "/PuzzlePacks/20");
        string serverData = GameFixture.CopyServerData();
        // Removing the list makes the download fail, so pack 20's owned status can come only from
        // the folder created above.
        File.Delete(Path.Combine(serverData, "api", "get_puzzle_packs.php"));
        GameFixture.Start(data, serverData);
        bool failed = false;
        JigsawDataManager.Instance.OnPlistDownloadFailed += () => failed = true;
        Assert.True(GameHost.RunUntil(() => failed));

        Assert.Equal(PackDownloadStatus.Downloaded, PuzzlePackManager.Instance.GetOwnedPuzzle(20).DownloadStatus);
    }

    [Fact]
    public void APuzzleAskedOfItsPackAnswersEveryCaller()
    {
        Boot();
        PuzzleData saved = new PuzzleData("Pack10-2", 36, string.Empty);
        saved.PuzzlePackID = 10;
        Puzzle found = null;

        saved.GetPuzzle(p => found = p);
        // The second request, with a null callback, must neither throw nor stop the first from
        // being answered.
        saved.GetPuzzle(null);

        Assert.True(GameHost.RunUntil(() => found != null));
        Assert.Equal("Pack10-2", found.Name);
    }

    [Fact]
    public void AThumbnailLetGoWhileDownloadingCallsNoOneBack()
    {
        Boot();
        ImageCache cache = new ImageCache();
        cache.Init("Cells", 0, 0, true);
        bool called = false;
        Action<Texture2D> show = t => called = true;

        // The image is let go with the same callback right after it is requested, before its
        // download can finish.
        cache.DerefImage(cache.GetPuzzleThumbnailImage(10, 2, show), show);

        Assert.True(GameHost.RunUntil(() => File.Exists(CacheManager.Instance.GetCachePath("Thumb-Pack10-2.jpg"))));
        // A few more runs after the file lands give a late callback the chance to show up.
        GameHost.RunUntil(() => false, 5);
        Assert.False(called);
    }

    [Fact]
    public void AFreePackIsDownloadedUnzippedAndItsThumbnailLoads()
    {
        Boot();
        PuzzlePack pack = PuzzlePackManager.Instance.packForID(10);
        Assert.False(pack.PuzzlePackResourcesLoaded());

        OwnedPuzzlePack owned = DownloadAndUnzip(pack);

        Assert.Equal(PackDownloadStatus.Downloaded, owned.DownloadStatus);
        Assert.True(pack.PuzzlePackResourcesLoaded());
        // Puzzles is zero-based, so index 1 is the pack's second puzzle.
        Assert.Equal("Pack10-2", pack.Puzzles[1].Name);
        Assert.Contains(pack, PuzzlePackManager.Instance.GetOwnedPuzzlePacks(true));

        Texture2D thumb = null;
        new ImageCache().GetPuzzlePackThumbnailImage(pack, t => thumb = t);
        Assert.True(GameHost.RunUntil(() => thumb != null));
        // Wider than 8, unlike the small texture returned for an unreadable file. The pack's
        // thumbnail is cached under its first puzzle's name.
        Assert.True(thumb.width > 8);
        Assert.True(File.Exists(CacheManager.Instance.GetCachePath("Thumb-Pack10-1.jpg")));
    }

    [Fact]
    public void ADeletedPackLeavesTheDiskButStaysOwned()
    {
        Boot();
        PuzzlePack pack = PuzzlePackManager.Instance.packForID(10);
        OwnedPuzzlePack owned = DownloadAndUnzip(pack);

        owned.DeletePack();

        Assert.Equal(PackDownloadStatus.Deleted, owned.DownloadStatus);
        // The unzipped folder and the zip are both removed, but the owned record stays so the pack
        // can be restored.
        Assert.False(Directory.Exists(PuzzlePack.PuzzlePackLocalDataPath(10)));
        Assert.False(File.Exists(Application.persistentDataPath + "/PuzzlePackZip/Pack10.zip"));
        Assert.DoesNotContain(pack, PuzzlePackManager.Instance.GetOwnedPuzzlePacks(true));
        Assert.Contains(owned, PuzzlePackManager.Instance.GetAllRestorablePuzzlePacks());
    }

    [Fact]
    public void TheDailyPuzzleIsReadyWithItsImages()
    {
        Boot();
        bool ready = false;
        PuzzlePackManager.Instance.DailyPuzzleReadyEventHandler += () => ready = true;

        PuzzlePackManager.Instance.InitializePuzzleOfTheDay(true);

        Assert.True(GameHost.RunUntil(() => ready));
        DailyFreePuzzle daily = PuzzlePackManager.Instance.GetDailyFreePuzzle();
        Assert.Equal(20, daily.PuzzlePackId);
        Assert.True(File.Exists(daily.FullImagePath()));
        Assert.True(File.Exists(daily.PreviewImagePath()));
        Assert.True(File.Exists(daily.ThumbImagePath()));
    }

    [Fact]
    public void ADownloadWithTheServerDownFailsAndIsResumedLater()
    {
        Boot();
        // The port is kept so a new server can listen at the same address after this one is
        // disposed.
        int port = GameHost.Server.Port;
        GameHost.Server.Dispose();
        PuzzlePack pack = PuzzlePackManager.Instance.packForID(10);

        pack.DownloadPack(string.Empty, false);
        OwnedPuzzlePack owned = PuzzlePackManager.Instance.GetOwnedPuzzle(10);

        Assert.True(GameHost.RunUntil(() => owned.DownloadStatus == PackDownloadStatus.Failed));
        // A failed download leaves no zip file on disk.
        Assert.False(File.Exists(Application.persistentDataPath + "/PuzzlePackZip/Pack10.zip"));

        using (GameServer.Start(null, port))
        {
            PuzzlePackManager.Instance.ResumeDownload();
            // Resuming picks up the failed download, and the zip stays on disk after the new
            // server is disposed.
            Assert.True(GameHost.RunUntil(() => owned.DownloadStatus == PackDownloadStatus.Downloaded_Zipped));
        }
        Assert.True(File.Exists(Application.persistentDataPath + "/PuzzlePackZip/Pack10.zip"));
    }
}
