// STAND-IN: a network camera cannot be had here. This is a plain HTTP stand-in for one, not the
// device: it answers the requests the program sends (see README) from a recordings folder and its
// own state (sessions, the exmem lock, card present / write-protected, hardware ID, GMT offset).
// Recordings are one file each, named <ID>_<yyyyMMddHHmmss GMT>.jpg|.mov, ID = U/E/M/T/O (card
// types upload/event/manual/timer/ONVIF) or R (internal memory, .jpg only) + 10 digits.
// Requests are dispatched by path through Handlers; add a handler there for a new request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Selnevel.Stubs
{
    public partial class CameraStandIn : IDisposable
    {
        public const string BOUNDARY = "StandInBoundary";
        private const string DATE_FORMAT = "yyyyMMddHHmmss";

        /// <summary>One recording of the folder.</summary>
        public class Recording
        {
            public string ID;
            public DateTime Date;   // GMT
            public string Path;
            public bool IsJpeg { get { return Path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase); } }
            public string Codec { get { return IsJpeg ? "JPEG" : "H264"; } }
            public string ContentType { get { return IsJpeg ? "image/jpeg" : "application/octet_stream"; } }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly HashSet<string> sessions = new HashSet<string>();
        private string lockSession;
        private DateTime lockExpiry;

        public string Folder { get; private set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string HardwareID { get; set; }
        public bool HasCard { get; set; }
        public bool IsWriteProtected { get; set; }
        public long CapacityKB { get; set; }
        /// <summary>admin/-set- settings by element name; bc00 is the GMT offset in hours.</summary>
        public Dictionary<string, string> AdminSettings { get; private set; }
        /// <summary>Request handlers by path, e.g. "/-wvhttp-01-/info.cgi".</summary>
        public Dictionary<string, Action<HttpListenerContext>> Handlers { get; private set; }

        public CameraStandIn(int port, string folder, string userName, string password, string hardwareID)
        {
            Folder = folder;
            UserName = userName;
            Password = password;
            HardwareID = hardwareID;
            HasCard = true;
            CapacityKB = 32L * 1024 * 1024;
            AdminSettings = new Dictionary<string, string> { { "bc00", "9" } };
            Handlers = new Dictionary<string, Action<HttpListenerContext>>
            {
                { "/-wvhttp-01-/info.cgi", Info },
                { "/-wvhttp-01-/open.cgi", Open },
                { "/-wvhttp-01-/close.cgi", Close },
                { "/-wvhttp-01-/session.cgi", Session },
                { "/-wvhttp-01-/exmem.cgi", Exmem },
                { "/-wvhttp-01-/sdcard.cgi", SDCard },
                { "/-wvdata-/ExFileList", ExFileList },
                { "/-wvdata-/ExFileData", ExFileData },
                { "/-wvdata-/ExFileDelete", ExFileDelete },
                { "/admin/-set-", AdminSet },
                { "/-wvhttp-01-/claim.cgi", Claim },
                { "/-wvhttp-01-/yield.cgi", Yield },
                { "/-wvhttp-01-/control.cgi", Control },
                { "/-wvhttp-01-/image.cgi", Image },
                { "/-wvhttp-01-/video.cgi", Video },
                { "/-wvhttp-01-/panorama.cgi", Panorama },
                { "/-wvhttp-01-/pseudo.cgi", Pseudo },
                { "/-wvdata-/FileList", FileList },
                { "/-wvdata-/FileData", FileData },
                { "/-wvdata-/FileDelete", FileDelete },
            };
            // Listens on loopback only, so unlike the network camera it stands for, it cannot be
            // reached from another host.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>CameraStandIn.exe port folder user password [hardwareID (3A01)] [GMT offset h (9)]</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: CameraStandIn.exe <port> <recordings folder> <user> <password> [<hardware id> [<GMT offset h>]]");
                return;
            }
            using (CameraStandIn camera = new CameraStandIn(int.Parse(args[0]), args[1], args[2], args[3], args.Length > 4 ? args[4] : "3A01"))
            {
                if (args.Length > 5)
                {
                    camera.AdminSettings["bc00"] = args[5];
                }
                Console.WriteLine("camera stand-in on http://127.0.0.1:" + args[0] + "/ serving " + args[1] + "; Enter ends it");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Dispatch(context));
            }
        }

        private void Dispatch(HttpListenerContext context)
        {
            try
            {
                Action<HttpListenerContext> handler;
                if (!IsAuthorized(context.Request))
                {
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"camera stand-in\"");
                    Reply(context, 401, "text/plain", Encoding.ASCII.GetBytes("401 Unauthorized\r\n"));
                }
                else if (Handlers.TryGetValue(context.Request.Url.AbsolutePath, out handler))
                {
                    // Streams (video.cgi, info.cgi?type=stream) run on, taking the lock per part.
                    if (context.Request.Url.AbsolutePath.EndsWith("/video.cgi") || context.Request.QueryString["type"] == "stream")
                    {
                        handler(context);
                        return;
                    }
                    lock (sync)
                    {
                        handler(context);
                    }
                }
                else
                {
                    Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("404 Not Found\r\n"));
                }
            }
            catch (Exception)
            {
                try { Reply(context, 400, "text/plain", Encoding.ASCII.GetBytes("400 Bad Request\r\n")); } catch { context.Response.Abort(); }
            }
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            return pair == UserName + ":" + Password;
        }

        #region replies
        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public static void Text(HttpListenerContext context, params string[] lines)
        {
            Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes(string.Concat(lines.Select(l => l + "\r\n"))));
        }

        /// <summary>HTTP 200 carrying a Livescope-Status error, e.g. 501 for an unknown session.</summary>
        public static void LivescopeStatus(HttpListenerContext context, string status)
        {
            context.Response.AddHeader("Livescope-Status", status);
            Text(context);
        }

        /// <summary>multipart/x-mixed-replace of the given files, closed by --BOUNDARY--.</summary>
        public static void Multipart(HttpListenerContext context, IEnumerable<Recording> recordings)
        {
            MemoryStream body = new MemoryStream();
            foreach (Recording recording in recordings)
            {
                byte[] data = File.ReadAllBytes(recording.Path);
                byte[] head = Encoding.ASCII.GetBytes("--" + BOUNDARY + "\r\nContent-Type: " + recording.ContentType + "\r\nContent-Length: " + data.Length + "\r\n\r\n");
                body.Write(head, 0, head.Length);
                body.Write(data, 0, data.Length);
                body.Write(new byte[] { 13, 10 }, 0, 2);
            }
            byte[] end = Encoding.ASCII.GetBytes("--" + BOUNDARY + "--\r\n");
            body.Write(end, 0, end.Length);
            Reply(context, 200, "multipart/x-mixed-replace;boundary=" + BOUNDARY, body.ToArray());
        }
        #endregion

        #region recordings
        /// <summary>The folder's recordings in date, then ID, order.</summary>
        public List<Recording> GetRecordings()
        {
            List<Recording> list = new List<Recording>();
            foreach (string path in Directory.GetFiles(Folder))
            {
                string[] name = Path.GetFileNameWithoutExtension(path).Split('_');
                string ext = Path.GetExtension(path).ToLowerInvariant();
                DateTime date;
                if (name.Length == 2 && name[0].Length == 11 && "UEMTOR".IndexOf(name[0][0]) >= 0 && name[0].Substring(1).All(char.IsDigit)
                    && (ext == ".jpg" || ext == ".mov" && name[0][0] != 'R')
                    && DateTime.TryParseExact(name[1], DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    list.Add(new Recording { ID = name[0], Date = date, Path = path });
                }
            }
            return list.OrderBy(r => r.Date).ThenBy(r => r.ID, StringComparer.Ordinal).ToList();
        }

        /// <summary>Recordings of one type letter within "from:to" (either side may be empty).</summary>
        private List<Recording> Select(char type, string dateRange)
        {
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            if (!string.IsNullOrEmpty(dateRange))
            {
                string[] range = dateRange.Split(':');
                if (range[0].Length > 0) { from = DateTime.ParseExact(range[0], DATE_FORMAT, CultureInfo.InvariantCulture); }
                if (range.Length > 1 && range[1].Length > 0) { to = DateTime.ParseExact(range[1], DATE_FORMAT, CultureInfo.InvariantCulture); }
            }
            return GetRecordings().Where(r => r.ID[0] == type && r.Date >= from && r.Date <= to).ToList();
        }

        private Recording Find(string id)
        {
            return GetRecordings().FirstOrDefault(r => r.ID == id);
        }

        private static string Entry(Recording recording)
        {
            return recording.ID + " " + recording.Codec + " " + recording.Date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) + " 0";
        }
        #endregion

        #region -wvhttp-01-
        private void Open(HttpListenerContext context)
        {
            string sid = Guid.NewGuid().ToString("N").Substring(0, 16);
            sessions.Add(sid);
            Text(context, "s:=" + sid);
        }

        /// <summary>The session named by s=, or null after answering Livescope-Status 501.</summary>
        private string CheckedSession(HttpListenerContext context)
        {
            string sid = context.Request.QueryString["s"];
            if (sid == null || !sessions.Contains(sid))
            {
                LivescopeStatus(context, "501");
                return null;
            }
            return sid;
        }

        private void Close(HttpListenerContext context)
        {
            string sid = CheckedSession(context);
            if (sid != null)
            {
                sessions.Remove(sid);
                if (lockSession == sid) { lockSession = null; }
                if (controlHolder == sid) { controlHolder = null; stateVersion++; }
                pseudoSessions.Remove(sid);
                Text(context);
            }
        }

        private void Session(HttpListenerContext context)
        {
            if (CheckedSession(context) != null)
            {
                Text(context, "s:=" + context.Request.QueryString["s"]);
            }
        }

        private void Exmem(HttpListenerContext context)
        {
            string sid = CheckedSession(context);
            if (sid == null)
            {
                return;
            }
            NameValueCollection query = context.Request.QueryString;
            if (lockSession != null && DateTime.Now > lockExpiry)
            {
                lockSession = null;
            }
            string command = query["command"];
            if (lockSession != null && lockSession != sid)
            {
                Text(context, "result=201");
            }
            else if (command == "lock")
            {
                lockSession = sid;
                lockExpiry = DateTime.Now.AddSeconds(int.Parse(query["timeout"] ?? "60"));
                Text(context, "result=100");
            }
            else if (command == "unlock")
            {
                lockSession = null;
                Text(context, "result=100");
            }
            else if (command == "ack")
            {
                if (lockSession == sid) { lockExpiry = DateTime.Now.AddSeconds(60); }
                Text(context, "result=100");
            }
            else if (!HasCard)
            {
                Text(context, "result=304");
            }
            else if (command == "enum")
            {
                Text(context, new[] { "result=100" }.Concat(Select('R', query["date"]).Select(Entry)).ToArray());
            }
            else if (command == "data")
            {
                Recording recording = Find(query["iid"]);
                if (recording == null || recording.ID[0] != 'R')
                {
                    Text(context, "result=321");
                }
                else
                {
                    Reply(context, 200, recording.ContentType, File.ReadAllBytes(recording.Path));
                }
            }
            else if (command == "rpdel")
            {
                List<Recording> targets = query["type"] == "date" ? Select('R', query["date"])
                    : GetRecordings().Where(r => r.ID == query["iid"] && r.ID[0] == 'R').ToList();
                if (IsWriteProtected)
                {
                    Text(context, "result=308");
                }
                else if (targets.Count == 0 && query["type"] != "date")
                {
                    Text(context, "result=321");
                }
                else
                {
                    targets.ForEach(r => File.Delete(r.Path));
                    Text(context, "result=100");
                }
            }
            else
            {
                Text(context, "result=400");
            }
        }

        /// <summary>
        /// sdcard.cgi: sd.status 0 not initialised, 1 no card, 2 not mounted, 3 mounted;
        /// sd.operation 0 normal, 1 doing an operation, 2 new card; per-type lists (stream,
        /// upload, event, timer, manual, ONVIF) sd.manage (0 normal) and sd.using (0 saving
        /// allowed); sd.used and sd.capacity in KB.
        /// </summary>
        private void SDCard(HttpListenerContext context)
        {
            if (!HasCard)
            {
                Text(context, "sd.status:=1");
                return;
            }
            long used = GetRecordings().Where(r => r.ID[0] != 'R').Sum(r => new FileInfo(r.Path).Length);
            string usingState = IsWriteProtected ? "1" : "0";
            // This stub only ever reports sd.status 1 or 3 and sd.operation 0, with sd.manage
            // fixed at 0 for every type. The uninitialised, unmounted, busy and new-card states
            // listed above therefore never occur here, and sd.using depends only on
            // IsWriteProtected.
            Text(context,
                "sd.status:=3",
                "sd.operation:=0",
                "sd.manage:=0,0,0,0,0,0",
                "sd.using:=" + string.Join(",", Enumerable.Repeat(usingState, 6)),
                "sd.used:=" + (used + 1023) / 1024,
                "sd.capacity:=" + CapacityKB);
        }
        #endregion

        #region -wvdata-
        private void ExFileList(HttpListenerContext context)
        {
            string type = context.Request.QueryString["type"];
            List<Recording> list = HasCard && !string.IsNullOrEmpty(type) ? Select(type[0], context.Request.QueryString["date"]) : new List<Recording>();
            Text(context, list.Select(Entry).ToArray());
        }

        private void ExFileData(HttpListenerContext context)
        {
            string ids = context.Request.QueryString["ID"];
            string type = context.Request.QueryString["type"];
            if (ids != null)
            {
                List<Recording> list = ids.Split(':').Select(Find).Where(r => r != null && r.ID[0] != 'R').ToList();
                if (!HasCard || list.Count == 0)
                {
                    Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("404 Not Found\r\n"));
                }
                else if (list.Count == 1)
                {
                    Reply(context, 200, list[0].ContentType, File.ReadAllBytes(list[0].Path));
                }
                else
                {
                    Multipart(context, list);
                }
            }
            else if (!string.IsNullOrEmpty(type) && HasCard)
            {
                Multipart(context, Select(type[0], context.Request.QueryString["date"]));
            }
            else
            {
                Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("404 Not Found\r\n"));
            }
        }

        private void ExFileDelete(HttpListenerContext context)
        {
            string ids = context.Request.QueryString["ID"];
            string type = context.Request.QueryString["type"];
            List<Recording> list = ids != null ? ids.Split(':').Select(Find).Where(r => r != null && r.ID[0] != 'R').ToList()
                : !string.IsNullOrEmpty(type) ? Select(type[0], context.Request.QueryString["date"]) : new List<Recording>();
            if (!HasCard || IsWriteProtected)
            {
                Text(context, !HasCard ? "result=304" : "result=308");
                return;
            }
            list.ForEach(r => File.Delete(r.Path));
            Text(context, "result=100");
        }
        #endregion

        #region admin/-set-
        private void AdminSet(HttpListenerContext context)
        {
            List<string> lines = new List<string> { "Status=0" };
            NameValueCollection query = context.Request.QueryString;
            // Any parameter but the request's own (pt, pa, el, tl, id, em, lg) is a setting to write.
            foreach (string key in query.AllKeys.Where(k => k != null && !new[] { "pt", "pa", "el", "tl", "id", "em", "lg" }.Contains(k)))
            {
                AdminSettings[key] = query[key];
            }
            string elements = query["el"];
            foreach (string element in (elements ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string value;
                if (AdminSettings.TryGetValue(element, out value))
                {
                    lines.Add("Val" + element + "=" + Uri.EscapeDataString(value));
                    if (query["tl"] != null) { lines.Add("Typ" + element + "=var"); }
                }
            }
            // AdminSetManager reads values up to "\n"; a CR would stay in them.
            Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes(string.Concat(lines.Select(l => l + "\n"))));
        }
        #endregion
    }
}
