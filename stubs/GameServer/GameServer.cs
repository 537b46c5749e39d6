// Stand-in for the game's web server: answers the game's HTTP calls on 127.0.0.1 from the files under
// a data folder. A URL path names a file under the folder, with or without its first segment (the
// build environment); a query parameter k=v picks the file "k=v.*" in the folder the path names; a
// folder whose name ends in ".zip" is served as a zip of its contents; a file missing at its path
// is looked up by its name anywhere in the folder; anything else is 404. Text files get $HOST$
// (this server's host:port), $TODAY$ and $TOMORROW$ (UTC) filled in. The method does not matter,
// so a reported purchase is answered like any other request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GameServerStandIn
{
    public sealed class GameServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> byName = new Dictionary<string, string>();
        private readonly List<string> requests = new List<string>();

        public int Port { get; private set; }
        public string HostAndPort { get { return "127.0.0.1:" + Port; } }
        public string BaseUrl { get { return "http://" + HostAndPort + "/"; } }

        /// <summary>"METHOD /path?query" of each request received, with " body" when it had one.</summary>
        public IReadOnlyList<string> Requests { get { lock (requests) return requests.ToArray(); } }

        public static GameServer Start(string dataFolder = null, int port = 0)
        {
            var server = new GameServer();
            server.Load(dataFolder ?? Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "GameServerData"));
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            server.Port = port;
            server.listener.Prefixes.Add(server.BaseUrl);
            server.listener.Start();
            new System.Threading.Thread(server.Serve) { IsBackground = true }.Start();
            return server;
        }

        private void Load(string root)
        {
            foreach (string path in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                Add(Path.GetRelativePath(root, path), File.ReadAllBytes(path));
            }
            foreach (string dir in Directory.GetDirectories(root, "*.zip", SearchOption.AllDirectories))
            {
                var zip = new MemoryStream();
                ZipFile.CreateFromDirectory(dir, zip);
                Add(Path.GetRelativePath(root, dir), zip.ToArray());
            }
        }

        private void Add(string relativePath, byte[] data)
        {
            string key = relativePath.Replace('\\', '/');
            files[key] = data;
            byName.TryAdd(Path.GetFileName(key), key);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    // The caller went away (a timeout or a cancelled download); serve the next one.
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = null;
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
            }
            lock (requests)
            {
                requests.Add(request.HttpMethod + " " + request.RawUrl + (body == null ? string.Empty : " " + body));
            }

            string key = Find(Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/'), request);
            HttpListenerResponse response = context.Response;
            if (key == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                byte[] data = files[key];
                string extension = Path.GetExtension(key);
                if (extension != ".jpg" && extension != ".png" && extension != ".zip")
                {
                    DateTime today = DateTime.UtcNow;
                    data = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data).Replace("$HOST$", request.Url.Authority)
                        .Replace("$TODAY$", today.ToString("yyyy-MM-dd HH:mm:ss")).Replace("$TOMORROW$", today.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss")));
                }
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            response.Close();
        }

        private string Find(string path, HttpListenerRequest request)
        {
            int slash = path.IndexOf('/');
            foreach (string candidate in new[] { path, slash < 0 ? path : path.Substring(slash + 1) })
            {
                if (files.ContainsKey(candidate))
                {
                    return candidate;
                }
                foreach (string name in request.QueryString.AllKeys)
                {
                    string prefix = candidate + "/" + name + "=" + request.QueryString[name] + ".";
                    foreach (string key in files.Keys)
                    {
                        if (key.StartsWith(prefix, StringComparison.Ordinal))
                        {
                            return key;
                        }
                    }
                }
            }
            string found;
            return byName.TryGetValue(Path.GetFileName(path), out found) ? found : null;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
