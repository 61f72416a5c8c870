// Stand-in for the game server: an HTTP server on 127.0.0.1 that serves the status file the client downloads
// and answers the client's protobuf requests from an in-memory record per user and the game's data tables.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
    public partial class Server
    {
        private HttpListener m_listener;
        private Thread m_thread;
        private readonly object m_lock = new object();

        public string Url { get; private set; }
        public string ProjectRoot { get; private set; }

        /// <summary>The status the status file reports (ServerStateType on the client); live by default.</summary>
        public int State = 1;
        public string Notice = string.Empty;
        public string MinClientVersion = "0.0.1";

        /// <summary>
        /// The status from command-line options, each followed by its value: --state (1 live, 2 closed,
        /// 3 maintenance), --notice (the text the login shows), --min-client-version (e.g. 9.0.0: an update is
        /// asked for).
        /// </summary>
        public void SetStatus(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--state") State = int.Parse(args[i + 1]);
                else if (args[i] == "--notice") Notice = args[i + 1];
                else if (args[i] == "--min-client-version") MinClientVersion = args[i + 1];
            }
        }

        public static Server Start(int port, string projectRoot)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Server server = new Server();
            server.ProjectRoot = projectRoot;
            server.Url = "http://127.0.0.1:" + port + "/";
            server.LoadTables();
            server.m_listener = new HttpListener();
            server.m_listener.Prefixes.Add(server.Url);
            server.m_listener.Start();
            server.m_thread = new Thread(server.Serve) { IsBackground = true, Name = "GameServer" };
            server.m_thread.Start();
            return server;
        }

        public void Stop()
        {
            m_listener.Close();
        }

        public static string FindProjectRoot(string folder)
        {
            for (string dir = folder; dir != null; dir = Path.GetDirectoryName(dir))
            {
                if (File.Exists(Path.Combine(dir, "Game.csproj")))
                {
                    return dir;
                }
            }
            return folder;
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] body;
                int status = 200;
                try
                {
                    lock (m_lock)
                    {
                        body = Answer(context.Request);
                    }
                    if (body == null)
                    {
                        status = 404;
                        body = Encoding.UTF8.GetBytes("not found");
                    }
                }
                catch (Exception e)
                {
                    status = 500;
                    body = Encoding.UTF8.GetBytes(e.ToString());
                    Console.Error.WriteLine("game server stand-in: " + e);
                }
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private byte[] Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/status/networkconfig_"))
            {
                return Encoding.UTF8.GetBytes(StatusFile());
            }
            if (path.StartsWith("/bundles/"))
            {
                return Bundle(path.Substring("/bundles/".Length));
            }
            if (path == "/request" && request.HttpMethod == "POST")
            {
                string form;
                using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    form = reader.ReadToEnd();
                }
                return Encoding.UTF8.GetBytes(AnswerRequest(form));
            }
            return null;
        }

        /// <summary>
        /// An asset bundle as the engine downloads one: the zip of its folder under src/BundleFiles. The bundle
        /// manifest in it gets the hash of each bundle it lists.
        /// </summary>
        private byte[] Bundle(string name)
        {
            string folder = Path.Combine(ProjectRoot, "src", "BundleFiles", name);
            if (name.Contains("..") || !Directory.Exists(folder))
            {
                return null;
            }
            using (MemoryStream zip = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        if (Path.GetFileName(file) == "AssetBundleManifest")
                        {
                            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("AssetBundleManifest").Open()))
                            {
                                writer.Write(Manifest(file));
                            }
                        }
                        else
                        {
                            archive.CreateEntryFromFile(file, Path.GetFileName(file));
                        }
                    }
                }
                return zip.ToArray();
            }
        }

        /// <summary>
        /// The manifest's bundles (a name a line; each a folder beside the manifest's), each with the MD5 of its
        /// files' names and bytes as its hash: a device that cached a bundle downloads it again once a file of it
        /// changes (the stage editor's save).
        /// </summary>
        private static string Manifest(string file)
        {
            StringBuilder text = new StringBuilder();
            foreach (string line in File.ReadAllLines(file))
            {
                string bundle = line.Trim().Split(' ', '\t')[0];
                if (bundle.Length == 0)
                {
                    continue;
                }
                string[] files = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(file)), bundle));
                Array.Sort(files, StringComparer.Ordinal);
                using (IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
                {
                    foreach (string part in files)
                    {
                        hash.AppendData(Encoding.UTF8.GetBytes(Path.GetFileName(part)));
                        hash.AppendData(File.ReadAllBytes(part));
                    }
                    text.Append(bundle + " " + Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant() + "\n");
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The status file as the client's NetworkConfigData reads it: a plist whose "server" entry for the
        /// client's version points the requests back at this server.
        /// </summary>
        private string StatusFile()
        {
            string version = File.ReadAllText(Path.Combine(ProjectRoot, "src", "StreamingAssets", "Version.txt")).Trim();
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>\n"
                + "<key>server</key><dict><key>" + Escape(version) + "</key><dict>\n"
                + "<key>status</key><dict><key>notice</key><string>" + Escape(Notice) + "</string>"
                + "<key>state</key><integer>" + State + "</integer><key>minDataVersion</key><integer>0</integer>"
                + "<key>minClientVersion</key><string>" + Escape(MinClientVersion) + "</string>"
                + "<key>japanLive</key><integer>0</integer></dict>\n"
                + "<key>request</key><string>" + Url + "request</string>\n"
                + "<key>storeURL</key><string>" + Url + "store</string>\n"
                + "<key>assetBundle</key><string>" + Url + "bundles/</string>\n"
                + "<key>assetBundle_china</key><string>" + Url + "bundles/</string>\n"
                + "</dict></dict>\n</dict></plist>\n";
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }
}
