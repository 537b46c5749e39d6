/*
 * Base type for a single file download. The downloader calls the internal Complete and Progress
 * methods, and these fan the outcome out to two kinds of subscriber: IDownloadListener objects
 * held in a list without duplicates, and a multicast Action delegate. Listeners are always told
 * first and the complete actions after them. Subclasses supply the web path and, optionally, a
 * local path, and can override the Broadcast methods to act before calling the base.
 */
using System;
using System.Collections.Generic;
using System.IO;

public enum DownloadResult
{
    SUCCESS,
    FAILED
}

public interface IDownloadListener
{
    void OnDownloadFailure(DownloadAbstract argDownload, DownloadResult argResult, string argMessage);
    void OnDownloadProgress(float argProgress);
    void OnDownloadSuccesss(DownloadAbstract argDownload, DownloadResult argResult, byte[] argData);
}

/// <summary>
/// One file fetched by DownloadManager. Subclasses give the web and local paths and store the
/// bytes themselves in BroadcastDownloadSuccess; the base only tells the listeners.
/// </summary>
public abstract class DownloadAbstract
{
    public string FileName { get; private set; }

    /// <summary>Seconds; 0 means no timeout.</summary>
    public float TimeoutTime = 0;

    /// <summary>
    /// Complete sets this before any broadcast runs, so overrides of BroadcastDownloadSuccess can
    /// read the bytes.
    /// </summary>
    protected byte[] downloadedData;

    private List<IDownloadListener> listeners = new List<IDownloadListener>();
    private Action<byte[], DownloadResult> completeActions;

    protected DownloadAbstract(string argFileName)
    {
        FileName = argFileName;
    }

    public abstract string DownloadWebPath(string argFileName);

    public virtual string LocalDownloadPath()
    {
        return null;
    }

    public bool FileExists()
    {
        string path = LocalDownloadPath();
        // A null path means the subclass keeps no local copy, so the result is false without
        // touching the disk.
        return path != null && File.Exists(path);
    }

    public void RegisterDownloadListener(IDownloadListener argListener)
    {
        if (!listeners.Contains(argListener))
        {
            listeners.Add(argListener);
        }
    }

    public void UnregisterDownloadListener(IDownloadListener argListener)
    {
        listeners.Remove(argListener);
    }

    public void RegisterCompleteAction(Action<byte[], DownloadResult> argAction)
    {
        // Delegates combine: registering the same action twice makes it run twice, and each -=
        // removes one occurrence.
        completeActions += argAction;
    }

    public void UnregisterCompleteAction(Action<byte[], DownloadResult> argAction)
    {
        completeActions -= argAction;
    }

    /// <summary>
    /// Only a null error counts as success. Any other string, even an empty one, takes the failure
    /// path.
    /// </summary>
    internal void Complete(byte[] argData, string argError)
    {
        downloadedData = argData;
        if (argError == null)
        {
            BroadcastDownloadSuccess();
        }
        else
        {
            BroadcastDownloadFailure(argError);
        }
    }

    internal void Progress(float argProgress)
    {
        BroadcastDownloadProgress(argProgress);
    }

    protected virtual void BroadcastDownloadSuccess()
    {
        // A copy, so a listener may unregister itself while being told.
        foreach (IDownloadListener listener in listeners.ToArray())
        {
            listener.OnDownloadSuccesss(this, DownloadResult.SUCCESS, downloadedData);
        }

        if (completeActions != null)
        {
            completeActions(downloadedData, DownloadResult.SUCCESS);
        }
    }

    protected virtual void BroadcastDownloadFailure(string argMessage)
    {
        foreach (IDownloadListener listener in listeners.ToArray())
        {
            listener.OnDownloadFailure(this, DownloadResult.FAILED, argMessage);
        }

        if (completeActions != null)
        {
            // On failure the complete actions always receive null data, even if argData held
            // bytes.
            completeActions(null, DownloadResult.FAILED);
        }
    }

    protected virtual void BroadcastDownloadProgress(float argProgress)
    {
        foreach (IDownloadListener listener in listeners.ToArray())
        {
            listener.OnDownloadProgress(argProgress);
        }
    }
}
