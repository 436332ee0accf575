// Stand-in for the vendor's update server: serves one folder on 127.0.0.1 to ConsolePPUpdate.
// Usage: UpdateServer <port> <folder>. The folder holds "<id>_<ver>.exe" installers and, beside
// each, "<id>_<ver>.json" with its memo list. Requests carry dt = the xxtea hex of the
// parameters, decoded with the project's own Class_Fun_URLEncode.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ConsolePPUpdate;
using Newtonsoft.Json;

namespace UpdateServer
{
    public sealed class UpdateServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly string m_Folder;
        readonly ConcurrentDictionary<string, bool> m_Tokens = new ConcurrentDictionary<string, bool>();

        public UpdateServer(int port, string folder)
        {
            m_Folder = folder;
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_Listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new UpdateServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Update server stand-in on http://127.0.0.1:" + args[0] + "/ serving " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => m_Listener.Close();

        void Loop()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_Listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                Dictionary<string, string> q = Decode(ctx.Request.QueryString["dt"]);
                q.TryGetValue("cmd", out string cmd);
                if (cmd == "checkupd") Reply(ctx, CheckUpdate(q["id"], q["ver"]));
                else if (cmd == "gettoken") Reply(ctx, GetToken());
                else if (cmd == "download") Download(ctx, q["tk"], q["fn"]);
                else ctx.Response.StatusCode = 400;
            }
            catch (Exception)
            {
                ctx.Response.StatusCode = 400;
            }
            ctx.Response.Close();
        }

        static Dictionary<string, string> Decode(string dt)
        {
            return Class_Fun_URLEncode.Decode(dt).Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
        }

        Class_Response_Base CheckUpdate(string id, string ver)
        {
            string prefix = id + "_";
            string[] versions = Directory.GetFiles(m_Folder, prefix + "*.exe")
                .Select(f => Path.GetFileNameWithoutExtension(f).Substring(prefix.Length)).ToArray();
            if (versions.Length == 0)
            {
                return new Class_Response_Base { ok = "false", msg = "unknown product " + id };
            }
            string newest = versions.Aggregate((a, b) => Compare(a, b) >= 0 ? a : b);
            var upd = new Dictionary<string, object> { ["PPUpdVersion"] = ver };
            if (Compare(newest, ver) > 0)
            {
                string exe = Path.Combine(m_Folder, prefix + newest + ".exe");
                string memo = Path.ChangeExtension(exe, ".json");
                upd["PPUpdVersion"] = newest;
                upd["PPMD5"] = PPMisc.GetMD5(exe);
                upd["PPMemo"] = File.Exists(memo) ? Class_PoJo_PPMemo_List.ToObject(File.ReadAllText(memo)) : new Class_PoJo_PPMemo_List();
            }
            return new Class_Response_Base { ok = "true", data = Class_Fun_URLEncode.Encode(JsonConvert.SerializeObject(upd)) };
        }

        static int Compare(string a, string b)
        {
            return long.TryParse(a, out long x) && long.TryParse(b, out long y) ? x.CompareTo(y) : string.CompareOrdinal(a, b);
        }

        Class_Response_Base GetToken()
        {
            string token = Guid.NewGuid().ToString("N");
            m_Tokens[token] = true;
            return new Class_Response_Base { ok = "true", id = token };
        }

        void Download(HttpListenerContext ctx, string token, string fileName)
        {
            string path = Path.Combine(m_Folder, Path.GetFileName(fileName));
            if (!m_Tokens.ContainsKey(token) || !File.Exists(path))
            {
                ctx.Response.StatusCode = 403;
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            long start = 0;
            string range = ctx.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes="))
            {
                start = long.Parse(range.Substring(6).Split('-')[0]);
                if (start >= data.Length)
                {
                    ctx.Response.StatusCode = 416;
                    return;
                }
                ctx.Response.StatusCode = 206;
                ctx.Response.AddHeader("Content-Range", "bytes " + start + "-" + (data.Length - 1) + "/" + data.Length);
            }
            ctx.Response.ContentLength64 = data.Length - start;
            if (ctx.Request.HttpMethod != "HEAD")
            {
                ctx.Response.OutputStream.Write(data, (int)start, (int)(data.Length - start));
            }
        }

        static void Reply(HttpListenerContext ctx, Class_Response_Base body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
