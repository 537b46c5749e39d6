using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Pridedex.Logging;

/// <summary>
/// Runs downloads, a few at a time, each on a coroutine; every download completes on a later
/// frame than the Download call, so listeners registered right after the call are told too.
/// </summary>
public partial class DownloadManager : UnitySingleton<DownloadManager>
{
    private const int MAX_DOWNLOADS_INPROGRESS = 4;

    private class Request
    {
        public DownloadAbstract download;
        public bool forceDownload;
        public bool showProgress;
    }

    private Queue<Request> waiting = new Queue<Request>();
    private List<DownloadAbstract> downloads = new List<DownloadAbstract>();
    private int downloadInprogressCount = 0;

    /// <summary>
    /// Without forceDownload a file already at LocalDownloadPath is read instead of fetched.
    /// sendMetrics has nothing to report to.
    /// </summary>
    public void Download(DownloadAbstract argDownload, bool forceDownload = false, bool sendMetrics = false, bool showProgress = false)
    {
        downloads.Add(argDownload);
        waiting.Enqueue(new Request { download = argDownload, forceDownload = forceDownload, showProgress = showProgress });
    }

    public DownloadAbstract FindDownload(string argFileName)
    {
        return downloads.Find(d => d.FileName == argFileName);
    }

    public DownloadAbstract GetDownload(string argFileName)
    {
        return FindDownload(argFileName);
    }

    /// <summary>
    /// Frees every slot, so queued downloads start even while earlier ones still run.
    /// </summary>
    public void ResetDownloadInprogressCount()
    {
        downloadInprogressCount = 0;
    }

    void Update()
    {
        while (downloadInprogressCount < MAX_DOWNLOADS_INPROGRESS && waiting.Count > 0)
        {
            downloadInprogressCount++;
            StartCoroutine(Run(waiting.Dequeue()));
        }
    }

    private IEnumerator Run(Request argRequest)
    {
        DownloadAbstract download = argRequest.download;
        byte[] data = null;
        string error = null;

        if (!argRequest.forceDownload && download.FileExists())
        {
            Journal.LogInfo(this, "Download from file " + download.LocalDownloadPath());
            data = File.ReadAllBytes(download.LocalDownloadPath());
        }
        else
        {
            string url = download.DownloadWebPath(download.FileName);
            Journal.LogInfo(this, "Download " + url);
            UnityWebRequest request = UnityWebRequest.Get(url);
            request.timeout = (int)download.TimeoutTime;
            request.SendWebRequest();
            while (!request.isDone)
            {
                if (argRequest.showProgress)
                {
                    download.Progress(request.downloadProgress);
                }
                yield return null;
            }

            if (request.isNetworkError || request.isHttpError)
            {
                error = request.error;
                Journal.LogWarning(this, "Download failed " + url + " : " + error);
            }
            else
            {
                data = request.downloadHandler.data;
            }
            request.Dispose();
        }

        downloads.Remove(download);
        downloadInprogressCount = Math.Max(0, downloadInprogressCount - 1);
        download.Complete(data, error);
    }
}
