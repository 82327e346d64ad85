// STAND-IN (continued): the requests of the library's own protocol classes (WVHttpManager and the
// classes behind it, AdminSetManager, WVData). Camera 1's state is CameraState, by info.cgi item
// name; control.cgi changes it within the limits info.cgi reports, and one session at a time holds
// the control right. Video frames are the folder's .jpg files in turn; the panorama is
// panorama<N>.jpg in the folder; -wvdata- paths are taken inside the folder.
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
    public partial class CameraStandIn
    {
        /// <summary>info.cgi items of the camera by name; pan, tilt and zoom in 1/100 degree.</summary>
        public Dictionary<string, string> CameraState { get; private set; } = new Dictionary<string, string>
        {
            { "c", "1" }, { "v.list", "jpg:320x240,jpg:640x480,jpg:1280x960" },
            { "c.1.pan", "0" }, { "c.1.pan.limit.min", "-17000" }, { "c.1.pan.limit.max", "17000" },
            { "c.1.tilt", "0" }, { "c.1.tilt.limit.min", "-9000" }, { "c.1.tilt.limit.max", "1000" },
            { "c.1.zoom", "6000" }, { "c.1.zoom.limit.min", "400" }, { "c.1.zoom.limit.max", "6000" },
            { "c.1.is", "off" }, { "c.1.view.restriction", "off" },
            { "c.1.exp", "auto" }, { "c.1.ae.brightness", "4" }, { "c.1.ae.brightness.min", "0" }, { "c.1.ae.brightness.max", "8" },
            { "c.1.ae.photometry", "center" }, { "c.1.ae.shutter", "60" }, { "c.1.ae.shutter.list", "30,60,100,250,500,1000" },
            { "c.1.ae.autoss", "30" }, { "c.1.ae.autoss.list", "8,15,30" },
            { "c.1.me.shutter", "60" }, { "c.1.me.shutter.list", "30,60,100,250,500,1000" },
            { "c.1.me.iris", "20" }, { "c.1.me.iris.min", "0" }, { "c.1.me.iris.max", "40" },
            { "c.1.me.gain", "10" }, { "c.1.me.gain.min", "0" }, { "c.1.me.gain.max", "30" },
            { "c.1.wb", "auto" }, { "c.1.wb.value", "100-100" },
            { "c.1.shade", "off" }, { "c.1.shade.param", "3" }, { "c.1.shade.param.min", "0" }, { "c.1.shade.param.max", "6" },
            { "c.1.defog", "off" }, { "c.1.defog.list", "off,on,auto" }, { "c.1.defog.param", "3" }, { "c.1.defog.param.min", "0" }, { "c.1.defog.param.max", "6" },
            { "c.1.focus", "auto" }, { "c.1.focus.list", "auto,manual,infinity,one_shot,stop,near,far" }, { "c.1.focus.value", "500" },
        };

        private string controlHolder;
        private int stateVersion;
        private int frameNumber;
        private readonly HashSet<string> pseudoSessions = new HashSet<string>();

        #region -wvhttp-01- (library)
        /// <summary>Item lines of the current state as the session s sees it, name:=value ("==" for its own control right).</summary>
        private string InfoLines(string sid, string[] items)
        {
            Dictionary<string, string> state = new Dictionary<string, string>(CameraState);
            state["s.control"] = sid != null && sid == controlHolder ? "enabled" : "disabled";
            state["s.hardware.id"] = HardwareID;
            // f.sd: 0 no card, 1 card, 2 write-protected card
            state["f.sd"] = (!HasCard ? 0 : IsWriteProtected ? 2 : 1).ToString();
            byte[] panorama = PanoramaFile(1);
            if (panorama != null)
            {
                // The view is the area the camera can show: the pan/tilt limits widened by half the widest zoom.
                int zoom = Int("c.1.zoom.limit.max"), top = Int("c.1.tilt.limit.max") + zoom * 3 / 8;
                state["c.1.panorama.1.view"] = (Int("c.1.pan.limit.min") - zoom / 2) + ":" + top + ":" + (Int("c.1.pan.limit.max") - Int("c.1.pan.limit.min") + zoom) + ":" + (top - Int("c.1.tilt.limit.min") + zoom * 3 / 8);
                state["c.1.panorama.1.image"] = JpegSize(panorama);
            }
            StringBuilder lines = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in state)
            {
                if (items == null || items.Any(i => pair.Key == i || pair.Key.StartsWith(i + ".")))
                {
                    lines.Append(pair.Key + (pair.Key == "s.control" && pair.Value == "enabled" ? "==" : ":=") + pair.Value + "\n");
                }
            }
            return lines.ToString();
        }

        /// <summary>info.cgi: "timestamp=" then the items; with type=stream, one part per change (and each second).</summary>
        private void Info(HttpListenerContext context)
        {
            NameValueCollection query = context.Request.QueryString;
            string sid = query["s"];
            string[] items = query.GetValues("item");
            if (query["type"] != "stream")
            {
                Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes("timestamp=" + Timestamp() + "\n" + InfoLines(sid, items)));
                return;
            }
            context.Response.ContentType = "multipart/x-mixed-replace;boundary=boundary";
            context.Response.SendChunked = true;
            Stream output = context.Response.OutputStream;
            int version = -1;
            for (DateTime sent = DateTime.MinValue; ; Thread.Sleep(50))
            {
                string body;
                lock (sync)
                {
                    if (version == stateVersion && DateTime.Now - sent < TimeSpan.FromSeconds(1))
                    {
                        continue;
                    }
                    version = stateVersion;
                    body = "timestamp=" + Timestamp() + "\n" + InfoLines(sid, items);
                }
                byte[] part = Encoding.UTF8.GetBytes("--boundary\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);
                try { output.Write(part, 0, part.Length); output.Flush(); } catch { return; }
                sent = DateTime.Now;
            }
        }

        private static string Timestamp()
        {
            return ((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds / 1000).ToString("0.000", CultureInfo.InvariantCulture);
        }

        private int Int(string item)
        {
            return int.Parse(CameraState[item], CultureInfo.InvariantCulture);
        }

        /// <summary>claim.cgi: the right goes to the session unless another one holds it.</summary>
        private void Claim(HttpListenerContext context)
        {
            string sid = CheckedSession(context);
            if (sid != null)
            {
                if (controlHolder == null)
                {
                    controlHolder = sid;
                    stateVersion++;
                }
                Text(context, "s.control:=" + (controlHolder == sid ? "enabled" : "disabled"));
            }
        }

        private void Yield(HttpListenerContext context)
        {
            string sid = CheckedSession(context);
            if (sid != null)
            {
                if (controlHolder == sid)
                {
                    controlHolder = null;
                    stateVersion++;
                }
                Text(context, "s.control:=disabled");
            }
        }

        /// <summary>
        /// control.cgi: each parameter the camera has (c.1.&lt;name&gt;) is set, numbers within its
        /// limit.min/max or min/max, names from its list; "v±N" moves pan/tilt by N% of half the view.
        /// The reply reports each parameter's value now. Only the control right's holder may control.
        /// </summary>
        private void Control(HttpListenerContext context)
        {
            string sid = CheckedSession(context);
            if (sid == null)
            {
                return;
            }
            if (sid != controlHolder)
            {
                LivescopeStatus(context, "403");
                return;
            }
            NameValueCollection query = context.Request.QueryString;
            List<string> lines = new List<string>();
            foreach (string key in query.AllKeys.Where(k => k != "s"))
            {
                string item = key == "c" ? "c" : "c.1." + key;
                if (!CameraState.ContainsKey(item) || string.IsNullOrEmpty(query[key]))
                {
                    continue;
                }
                string value = query[key];
                if (value.StartsWith("v") && (key == "pan" || key == "tilt"))
                {
                    // The view is zoom wide and 3/4 of it high.
                    int half = Int("c.1.zoom") * (key == "pan" ? 4 : 3) / 8;
                    value = (Int(item) + int.Parse(value.Substring(1), CultureInfo.InvariantCulture) * half / 100).ToString(CultureInfo.InvariantCulture);
                }
                Set(item, value);
                lines.Add(item + ":=" + CameraState[item]);
            }
            stateVersion++;
            Text(context, lines.ToArray());
        }

        /// <summary>Sets an item: a number within its limits (limit.min/max or min/max), a listed name, or any value.</summary>
        private void Set(string item, string value)
        {
            string min, max, list;
            int number;
            if (CameraState.TryGetValue(item + ".limit.min", out min) && CameraState.TryGetValue(item + ".limit.max", out max)
                || CameraState.TryGetValue(item + ".min", out min) && CameraState.TryGetValue(item + ".max", out max))
            {
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    return;
                }
                value = Math.Max(int.Parse(min, CultureInfo.InvariantCulture), Math.Min(int.Parse(max, CultureInfo.InvariantCulture), number)).ToString(CultureInfo.InvariantCulture);
            }
            else if (CameraState.TryGetValue(item + ".list", out list) && !list.Split(',').Contains(value))
            {
                return;
            }
            CameraState[item] = value;
        }

        /// <summary>The folder's .jpg files in name order; the frames of image.cgi and video.cgi.</summary>
        private List<string> Frames()
        {
            return Directory.GetFiles(Folder, "*.jpg").Where(f => !Path.GetFileName(f).StartsWith("panorama")).OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        /// <summary>image.cgi: the next frame; pan/tilt/zoom given are set first, as control.cgi does.</summary>
        private void Image(HttpListenerContext context)
        {
            List<string> frames = Frames();
            if (frames.Count == 0)
            {
                Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("404 Not Found\r\n"));
                return;
            }
            foreach (string key in new[] { "pan", "tilt", "zoom" }.Where(k => context.Request.QueryString[k] != null))
            {
                Set("c.1." + key, context.Request.QueryString[key]);
                stateVersion++;
            }
            context.Response.AddHeader("Livescope-Frame-Number", frameNumber.ToString(CultureInfo.InvariantCulture));
            Reply(context, 200, "image/jpeg", File.ReadAllBytes(frames[frameNumber++ % frames.Count]));
        }

        /// <summary>video.cgi: the frames in turn as --boundary parts, at the v= frame rate (5 by default), for duration= seconds.</summary>
        private void Video(HttpListenerContext context)
        {
            NameValueCollection query = context.Request.QueryString;
            string[] video = (query["v"] ?? string.Empty).Split(':');
            int rate = video.Length > 3 && int.Parse(video[3]) > 0 ? int.Parse(video[3]) : 5;
            DateTime end = query["duration"] != null ? DateTime.Now.AddSeconds(int.Parse(query["duration"])) : DateTime.MaxValue;
            context.Response.ContentType = "multipart/x-mixed-replace;boundary=boundary";
            context.Response.SendChunked = true;
            Stream output = context.Response.OutputStream;
            try
            {
                while (DateTime.Now < end)
                {
                    byte[] frame;
                    lock (sync)
                    {
                        List<string> frames = Frames();
                        frame = frames.Count > 0 ? File.ReadAllBytes(frames[frameNumber++ % frames.Count]) : null;
                    }
                    if (frame == null)
                    {
                        break;
                    }
                    byte[] head = Encoding.ASCII.GetBytes("--boundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + frame.Length + "\r\n\r\n");
                    output.Write(head, 0, head.Length);
                    output.Write(frame, 0, frame.Length);
                    output.Write(new byte[] { 13, 10 }, 0, 2);
                    output.Flush();
                    Thread.Sleep(1000 / rate);
                }
                byte[] last = Encoding.ASCII.GetBytes("--boundary--\r\n");
                output.Write(last, 0, last.Length);
                context.Response.Close();
            }
            catch
            {
            }
        }

        private byte[] PanoramaFile(int number)
        {
            string path = Path.Combine(Folder, "panorama" + number + ".jpg");
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>"WxH" from the JPEG's start-of-frame segment.</summary>
        private static string JpegSize(byte[] jpeg)
        {
            for (int i = 2; i + 8 < jpeg.Length; i += 2 + (jpeg[i + 2] << 8 | jpeg[i + 3]))
            {
                if (jpeg[i] == 0xFF && jpeg[i + 1] >= 0xC0 && jpeg[i + 1] <= 0xC2)
                {
                    return (jpeg[i + 7] << 8 | jpeg[i + 8]) + "x" + (jpeg[i + 5] << 8 | jpeg[i + 6]);
                }
            }
            return "0x0";
        }

        /// <summary>panorama.cgi: panorama&lt;N&gt;.jpg of the folder (N = panorama=, 1 by default), 404 without one.</summary>
        private void Panorama(HttpListenerContext context)
        {
            byte[] panorama = PanoramaFile(int.Parse(context.Request.QueryString["panorama"] ?? "1"));
            if (panorama == null)
            {
                Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("404 Not Found\r\n"));
                return;
            }
            Reply(context, 200, "image/jpeg", panorama);
        }

        /// <summary>pseudo.cgi: mode=2 starts the session's pseudo detection, mode=4 ends it (result=100); one session at a time (else result=201).</summary>
        private void Pseudo(HttpListenerContext context)
        {
            string sid = CheckedSession(context);
            if (sid == null)
            {
                return;
            }
            string mode = context.Request.QueryString["mode"];
            if (pseudoSessions.Count > 0 && !pseudoSessions.Contains(sid))
            {
                Text(context, "result=201");
            }
            else if (mode == "2" || mode == "4")
            {
                if (mode == "2") { pseudoSessions.Add(sid); } else { pseudoSessions.Remove(sid); }
                Text(context, "result=100");
            }
            else
            {
                Text(context, "result=300");
            }
        }
        #endregion

        #region -wvdata- (library)
        /// <summary>The folder path of a -wvdata- path=, or null outside the folder.</summary>
        private string DataPath(HttpListenerContext context)
        {
            string full = Path.GetFullPath(Path.Combine(Folder, (context.Request.QueryString["path"] ?? string.Empty).TrimStart('/')));
            return full.StartsWith(Path.GetFullPath(Folder)) ? full : null;
        }

        /// <summary>FileList: one line per entry, "mode size MMM dd HH:mm:ss yyyy name".</summary>
        private void FileList(HttpListenerContext context)
        {
            string path = DataPath(context);
            if (path == null || !Directory.Exists(path))
            {
                Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("404 Not Found\r\n"));
                return;
            }
            Text(context, Directory.GetFileSystemEntries(path).OrderBy(p => p, StringComparer.Ordinal).Select(p => Directory.Exists(p)
                ? "drwxr-xr-x 0 " + Directory.GetLastWriteTimeUtc(p).ToString("MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + " " + Path.GetFileName(p)
                : "-rw-r--r-- " + new FileInfo(p).Length + " " + File.GetLastWriteTimeUtc(p).ToString("MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + " " + Path.GetFileName(p)).ToArray());
        }

        /// <summary>FileData: GET sends the file; POST writes the body at offset= (an existing file only with overwrite=yes).</summary>
        private void FileData(HttpListenerContext context)
        {
            string path = DataPath(context);
            if (context.Request.HttpMethod == "POST")
            {
                if (path == null || IsWriteProtected || (File.Exists(path) && context.Request.QueryString["overwrite"] != "yes"))
                {
                    Reply(context, 403, "text/plain", Encoding.ASCII.GetBytes("403 Forbidden\r\n"));
                    return;
                }
                using (FileStream file = new FileStream(path, FileMode.OpenOrCreate))
                {
                    file.Position = int.Parse(context.Request.QueryString["offset"] ?? "0");
                    context.Request.InputStream.CopyTo(file);
                }
                Text(context);
            }
            else if (path != null && File.Exists(path))
            {
                Reply(context, 200, "application/octet-stream", File.ReadAllBytes(path));
            }
            else
            {
                Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("404 Not Found\r\n"));
            }
        }

        private void FileDelete(HttpListenerContext context)
        {
            string path = DataPath(context);
            if (path == null || !File.Exists(path))
            {
                Reply(context, 404, "text/plain", Encoding.ASCII.GetBytes("404 Not Found\r\n"));
            }
            else if (IsWriteProtected)
            {
                Reply(context, 403, "text/plain", Encoding.ASCII.GetBytes("403 Forbidden\r\n"));
            }
            else
            {
                File.Delete(path);
                Text(context);
            }
        }
        #endregion
    }
}
