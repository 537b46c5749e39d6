/*
 * Caches Texture2D images under a cache name and hands each one to a caller's callback. The images
 * come from Unity Resources, streaming assets, local files, an on-disk download cache or
 * background downloads. Each Get method first calls CheckImageCacheAndReturn, which raises the
 * entry's reference count and either calls back at once or queues the callback on a download still
 * running; on a miss it loads the image and registers it through AddToCache. Download entries
 * start with a Downloader and no texture, and OnDownloadSuccesss fills them through SetTexture,
 * which clears the Downloader, adds to curSize and trims the cache above maxNumImages. Callers
 * balance each Get with DerefImage, and entries loaded from Resources are also kept in a static
 * dictionary shared by every ImageCache instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Pridedex.Logging;
using Newtonsoft.Json;

/// <summary>
/// The cache registers itself as the listener of each downloader it starts, and the download
/// callbacks look the entry up by the download's FileName, so they find it only when that name
/// equals the key passed to AddToCache.
/// </summary>
public class ImageCache : IDownloadListener
{
    /// <summary>
    /// Only used to label log lines, so several instances can be told apart in the journal.
    /// </summary>
    public string Name = string.Empty;
    /// <summary>
    /// Keys are cache names built by each loader, such as "Thumb-" plus a puzzle ID, not full file
    /// paths; values may also be entries shared through resourceCache.
    /// </summary>
    private Dictionary<string, ImageCacheInfo> imageCache = new Dictionary<string, ImageCacheInfo> ();
    /// <summary>
    /// Zero or less disables the count limit, because SetTexture tests it with &gt; 0.
    /// </summary>
    private int maxNumImages;
    /// <summary>
    /// Compared against curSize, which counts pixels (width times height), not bytes; zero or less
    /// disables the check.
    /// </summary>
    private long maxSize;
    /// <summary>
    /// When true, DerefImage removes an entry as soon as its count reaches zero; when false,
    /// zero-count entries wait for HandleMaxNumException.
    /// </summary>
    private bool destroyZeroRef;
    /// <summary>
    /// Running sum of the Size of entries added through SetTexture, lowered on removal and reset to
    /// zero by Cleanup.
    /// </summary>
    private long curSize;
	
	/// <summary>
	/// The constructor leaves both limits at zero and destroyZeroRef false, so until Init runs
	/// nothing is ever trimmed.
	/// </summary>
	public ImageCache()
	{
	}

    /// <summary>
    /// The defaults keep both limits disabled; Init only stores values and does not trim entries
    /// already cached.
    /// </summary>
    public void Init(string name, int maxnumimages = 0, long maxsize = 0, bool destroyzeroref = false)
    {
        Name = name;
        this.maxNumImages = maxnumimages;
        this.maxSize = maxsize;
        this.destroyZeroRef = destroyzeroref;
    }

    /// <summary>
    /// Each DerefImage should match one Get call for the same entry, since every cache hit raises
    /// RefCount by one. The callback passed here must be the same delegate given to the Get call,
    /// or the unsubscribe below removes nothing.
    /// </summary>
    public void DerefImage(ImageCacheInfo cachedimage, Action<Texture2D> downloadedAction)
    {
        if (cachedimage != null)
        {
            cachedimage.RefCount--;
            Journal.LogInfo(this, GetLogInfo("DEREF", cachedimage.Name + " new ref = " +  cachedimage.RefCount));

            if (this.destroyZeroRef && cachedimage.RefCount == 0)
            {
                RemoveFromCache(cachedimage);
            }
            if (cachedimage.DownloadedAction != null)
            {
                // The unsubscribe also runs when removal above was refused for a running download,
                // so the finished download does not call back into this caller.
                cachedimage.DownloadedAction -= downloadedAction;
                Journal.LogDebug("DOwnload unsubscribed = " + cachedimage.Name);
            }
        }
    }

    /// <summary>
    /// An unknown name only logs a warning, so dereferencing an entry that was already removed does
    /// not throw.
    /// </summary>
    public void DerefImage(string imageName, Action<Texture2D> downloadedAction)
    {
        if (this.imageCache.ContainsKey(imageName))
        {
            DerefImage(this.imageCache[imageName], downloadedAction);
        }
        else
        {
            Journal.LogWarning(this, "Attempting to dereference an image not in the cache: " + imageName);
        }
    }

    /// <summary>
    /// Embedded thumbnails load from the Resources "Thumbs/" folder and are registered as shared
    /// resources; streaming and local thumbnails are keyed "Thumb-" plus the PuzzleID.
    /// </summary>
    public ImageCacheInfo GetPuzzleThumbnailImage(PuzzleData puzzleData, Action<Texture2D> argSuccessAction)
    {
        // Runs only in the editor, so player builds skip the JSON serialisation of the whole
        // puzzle object.
        if(Application.isEditor)
        {
            Journal.LogDebug(this, "Getting puzzleID = " + puzzleData.PuzzleID +" embedded = " + puzzleData.IsEmbeddedPuzzle);
            Journal.LogDebug(this, JsonConvert.SerializeObject (puzzleData));
        }
        if (puzzleData.IsEmbeddedPuzzle)
        {
            var fileName = "Thumb-" + puzzleData.GetEmbeddedResourceName ();
            var imageCacheInfo = CheckImageCacheAndReturn(fileName, argSuccessAction, puzzleData.IsEmbeddedPuzzle);

            if (imageCacheInfo != null)
            {
                return imageCacheInfo;
            }

            var embeddedTexture = Resources.Load<Texture2D>("Thumbs/" + fileName);
            return AddToCache(fileName, embeddedTexture, argSuccessAction, true);
        }
        else if (puzzleData.IsStreamingAssetPuzzle)
        {
            string fileName = "Thumb-" + puzzleData.PuzzleID;
            return GetImageFromStreamingAsset(fileName, argSuccessAction);
        }
        else
        {
            string fileName = "Thumb-" + puzzleData.PuzzleID;
            return GetImage (fileName, puzzleData.GetThumbnailFileName (true), argSuccessAction);
        }
    }

    /// <summary>
    /// Lookup order is memory, then the on-disk download cache, then a fresh
    /// PuzzleThumbnailDownload.
    /// </summary>
    public ImageCacheInfo GetPuzzleThumbnailImage(int PuzzlePackId, int puzzleIndex, Action<Texture2D> argSuccessAction)
    {
        Journal.LogDebug(this, "Getting puzle thumb image for " + PuzzlePackId + " index = " + puzzleIndex);

        string fileName = PuzzlePack.PuzzleThumbFilenameGenerator(PuzzlePackId, puzzleIndex);
        var imageCacheInfo = CheckImageCacheAndReturn(fileName, argSuccessAction);

        if(imageCacheInfo != null)
        {
            return imageCacheInfo;
        }

        // A pack counts as purchased only when it is owned and its download status is Downloaded.
        var isPurchased = false;
        var packData = UnitySingleton<PuzzlePackManager>.Instance.ownedPackForID(PuzzlePackId);
        if(packData != null && packData.DownloadStatus == PackDownloadStatus.Downloaded)
        {
            isPurchased = true;
        }

        // Check if file is on disk.
        imageCacheInfo = CheckFileCacheAndReturn (fileName, argSuccessAction);

        if (imageCacheInfo != null)
        {
            if(isPurchased)
            {
                // For a purchased pack, the disk copy is deleted after it has been read into
                // memory, so the returned entry still holds its texture.
                CacheManager.Instance.DeleteFile(fileName);
            }
            return imageCacheInfo;
        }
		
        var downloader = new PuzzleThumbnailDownload (PuzzlePackId, puzzleIndex);
        downloader.RegisterDownloadListener (this);
        // The entry is added before the download starts, so a second request for the same name
        // finds it and queues its callback instead of starting another download.
        imageCacheInfo = AddToCache (fileName, downloader, false);
        // Assignment replaces any delegate; later requests for the same name append theirs with +=
        // in CheckImageCacheAndReturn.
        imageCacheInfo.DownloadedAction = argSuccessAction;
        UnitySingleton<DownloadManager>.Instance.Download (downloader, false, false, false);
        return imageCacheInfo;
    }

    public ImageCacheInfo GetPuzzlePackThumbnailImage(PuzzlePack packData, Action<Texture2D> argSuccessAction)
    {
        if(Application.isEditor)
        {
            Journal.LogDebug(this, "Getting puzzleID = " + packData.ID);
            Journal.LogDebug(this, JsonConvert.SerializeObject (packData));
        }

        // Streaming packs use the first puzzle's name; other packs use the thumbnail of puzzle
        // index 1.
        if (packData.IsStreamingAssetPuzzle())
        {
            string fileName = "Thumb-" + packData.Puzzles[0].Name;
            return GetImageFromStreamingAsset(fileName, argSuccessAction);
        }
        else
        {
            return GetPuzzleThumbnailImage(packData.ID, 1, argSuccessAction);
        }
    }

    /// <summary>
    /// A null pack still answers the callback with null, so callers waiting on it are not left
    /// hanging.
    /// </summary>
    public ImageCacheInfo GetPuzzlePackPreviewImage(PuzzlePack pack, Action<Texture2D> argSuccessAction)
    {
        if (pack == null)
        {
            if (argSuccessAction != null)
            {
                argSuccessAction(null);
            }

            return null;
        }

        if (pack.IsEmbeddedPuzzlePack())
        {
            // The key is the bare puzzle name, which GetPuzzleFullImage also uses with the same
            // "Puzzles/" resource, so the preview and full image of an embedded pack share one
            // entry.
            var puzzle = pack.Puzzles[0];
            var imageCacheInfo = CheckImageCacheAndReturn(puzzle.Name, argSuccessAction, true);

            if (imageCacheInfo != null)
            {
                return imageCacheInfo;
            }

            var embeddedTexture = Resources.Load<Texture2D>("Puzzles/" + puzzle.Name);
            return AddToCache(puzzle.Name, embeddedTexture, argSuccessAction, true);
        }
        else if (pack.IsStreamingAssetPuzzle())
        {
            var fileName = "Preview-" + pack.Puzzles[0].Name;
            return GetImageFromStreamingAsset(fileName, argSuccessAction);
        }

        // Downloaded packs show the closed preview (showopened false) of puzzle index 1.
        return GetPuzzlePreviewImage(pack.ID, 1, false, argSuccessAction);
    }

    public ImageCacheInfo GetImageFromStreamingAsset(string puzzleName, Action<Texture2D> argSuccessAction)
    {
        // The name passed in is both the cache key and the streaming-asset file name without the
        // ".jpg" extension.
        ImageCacheInfo imageCacheInfo = CheckImageCacheAndReturn(puzzleName, argSuccessAction);

        if (imageCacheInfo != null)
        {
            Journal.LogInfo(this, "Loaded from image cache = " + puzzleName);
            return imageCacheInfo;
        }

        string filePath = Application.streamingAssetsPath + "/" + puzzleName + ".jpg";

        // In the editor the file is read directly from the streaming assets folder; player builds
        // go through the disk cache and PuzzleStreamingDownload.
        if (Application.isEditor)
        {
            return GetImageEditorStreamingAsset(puzzleName, filePath, argSuccessAction);
        }

        imageCacheInfo = CheckFileCacheAndReturn(puzzleName, argSuccessAction);
        if (imageCacheInfo != null)
        {
            Journal.LogInfo(this, "Loaded from file cache = " + puzzleName);
            return imageCacheInfo;
        }

        var imageDownloader = new PuzzleStreamingDownload(puzzleName);
        imageDownloader.RegisterDownloadListener(this);
        // The download result is later keyed by the downloader's FileName, so it is expected to
        // match puzzleName.
        imageCacheInfo = AddToCache(puzzleName, imageDownloader);
        imageCacheInfo.DownloadedAction = argSuccessAction;
        UnitySingleton<DownloadManager>.Instance.Download(imageDownloader, false, true, false);
        return imageCacheInfo;
    }

    public ImageCacheInfo GetPuzzlePreviewImage(Puzzle puzzle, PuzzlePack pack, bool showopened, Action<Texture2D> argSuccessAction)
    {
        // An exact type comparison: only DailyFreePuzzle itself takes this branch, not a subclass
        // of it.
        if (puzzle.GetType().Equals(typeof(DailyFreePuzzle)))
        {
            var daily = puzzle as DailyFreePuzzle;
            // On a miss here, the repeat check inside GetImage also misses, so the reference count
            // is not raised twice.
            var imageCacheInfo = CheckImageCacheAndReturn("Preview-" + daily.DailyName(), argSuccessAction);
            if (imageCacheInfo != null)
            {
                return imageCacheInfo;
            }

            return GetImage("Preview-" + daily.DailyName(), daily.PreviewImagePath(), argSuccessAction);
        }

        int index = -1;

        if (pack.IsStreamingAssetPuzzle())
        {
            return GetImageFromStreamingAsset("Preview-"+ puzzle.Name, argSuccessAction);
        }
        else if (pack.IsEmbeddedPuzzlePack())
        {
            var imageCacheInfo = CheckImageCacheAndReturn(puzzle.Name, argSuccessAction, true);

            if (imageCacheInfo != null)
            {
                return imageCacheInfo;
            }

            var embeddedTexture = Resources.Load<Texture2D>("Puzzles/" + puzzle.Name);
            return AddToCache(puzzle.Name, embeddedTexture, argSuccessAction, true);
        }
        else
        {
            // The index is the text after the last dash: "Pack-12" splits into ["Pack", "12"] and
            // gives index 12, while a name without a dash gives an empty string and a null
            // callback.
            string[] parts = puzzle.Name.Split(new[] { '-' });

            string puzzleIndexStr = parts.Length > 1 ? parts[parts.Length - 1] : string.Empty;

            if(string.IsNullOrEmpty(puzzleIndexStr))
            {
                argSuccessAction.Invoke(null);
                return null;
            }

            // A name like "Pack-abc" fails the parse, logs an error and calls back with null.
            if (!int.TryParse(puzzleIndexStr, out index))
            {
                Journal.LogError(this, "GetPuzzlePreviewImage failed with bad Puzzle Name = " + puzzle.Name);
                argSuccessAction.Invoke(null);
                return null;
            }
            // The pack ID comes from the puzzle, not from the pack argument.
            return GetPuzzlePreviewImage(puzzle.PuzzlePackId, index, showopened, argSuccessAction);
        }
    }

    /// <summary>
    /// Same memory, disk-cache and download order as the thumbnail overload, with showopened
    /// selecting which preview file name is generated.
    /// </summary>
    public ImageCacheInfo GetPuzzlePreviewImage(int PuzzlePackId, int puzzleIndex, bool showopened, Action<Texture2D> argSuccessAction)
    {
        string fileName = PuzzlePack.PuzzlePreviewFilenameGenerator(PuzzlePackId, puzzleIndex, showopened);
        var imageCacheInfo = CheckImageCacheAndReturn(fileName, argSuccessAction);

        if(imageCacheInfo != null)
        {
            return imageCacheInfo;
        }

        var isPurchased = false;
        var packData = UnitySingleton<PuzzlePackManager>.Instance.ownedPackForID(PuzzlePackId);
        if(packData != null && packData.DownloadStatus == PackDownloadStatus.Downloaded)
        {
            isPurchased = true;
        }

        // Check if file is on disk.
        imageCacheInfo = CheckFileCacheAndReturn (fileName, argSuccessAction);

        if (imageCacheInfo != null)
        {
            if(isPurchased)
            {
                // For a purchased pack, the cached preview file is moved to permanent storage
                // instead of being deleted as thumbnails are.
                CacheManager.Instance.MovePreviewImageToPermenantStorage(fileName, PuzzlePackId);
            }
            return imageCacheInfo;
        }
		
        var downloader = new PuzzlePreviewDownload (PuzzlePackId, puzzleIndex, showopened);
        downloader.RegisterDownloadListener (this);
        imageCacheInfo = AddToCache (fileName, downloader, false);
        imageCacheInfo.DownloadedAction = argSuccessAction;
        UnitySingleton<DownloadManager>.Instance.Download (downloader, false, false, false);
        return imageCacheInfo;
    }

    /// <summary>
    /// The key is the file name including its extension; a missing file answers the callback with
    /// null and returns null.
    /// </summary>
    public ImageCacheInfo GetPuzzleImageFromFile(string path, Action<Texture2D> argSuccessAction)
    {
        FileInfo fi = new FileInfo(path);

        if (fi.Exists)
        {
            return GetImage(fi.Name, fi.FullName, argSuccessAction);
        }

        if (argSuccessAction != null)
        {
            argSuccessAction(null);
        }
        return null;
    }

    public ImageCacheInfo GetPuzzlePreviewImage(PuzzleData puzzleData, bool showOpened, Action<Texture2D> argSuccessAction)
    {
        if (puzzleData.IsStreamingAssetPuzzle)
        {
            var fileName = "Preview-" + puzzleData.PuzzleID;
            return this.GetImageFromStreamingAsset(fileName, argSuccessAction);
        }
        else if (puzzleData.IsEmbeddedPuzzle)
        {
            string fileName = puzzleData.GetEmbeddedResourceName();
            var imageCacheInfo = CheckImageCacheAndReturn(fileName, argSuccessAction, true);

            if (imageCacheInfo != null)
            {
                return imageCacheInfo;
            }

            var embeddedTexture = Resources.Load<Texture2D>("Puzzles/" + fileName);
            return AddToCache(fileName, embeddedTexture, argSuccessAction, true);
        }
        else
        {
            // If the preview file is missing, the full-size image is loaded instead, keyed by its
            // own file name without the extension, so it shares an entry with other loads of that
            // file name.
            var filePath = puzzleData.GetPreviewFileName(showOpened);
            if (!File.Exists(filePath))
            {
                filePath = puzzleData.GetFullSizeFileName();
                Journal.LogDebug(this, "Falling back to " + filePath);
                return GetImage(Path.GetFileNameWithoutExtension(filePath), filePath, argSuccessAction);
            }

            return GetImage(Path.GetFileNameWithoutExtension(filePath), filePath, argSuccessAction);
        }
    }

    public ImageCacheInfo GetPuzzleFullImage(Puzzle puzzle, PuzzlePack pack, Action<Texture2D> argSuccessAction)
    {
        if (puzzle.GetType().Equals(typeof(DailyFreePuzzle)))
        {
            var daily = puzzle as DailyFreePuzzle;
            var imageCacheInfo = CheckImageCacheAndReturn(daily.DailyName(), argSuccessAction);

            if (imageCacheInfo != null)
            {
                return imageCacheInfo;
            }

            return GetImage(daily.DailyName(), daily.FullImagePath(), argSuccessAction);
        }

        // For non-daily puzzles one lookup covers every pack type; passing isResource true lets
        // this instance adopt an entry another instance loaded from Resources.
        var cachedImage = CheckImageCacheAndReturn(puzzle.Name, argSuccessAction, true);
        if (cachedImage != null)
        {
            return cachedImage;
        }

        if(pack.IsEmbeddedPuzzlePack())
        {
            var embeddedTexture = Resources.Load<Texture2D>("Puzzles/" + puzzle.Name);
            return AddToCache(puzzle.Name, embeddedTexture, argSuccessAction, true);
        }
        else if(pack.IsStreamingAssetPuzzle())
        {
            return this.GetImageFromStreamingAsset(puzzle.Name, argSuccessAction);
        }
        else
        {
            // Local full images are read from the path built on Application.persistentDataPath.
            return GetImage(puzzle.Name, puzzle.GetPuzzleFullSizeName(Application.persistentDataPath), argSuccessAction);
        }
    }

    public ImageCacheInfo GetPuzzleFullImage(PuzzleData puzzleData, Action<Texture2D> argSuccessAction)
    {
        if (puzzleData.IsEmbeddedPuzzle)
        {
            string fileName = puzzleData.GetEmbeddedResourceName();
            var imageCacheInfo = CheckImageCacheAndReturn(fileName, argSuccessAction, true);

            if (imageCacheInfo != null)
            {
                return imageCacheInfo;
            }

            var embeddedTexture = Resources.Load<Texture2D>("Puzzles/" + fileName);
            return AddToCache(fileName, embeddedTexture, argSuccessAction, true);
        }
        else if (puzzleData.IsStreamingAssetPuzzle)
        {
            // The PuzzleID is both the cache key and the streaming-asset file name.
            var fileName = puzzleData.PuzzleID;
            return this.GetImageFromStreamingAsset(fileName, argSuccessAction);
        }
        else
        {
            string fileName = puzzleData.PuzzleID;
            return GetImage(fileName, puzzleData.GetFullSizeFileName(), argSuccessAction);
        }
    }

    /// <summary>
    /// Cached completed images are returned first; streaming puzzles fall back to the closed
    /// preview, embedded puzzles to the full image, and local puzzles use a stored completed file
    /// if one exists.
    /// </summary>
    public ImageCacheInfo GetPuzzleCompletedImage(PuzzleData puzzleData, Action<Texture2D> argSuccessAction)
    {
        var fileName = puzzleData.GetCompletedImagePuzzleID();
        var cachedImage = CheckImageCacheAndReturn(fileName, argSuccessAction);
        if (cachedImage != null)
        {
            return cachedImage;
        }

        if (puzzleData.IsStreamingAssetPuzzle)
        {
            return GetPuzzlePreviewImage(puzzleData, false, argSuccessAction);
        }

        if (puzzleData.IsEmbeddedPuzzle)
        {
            return GetPuzzleFullImage(puzzleData, argSuccessAction);
        }

        if (CompletedImageManager.ImageExists(fileName))
        {
            return GetImage(fileName, CompletedImageManager.GetFilePath(fileName), argSuccessAction);
        }

        Journal.LogDebug(this, "Generate CompletedImage: " + fileName);
        // Otherwise the full image is loaded with a wrapping callback that passes a non-null
        // texture to CompletedImageManager.CreateCompletedImage before forwarding it, even when
        // null, to the caller. The entry returned is the full image's entry, not one keyed by the
        // completed name.
        return GetPuzzleFullImage(puzzleData, new Action<Texture2D>(
            (Texture2D texture ) =>
            {
                if (texture != null)
                {
                    CompletedImageManager.CreateCompletedImage(fileName, texture);
                }
                else
                {
                    Journal.LogWarning(this, "[GenerateCompletedImageAction]  Bad texture");
                }

                if(argSuccessAction != null)
                {
                    argSuccessAction(texture);
                }
            }));
    }

    /// <summary>
    /// Marquee images are never read from disk here; a miss always starts a MarqueeImageDownload.
    /// </summary>
    public ImageCacheInfo GetMarqueeImages(int marqueeId, StoreData.Marquee.MarqueeType marqueeType, Action<Texture2D> argSuccessAction)
    {
        var fileName = MarqueeImageDownload.GenerateMarqueeFileName(marqueeId, marqueeType);

        var imageCacheInfo = CheckImageCacheAndReturn(fileName, argSuccessAction);

        if (imageCacheInfo != null)
        {
            return imageCacheInfo;
        }

        var downloader = new MarqueeImageDownload(marqueeId, marqueeType);
        downloader.RegisterDownloadListener(this);
        imageCacheInfo = this.AddToCache(fileName, downloader);
        imageCacheInfo.DownloadedAction = argSuccessAction;
        UnitySingleton<DownloadManager>.Instance.Download(downloader, false, false, false);
        return imageCacheInfo;
    }

    /// <summary>
    /// The Resources path is the cache key, and the entry is registered in the shared resource
    /// cache.
    /// </summary>
    public ImageCacheInfo GetResource(string filePath, Action<Texture2D> argSuccessAction)
    {
        var imageCacheInfo = CheckImageCacheAndReturn(filePath, argSuccessAction, true);
        if (imageCacheInfo != null)
        {
            return imageCacheInfo;
        }

        var texture = Resources.Load<Texture2D>(filePath);
        imageCacheInfo = AddToCache(filePath, texture, argSuccessAction, true);
        Journal.LogInfo(this, GetLogInfo("RESOURCE", filePath, imageCacheInfo.RefCount));
        return imageCacheInfo;
    }

    /// <summary>
    /// A miss for a file that does not exist calls back with null and returns null.
    /// </summary>
    public ImageCacheInfo GetImageEditorStreamingAsset(string fileName, string filePath, Action<Texture2D> argSuccessAction)
    {
        var imageCacheInfo = CheckImageCacheAndReturn(fileName, argSuccessAction);
        if (imageCacheInfo != null)
        {
            return imageCacheInfo;
        }

        if (!File.Exists(filePath))
        {
            if (argSuccessAction != null)
            {
                argSuccessAction(null);
            }

            return null;
        }

        // A 1x1 placeholder is created because Texture2D.LoadImage resizes the texture to the
        // decoded image.
        Texture2D texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
        texture.name = fileName;
        byte[] image = File.ReadAllBytes(filePath);
        texture.LoadImage(image);
        imageCacheInfo = AddToCache(fileName, texture, argSuccessAction);
        Journal.LogInfo(this, GetLogInfo("STREAM", fileName, imageCacheInfo.RefCount));
        return imageCacheInfo;
    }

    /// <summary>
    /// A missing file returns null without invoking the callback, unlike
    /// GetImageEditorStreamingAsset and GetPuzzleImageFromFile.
    /// </summary>
    public ImageCacheInfo GetImage(string fileName, string filePath, Action<Texture2D> argSuccessAction)
    {
        var imageCacheInfo = CheckImageCacheAndReturn(fileName, argSuccessAction);
        if (imageCacheInfo != null)
        {
            return imageCacheInfo;
        }
       
        if (!File.Exists(filePath))
        {
            return null;
        }

        var texture = ImageScrambler.CreateTextureFromFile(filePath, fileName);
        imageCacheInfo = this.AddToCache(fileName, texture, argSuccessAction);
        Journal.LogInfo(this, GetLogInfo("FILE", fileName, imageCacheInfo.RefCount));
        return imageCacheInfo;
    }

    /// <summary>
    /// Every entry is cleared, and zero-count resource entries are dropped from the shared cache;
    /// resource entries still counted stay there for other instances. The instance cache is then
    /// emptied and curSize reset, without checking for running downloads.
    /// </summary>
    public void Cleanup()
    {
        foreach (var pair in this.imageCache)
        {
            Journal.LogInfo(this, GetLogInfo("CLEAN",  pair.Value.Name, pair.Value.RefCount));
             
            pair.Value.Clear();

            if (pair.Value.IsResource && pair.Value.RefCount == 0)
            {
                if (resourceCache.ContainsKey(pair.Key))
                {
                    resourceCache.Remove(pair.Key);
                }
                else
                {
                    Journal.LogWarning(this, "Image flagged as resource was missing from resource cache");
                }
            }
        }

        this.imageCache.Clear();
        curSize = 0;
    }

    /// <summary>
    /// Static, so one dictionary serves every ImageCache instance; an entry object held here can
    /// sit in several instance caches and share one RefCount.
    /// </summary>
    static Dictionary<string, ImageCacheInfo> resourceCache = new Dictionary<string, ImageCacheInfo>();

    /// <summary>
    /// A refCount of -1, the default, selects the shorter format without a reference count.
    /// </summary>
    private String GetLogInfo(string location, string texName, int refCount = -1)
    {
        if (refCount == -1)
        {
            return Name + "[*" + location + " ]" + texName + " : " + imageCache.Count;
        }

        return Name + "[*" + location + "] " + texName + " (Ref Count: " + refCount + ") Cache Size: " + imageCache.Count;
    }

    /// <summary>
    /// "mem" is curSize, a sum of pixel counts rather than bytes.
    /// </summary>
    public string GetDetailedLogInfo()
    {
        return Name + " num = " + imageCache.Count + " mem = " + curSize;
    }

    /// <summary>
    /// Every hit counts as a new reference, so each successful call needs a matching DerefImage.
    /// With isResource true, a miss can still be served from the shared resource cache.
    /// </summary>
    private ImageCacheInfo CheckImageCacheAndReturn(string fileName, Action<Texture2D> argSuccessAction, bool isResource = false)
    {
        if (imageCache.ContainsKey(fileName))
        {
            var imageCacheInfo = imageCache[fileName];

            imageCacheInfo.RefCount++;

            // A resource entry whose shared copy has been removed is dropped here, with its Size,
            // and null is returned so the caller loads the resource again.
            if (imageCacheInfo.IsResource && !resourceCache.ContainsKey(fileName))
            {
                Journal.LogWarning(this, "Image flagged as resource not found in resource cache, name = " + fileName);
                curSize -= imageCacheInfo.Size;
                imageCache.Remove(fileName);
                return null;
            }
            else
            {
                if (argSuccessAction != null)
                {
                    // A non-null Downloader means the texture is still loading, so the callback is
                    // queued and fired from OnDownloadSuccesss or OnDownloadFailure.
                    if (imageCacheInfo.Downloader != null)
                    {
                        // downloading called back.
                        imageCacheInfo.DownloadedAction += argSuccessAction;
                    }
                    else
                    {
                        argSuccessAction(imageCacheInfo.CachedTexture);
                        if (Application.isEditor)
                        {
                            Journal.LogInfo(this, GetLogInfo("MEMCACHE", fileName, imageCacheInfo.RefCount));
                        }
                    }
                }
            }

            return imageCacheInfo;
        }
        else
        {
            // The shared entry is adopted into this instance and the recursive call takes the hit
            // branch. For example, an entry with count 1 in one instance becomes count 2 when a
            // second instance requests it, and the callback receives its texture.
            if (isResource && resourceCache.ContainsKey(fileName))
            {
                this.imageCache.Add(fileName, resourceCache[fileName]);
                return CheckImageCacheAndReturn(fileName, argSuccessAction, true);
            }
        }
        return null;
    }

    /// <summary>
    /// The callback is given the texture here, so AddToCache is passed null and does not call it a
    /// second time; the new entry starts at count 1.
    /// </summary>
    private ImageCacheInfo CheckFileCacheAndReturn(string fileName, Action<Texture2D> argSuccessAction)
    {
        var filePath = CacheManager.Instance.GetCachePath(fileName);
        if (File.Exists(filePath))
        {
            Texture2D texture = ImageScrambler.CreateTextureFromFile(filePath, fileName);

            if (argSuccessAction != null)
            {
                argSuccessAction(texture);
            }

            Journal.LogInfo(this, GetLogInfo("FILECACHE", fileName));
            var imageCacheInfo = this.AddToCache(fileName, texture, null);
            return imageCacheInfo;
        }

        return null;
    }

	
	/// <summary>
	/// Adds a loaded texture, runs SetTexture for size tracking and limits, optionally shares the
	/// entry as a resource, then calls back.
	/// </summary>
	private ImageCacheInfo AddToCache(string fileName, Texture2D texture, Action<Texture2D> argSuccessAction, bool isResource = false)
	{
        ImageCacheInfo imageCacheInfo = null;
        
        // An existing entry is returned with only its texture replaced: RefCount, Size and curSize
        // are left as they were, and the callback is not invoked.
        if (imageCache.ContainsKey(fileName))
        {
            Journal.LogWarning(this, "Already loaded " + (isResource ? "resource " : string.Empty) + fileName);
            imageCacheInfo = imageCache[fileName];

            if (imageCacheInfo == null)
            {
                imageCacheInfo = new ImageCacheInfo();
                imageCacheInfo.Name = fileName;
                imageCacheInfo.RefCount = 1;
                imageCacheInfo.IsResource = isResource;
                imageCache[fileName] = imageCacheInfo;
            }

            if (texture != null)
            {
                imageCacheInfo.CachedTexture = texture;
            }

			return imageCacheInfo;
        }

        imageCacheInfo = new ImageCacheInfo();
        imageCacheInfo.Name = fileName;
        imageCacheInfo.RefCount = 1;
        imageCacheInfo.IsResource = isResource;
        // The entry is added before SetTexture, so the count check there includes it and trimming
        // may remove older zero-count entries to make room.
        imageCache.Add(fileName, imageCacheInfo);

        SetTexture(imageCacheInfo, texture);

        if (isResource)
        {
            // Dictionary.Add throws on a key already present, so this relies on the resource-aware
            // lookup before it having adopted any existing shared entry.
            resourceCache.Add(fileName, imageCacheInfo);
        }

        if(argSuccessAction != null)
        {
            // The callback runs after SetTexture, and receives null when loading the texture
            // failed.
            argSuccessAction(imageCacheInfo.CachedTexture);
        }

        return imageCacheInfo;
	}

    /// <summary>
    /// Size is width times height: a 1024x768 texture adds 786432 to curSize. A null texture adds 0
    /// and logs a warning.
    /// </summary>
    private void SetTexture(ImageCacheInfo ci, Texture2D texture)
    {
        ci.CachedTexture = texture;

        if (texture != null)
        {
            ci.Size = texture.width * texture.height;
        }
        else
        {
            Journal.LogWarning(this, "ImageCacheInfo Texture missing = " + ci.Name);
            ci.Size = 0;
        }

        // Clearing Downloader marks the entry as loaded, so later hits call back immediately and
        // the entry becomes eligible for removal.
        ci.Downloader = null;
        
        curSize += ci.Size;

        // Going over maxSize only reaches HandleSizeException, which logs curSize; entries are
        // removed only by the count check below.
        if (maxSize > 0)
        {
            if (curSize > maxSize)
            {
                HandleSizeException();
            }
        }

        if (maxNumImages > 0)
        {
            if (maxNumImages < imageCache.Count)
            {
                HandleMaxNumException();
            }
        }
    }

    /// <summary>
    /// Creates a placeholder entry with no texture, size 0 and count 1 for a running download.
    /// </summary>
    private ImageCacheInfo AddToCache(string fileName, DownloadAbstract downloader, bool isResource = false)
    {
        // With isResource true the entry goes only into the static resource cache, not into this
        // instance's dictionary.
        var cache = isResource ? resourceCache : imageCache;

        // A name already present returns the existing entry without raising its count.
        if (cache.ContainsKey(fileName))
        {
            Journal.LogWarning(this, "Already loaded " + (isResource ? "resource " : string.Empty) + fileName);
            return cache[fileName];
        }

        var ci = new ImageCacheInfo();
        ci.CachedTexture = null;
        ci.Name = fileName;
        ci.RefCount = 1;
        ci.Size = 0;
        ci.IsResource = isResource;
        ci.Downloader = downloader;

        cache.Add(fileName, ci);

        return ci;
    }

    private void HandleSizeException()
    {
        Journal.LogInfo(this, "HandleSizeException : SZ = " + curSize);
    }

    /// <summary>
    /// Counts entries with no references and no running download, the same test RemoveOneUnused
    /// uses to choose entries it may remove.
    /// </summary>
    int CountFree()
    {
        int freeCount = 0;

        foreach (var item in this.imageCache)
        {
            if (item.Value.RefCount == 0 && item.Value.Downloader == null)
            {
                freeCount++;
            }
        }

        return freeCount;
    }

    /// <summary>
    /// Removes the first removable entry in dictionary enumeration order, which is not a
    /// least-recently-used order.
    /// </summary>
    private bool RemoveOneUnused()
    {
        foreach (var item in this.imageCache)
        {
            if (item.Value.RefCount == 0 && item.Value.Downloader == null)
            {
                Journal.LogInfo(this, "--- Removing For Full: " + item.Value.Name);
                // Returning right after the removal stops the foreach from continuing over a
                // dictionary that has just changed, which would throw.
                RemoveFromCache(item.Value);
                return true;
            }
        }
        Journal.LogWarning(this, "!!!!!!!!!CANNOT REMOVE ONE!! size = " + imageCache.Count + " ImageCache Name = " + this.Name);
        return false;
    }

    /// <summary>
    /// Removes free entries one at a time until the count fits or none are left: with max 3, five
    /// entries and two of them free, both free ones are removed and the loop ends at 3.
    /// </summary>
    private void HandleMaxNumException()
    {
        Journal.LogInfo(this, "HandleMaxNumException : max = " + maxNumImages + " cur = " + imageCache.Count);
        while (imageCache.Count > maxNumImages)
        {
            if (!RemoveOneUnused())
                break;
        }
    }

    private void RemoveFromCache(string fileName)
    {
        if (imageCache.ContainsKey(fileName))
        {
            RemoveFromCache(imageCache[fileName]);
        }
    }

    /// <summary>
    /// Subtracts the entry's size, clears it, drops it from the shared cache when Clear returns
    /// true, then removes it from this instance by its Name.
    /// </summary>
    private void RemoveFromCache(ImageCacheInfo cachedimage)
    {
        // An entry with a running download is kept so that OnDownloadSuccesss can still find it
        // under its name.
        if (cachedimage.Downloader != null)
        {
            Debug.LogError("Not removed since downlowding = " + cachedimage.Name);
            return;
        }

        this.curSize -= cachedimage.Size;

        if (cachedimage.Clear())
        {
            resourceCache.Remove(cachedimage.Name);
        }

        this.imageCache.Remove(cachedimage.Name);      
        Journal.LogInfo(this, "REMOVE " + cachedimage.Name);
    }

    #region IDownloadListener implementation

    /// <summary>
    /// Queued callbacks receive null, then the entry is removed; its Size is still 0 from the
    /// download placeholder, so curSize needs no change.
    /// </summary>
    public void OnDownloadFailure (DownloadAbstract argDownload, DownloadResult argResult, string argMessage)
    {
        Journal.LogWarning (this, "Download failed for " + argDownload.FileName + " msg = " + argMessage);

        var fileName = argDownload.FileName;
        if (imageCache.ContainsKey(fileName))
        {
            if (imageCache[fileName].DownloadedAction != null)
            {
                // handle ref counts here since failed.
                imageCache[fileName].DownloadedAction(null);
            }
            imageCache[fileName].Downloader = null;
            imageCache[fileName].DownloadedAction = null;
            imageCache.Remove(fileName);
        }
    }

    public void OnDownloadProgress (float argProgress)
    {
    }

    /// <summary>
    /// Only a download whose FileName is still a key in the cache is turned into a texture; results
    /// for entries removed in the meantime are dropped.
    /// </summary>
    public void OnDownloadSuccesss (DownloadAbstract argDownload, DownloadResult argResult, byte[] argData)
    {
        if (this.imageCache == null)
        {
            return;
        }

        var fileName = argDownload.FileName;
        
        if (this.imageCache.ContainsKey(fileName))
        {
            var imageCacheInfo = this.imageCache[fileName];

            Texture2D downloadedTexture = ImageScrambler.CreateTextureFromBytes(argDownload.LocalDownloadPath(), argData, fileName);

            // SetTexture runs before the callbacks, so they see the entry as loaded, and trimming
            // may already have happened.
            this.SetTexture(imageCacheInfo, downloadedTexture);
            if (imageCacheInfo.DownloadedAction != null)
            {
                imageCacheInfo.DownloadedAction(downloadedTexture);
                // Clearing the delegate keeps queued callbacks from running a second time, since
                // later hits call back directly.
                imageCacheInfo.DownloadedAction = null;
            }
        }
    }

    #endregion
}
