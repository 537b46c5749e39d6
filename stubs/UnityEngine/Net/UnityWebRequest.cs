// Stand-in for Unity's UnityWebRequest (GET as the game's download manager makes it): real HTTP through one
// shared HttpClient, or a read from disk for a local path or file:// URL. The request runs in the background;
// isDone, progress and the result become visible to the player loop's polling when the bytes arrive.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static int inFlight;

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        long expectedBytes = -1;
        long receivedBytes;

        readonly string url;
        readonly string method;

        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isDone { get { return done; } }

        public float downloadProgress
        {
            get
            {
                if (done)
                {
                    return 1f;
                }
                long expected = Interlocked.Read(ref expectedBytes);
                return expected > 0 ? (float)Interlocked.Read(ref receivedBytes) / expected : 0f;
            }
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            if (timeout > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            Interlocked.Increment(ref inFlight);
            Task.Run(() => Run(operation));
            return operation;
        }

        // While requests are in flight a frame lasts up to its real length, as on a device, so that
        // a player loop run without pause still sees the answers arrive.
        internal static void AwaitFrame(int milliseconds)
        {
            SpinWait.SpinUntil(() => Volatile.Read(ref inFlight) == 0, milliseconds);
        }

        async Task Run(UnityWebRequestAsyncOperation operation)
        {
            try
            {
                if (url.StartsWith("file://") || !url.Contains("://"))
                {
                    // A local file (the streaming assets): read from disk; a missing file is a network error.
                    downloadHandler.data = await File.ReadAllBytesAsync(url.StartsWith("file://") ? new Uri(url).LocalPath : url, cancel.Token);
                }
                else
                {
                    using (var message = new HttpRequestMessage(new HttpMethod(method), url))
                    using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                    {
                        Interlocked.Exchange(ref expectedBytes, response.Content.Headers.ContentLength ?? -1);
                        using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                        using (var buffer = new MemoryStream())
                        {
                            byte[] chunk = new byte[16384];
                            int read;
                            while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                            {
                                buffer.Write(chunk, 0, read);
                                Interlocked.Add(ref receivedBytes, read);
                            }
                            downloadHandler.data = buffer.ToArray();
                        }
                        if ((int)response.StatusCode >= 400)
                        {
                            isHttpError = true;
                            error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                isNetworkError = true;
                error = "Request timeout";
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            done = true;
            Interlocked.Decrement(ref inFlight);
            operation.Complete();
        }

        public void Dispose()
        {
            if (!done)
            {
                cancel.Cancel();
            }
        }
    }
}
