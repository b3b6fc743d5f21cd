// Stand-in for the licence service (an outside server that can't be had here).
// It refuses every request: HTTP 403, body "refused".
using System;
using System.Net;
using System.Text;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: licence-standin.exe <prefix, e.g. http://127.0.0.1:9101/>"); return 2; }
        var listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        Console.WriteLine("licence stand-in refusing on " + args[0]);
        byte[] body = Encoding.UTF8.GetBytes("refused");
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try
            {
                ctx.Response.StatusCode = 403;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e) { Console.Error.WriteLine(e.Message); }
            finally { try { ctx.Response.Close(); } catch { } }
        }
    }
}
