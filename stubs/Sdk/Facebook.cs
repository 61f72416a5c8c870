// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the members the game calls, as a local
// sign-in. Login grants the asked read permissions to a local user whose id, name and friends come
// from settings (environment variables, read at the first call and again at FacebookStandIn.Reset()):
//   FB_USER_ID                the user's id (default "1")
//   FB_USER_NAME              the user's name (default: the machine's user name)
//   FB_FRIENDS                friends who play, "id:name,id:name" (default: none)
//   FB_INVITABLE_FRIENDS      friends who don't play yet, same form (default: none)
// Graph queries answer from that user, as JSON in the Graph API's shape: /me, /me/friends,
// /me/invitable_friends and /{id}/picture (a blank silhouette, written as a PNG file under the
// temporary folder and given as a file:// url). Invites, app requests and shares are logged; they and
// purchase logs are sent nowhere. Answers come at once, in the calling frame. The
// session is kept with the device's data (a file under persistentDataPath) until logout, as the
// SDK keeps it on the device across app starts: Init finds it again.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppInviteResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    internal class StandInResult : ILoginResult, IGraphResult, IShareResult, IAppInviteResult, IAppRequestResult
    {
        internal StandInResult(Dictionary<string, object> result, string error = null)
        {
            ResultDictionary = result;
            RawResult = Json.Serialize(result);
            Error = error;
        }

        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public string RawResult { get; private set; }

        /// <summary>
        /// Always false here, since no dialog is ever shown, while the SDK sets it when the user
        /// closes its login or share dialog without finishing.
        /// </summary>
        public bool Cancelled { get { return false; } }

        public AccessToken AccessToken { get; internal set; }

        public string PostId { get; internal set; }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            Permissions = permissions;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; internal set; }

        /// <summary>
        /// Tokens here have no expiry, so any current token counts as logged in, while the SDK also
        /// needs the current token not to have expired.
        /// </summary>
        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// onHideUnity is never called and authResponse is ignored, while the SDK calls onHideUnity
        /// when its own views cover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            FacebookStandIn.load();
            AccessToken.CurrentAccessToken = FacebookStandIn.savedSession();
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// The local user accepts: every asked permission is granted.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            FacebookStandIn.load();
            AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), new List<string>(permissions ?? new string[0]));
            File.WriteAllLines(FacebookStandIn.SessionFile, new[] { AccessToken.CurrentAccessToken.TokenString, string.Join(",", AccessToken.CurrentAccessToken.Permissions) });
            StandInResult result = new StandInResult(new Dictionary<string, object>
            {
                { "user_id", FacebookStandIn.UserId },
                { "access_token", AccessToken.CurrentAccessToken.TokenString },
                { "granted_permissions", string.Join(",", AccessToken.CurrentAccessToken.Permissions) }
            });
            result.AccessToken = AccessToken.CurrentAccessToken;
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            File.Delete(FacebookStandIn.SessionFile);
        }

        /// <summary>
        /// method and formData are ignored and nothing goes over the network: only the GET paths
        /// that graph recognises are answered, from the settings, while the SDK sends the request
        /// to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            FacebookStandIn.load();
            StandInResult result = FacebookStandIn.graph(query);
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// No share dialog opens: contentDescription and photoURL are ignored, and the callback
        /// always gets a new post id, while the SDK's dialog can end cancelled or with an error.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            UnityEngine.Debug.Log("FB.ShareLink " + contentURL + " \"" + contentTitle + "\"");
            if (callback != null)
            {
                callback(FacebookStandIn.postResult());
            }
        }

        /// <summary>
        /// As with ShareLink, no feed dialog opens: only link and linkName reach the log, and every
        /// other argument is ignored.
        /// </summary>
        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            UnityEngine.Debug.Log("FB.FeedShare " + link + " \"" + linkName + "\"");
            if (callback != null)
            {
                callback(FacebookStandIn.postResult());
            }
        }

        /// <summary>
        /// No request dialog opens, and filters, excludeIds, maxRecipients, data and title are
        /// ignored: every given id counts as a recipient.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            List<string> recipients = new List<string>(to ?? new string[0]);
            UnityEngine.Debug.Log("FB.AppRequest to " + string.Join(",", recipients) + ": \"" + message + "\"");
            if (callback != null)
            {
                callback(new StandInResult(new Dictionary<string, object>
                {
                    { "request", Guid.NewGuid().ToString("N") },
                    { "to", string.Join(",", recipients) }
                }));
            }
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
        }

        public static class Mobile
        {
            /// <summary>
            /// The callback always reports didComplete true, as though the invite had been sent,
            /// without any dialog being shown.
            /// </summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                UnityEngine.Debug.Log("FB.Mobile.AppInvite " + appLinkUrl);
                if (callback != null)
                {
                    callback(new StandInResult(new Dictionary<string, object> { { "didComplete", true } }));
                }
            }
        }
    }

    /// <summary>
    /// The stand-in's settings, for the player and tests: no game code calls these.
    /// </summary>
    public static class FacebookStandIn
    {
        private static bool s_loaded;

        private static int s_postCount;

        public static string UserId { get; private set; }

        public static string UserName { get; private set; }

        /// <summary>Friends who play (FB_FRIENDS), id and name.</summary>
        public static readonly List<KeyValuePair<string, string>> Friends = new List<KeyValuePair<string, string>>();

        /// <summary>Friends who don't play yet (FB_INVITABLE_FRIENDS), id and name.</summary>
        public static readonly List<KeyValuePair<string, string>> InvitableFriends = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Reads the settings again and ends the session and the SDK's initialisation.
        /// </summary>
        public static void Reset()
        {
            s_loaded = false;
            load();
            AccessToken.CurrentAccessToken = null;
            FB.IsInitialized = false;
        }

        /// <summary>The device's saved session: its token, then its permissions.</summary>
        internal static string SessionFile
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook-session.txt"); }
        }

        internal static AccessToken savedSession()
        {
            if (!File.Exists(SessionFile))
            {
                return null;
            }
            string[] lines = File.ReadAllLines(SessionFile);
            return new AccessToken(lines[0], lines[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        internal static void load()
        {
            if (s_loaded)
            {
                return;
            }
            s_loaded = true;
            string id = Environment.GetEnvironmentVariable("FB_USER_ID");
            string name = Environment.GetEnvironmentVariable("FB_USER_NAME");
            UserId = string.IsNullOrEmpty(id) ? "1" : id;
            UserName = string.IsNullOrEmpty(name) ? Environment.UserName : name;
            readFriends("FB_FRIENDS", Friends);
            readFriends("FB_INVITABLE_FRIENDS", InvitableFriends);
        }

        private static void readFriends(string setting, List<KeyValuePair<string, string>> friends)
        {
            friends.Clear();
            string value = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            foreach (string entry in value.Split(','))
            {
                int colon = entry.IndexOf(':');
                if (colon > 0)
                {
                    friends.Add(new KeyValuePair<string, string>(entry.Substring(0, colon).Trim(), entry.Substring(colon + 1).Trim()));
                }
            }
        }

        internal static StandInResult postResult()
        {
            s_postCount++;
            StandInResult result = new StandInResult(new Dictionary<string, object> { { "postId", UserId + "_" + s_postCount } });
            result.PostId = UserId + "_" + s_postCount;
            return result;
        }

        private static StandInResult error(string message, string type, long code)
        {
            Dictionary<string, object> error = new Dictionary<string, object>
            {
                { "message", message },
                { "type", type },
                { "code", code }
            };
            return new StandInResult(new Dictionary<string, object> { { "error", error } }, message);
        }

        /// <summary>
        /// Answers a Graph query for the logged-in user, in the Graph API's shape.
        /// </summary>
        internal static StandInResult graph(string query)
        {
            if (!FB.IsLoggedIn)
            {
                return error("An active access token must be used to query information about the current user.", "OAuthException", 2500);
            }
            string path = query;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            int questionMark = query.IndexOf('?');
            if (questionMark >= 0)
            {
                path = query.Substring(0, questionMark);
                foreach (string pair in query.Substring(questionMark + 1).Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                    {
                        parameters[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1));
                    }
                }
            }
            string[] parts = path.Trim('/').Split('/');
            // /me answers id and name only, whatever fields the query asks for, while the Graph
            // API answers with the asked fields.
            if (parts.Length == 1 && parts[0] == "me")
            {
                return new StandInResult(new Dictionary<string, object> { { "id", UserId }, { "name", UserName } });
            }
            if (parts.Length == 2 && parts[0] == "me" && parts[1] == "friends")
            {
                List<object> data = new List<object>();
                foreach (KeyValuePair<string, string> friend in take(Friends, parameters))
                {
                    data.Add(new Dictionary<string, object> { { "id", friend.Key }, { "name", friend.Value } });
                }
                Dictionary<string, object> summary = new Dictionary<string, object> { { "total_count", (long)Friends.Count } };
                return new StandInResult(new Dictionary<string, object> { { "data", data }, { "summary", summary } });
            }
            if (parts.Length == 2 && parts[0] == "me" && parts[1] == "invitable_friends")
            {
                int width = 50;
                int height = 50;
                string fields;
                if (parameters.TryGetValue("fields", out fields))
                {
                    Match size = Regex.Match(fields, @"picture\.width\((\d+)\)\.height\((\d+)\)");
                    if (size.Success)
                    {
                        width = int.Parse(size.Groups[1].Value);
                        height = int.Parse(size.Groups[2].Value);
                    }
                }
                List<object> data = new List<object>();
                foreach (KeyValuePair<string, string> friend in take(InvitableFriends, parameters))
                {
                    data.Add(new Dictionary<string, object>
                    {
                        { "id", friend.Key },
                        { "name", friend.Value },
                        { "picture", new Dictionary<string, object> { { "data", picture(friend.Key, width, height) } } }
                    });
                }
                return new StandInResult(new Dictionary<string, object> { { "data", data } });
            }
            if (parts.Length == 2 && parts[1] == "picture")
            {
                string width;
                string height;
                return new StandInResult(new Dictionary<string, object>
                {
                    { "data", picture(parts[0],
                        parameters.TryGetValue("width", out width) ? int.Parse(width) : 50,
                        parameters.TryGetValue("height", out height) ? int.Parse(height) : 50) }
                });
            }
            return error("Unsupported get request.", "GraphMethodException", 100);
        }

        /// <summary>
        /// limit only cuts the list from its start, and there are no paging cursors, unlike the
        /// Graph API's lists: an after or offset parameter is ignored, so asking for a later page
        /// gives the first entries again.
        /// </summary>
        private static List<KeyValuePair<string, string>> take(List<KeyValuePair<string, string>> friends, Dictionary<string, string> parameters)
        {
            string limit;
            int count = friends.Count;
            if (parameters.TryGetValue("limit", out limit))
            {
                count = Math.Min(count, int.Parse(limit));
            }
            return friends.GetRange(0, count);
        }

        /// <summary>
        /// The picture data of a user without a profile picture: a blank silhouette of the asked
        /// size, saved as a PNG file the url points at.
        /// </summary>
        private static Dictionary<string, object> picture(string userId, int width, int height)
        {
            string folder = Path.Combine(Path.GetTempPath(), "facebook-standin");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, string.Format("{0}_{1}x{2}.png", Uri.EscapeDataString(userId), width, height));
            if (!File.Exists(file))
            {
                File.WriteAllBytes(file, silhouettePng(width, height));
            }
            return new Dictionary<string, object>
            {
                { "height", (long)height },
                { "is_silhouette", true },
                { "url", "file://" + file },
                { "width", (long)width }
            };
        }

        private static byte[] silhouettePng(int width, int height)
        {
            // One filter byte, then grey RGB pixels, per row.
            byte[] raw = new byte[height * (1 + width * 3)];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width * 3; x++)
                {
                    raw[y * (1 + width * 3) + 1 + x] = 0xC8;
                }
            }
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] header = new byte[13];
            writeInt(header, 0, width);
            writeInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            writeChunk(png, "IHDR", header);
            writeChunk(png, "IDAT", compressed.ToArray());
            writeChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void writeInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void writeChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[8 + data.Length + 4];
            writeInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            writeInt(chunk, 8 + data.Length, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }
    }
}
