// Stand-in for the medical claims switch (a billing service that can't be had here).
// It serves back the delayed responses that were put in it, kept as files "<id>.<practice>.txt" in dataFolder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

class Program
{
    static readonly object Gate = new object();
    static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);
    static string data;
    static long lastId;
    static string LastIdFile { get { return Path.Combine(data, "lastid"); } }

    static int Main(string[] args)
    {
        if (args.Length < 2) { Console.Error.WriteLine("usage: mediswitch-standin.exe <prefix> <dataFolder>"); return 2; }
        data = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(data);
        // ids are never reused, even after a restart: the last one handed out is kept in "lastid"
        long kept = 0;
        if (File.Exists(LastIdFile)) long.TryParse(File.ReadAllText(LastIdFile).Trim(), out kept);
        lastId = Math.Max(kept, Directory.GetFiles(data, "*.txt").Select(IdOf).DefaultIfEmpty(0).Max());
        var listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        Console.WriteLine("mediswitch stand-in on " + args[0] + " data " + data);
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            int status = 200; string body;
            try { lock (Gate) body = Handle(ctx.Request, ref status); }
            catch (Exception e) { status = 500; body = e.Message; }
            try
            {
                byte[] bytes = Utf8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e) { Console.Error.WriteLine(e.Message); }
            finally { try { ctx.Response.Close(); } catch { } }
        }
    }

    static long IdOf(string file)
    {
        long id; return long.TryParse(Path.GetFileName(file).Split('.')[0], out id) ? id : 0;
    }

    static string Handle(HttpListenerRequest req, ref int status)
    {
        string path = req.Url.AbsolutePath.TrimEnd('/'), method = req.HttpMethod;
        string practice = req.QueryString["practice"];
        if (method == "GET" && path == "/online") return "online";
        if (path == "/responses" && (method == "GET" || method == "POST"))
        {
            if (practice == null || !Regex.IsMatch(practice, "^[A-Za-z0-9_-]+$")) { status = 400; return "bad practice"; }
            if (method == "POST")
            {
                string text;
                using (var r = new StreamReader(req.InputStream, Utf8)) text = r.ReadToEnd();
                long id = ++lastId;
                File.WriteAllText(LastIdFile, id.ToString());
                File.WriteAllText(Path.Combine(data, id + "." + practice + ".txt"), text, Utf8);
                return id.ToString();
            }
            var sb = new StringBuilder();
            foreach (string f in Directory.GetFiles(data, "*." + practice + ".txt").OrderBy(IdOf))
            {
                if (Path.GetFileName(f).Split('.').Length != 3) continue;
                string text = File.ReadAllText(f, Utf8).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
                sb.Append(IdOf(f)).Append('\t').Append(text).Append('\n');
            }
            return sb.ToString();
        }
        long ack;
        if (method == "POST" && path == "/ack" && long.TryParse(req.QueryString["id"], out ack))
        {
            string[] found = Directory.GetFiles(data, ack + ".*.txt").Where(f => IdOf(f) == ack).ToArray();
            if (found.Length == 0) { status = 404; return "unknown id"; }
            foreach (string f in found) File.Delete(f);
            return "ok";
        }
        status = 404; return "not found";
    }
}
