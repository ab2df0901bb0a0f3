using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace AirClick.Tests
{
    /// <summary>An update feed and the files it offers, served on loopback; it notes what was asked for.</summary>
    public sealed class FeedServer : IDisposable
    {
        /// <summary>
        /// Only one FeedServer can listen on this port at a time, so tests that use it cannot
        /// overlap.
        /// </summary>
        public const int ProgramPort = 8047;   // the port of the appcast url in AirClick.exe.config
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;
        private readonly HttpListener Listener = new HttpListener();

        public FeedServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            Listener.Prefixes.Add(Url);
            Listener.Start();
            // A background thread does not keep the test process alive while it is blocked in
            // GetContext.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>A feed in the RSS form Appcast reads: channels by title, each with its items.</summary>
        public static string Rss(params string[] channels)
        {
            // Parts are joined without escaping, so titles and URLs must not contain '&' or '<'.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\">" + string.Concat(channels) + "</rss>";
        }

        public static string Channel(string title, params string[] items)
        {
            return "<channel><title>" + title + "</title>" + string.Concat(items) + "</channel>";
        }

        public static string Item(string version, string url, int length)
        {
            // The length attribute is whatever the caller passes; nothing checks it against a
            // served file.
            return "<item><title>AirClick " + version + "</title><description>Test update " + version
                + "</description><pubDate>2026-12-01T10:00:00</pubDate><enclosure url=\"" + url + "\" length=\""
                + length + "\" version=\"" + version + "\" /></item>";
        }

        public void Feed(string rss)
        {
            Files["appcast.xml"] = Encoding.UTF8.GetBytes(rss);
        }

        private void Serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context;
                // Close makes GetContext throw, and that is what ends this loop.
                try { context = Listener.GetContext(); }
                catch (Exception) { return; }
                // AbsolutePath has no query string, and the leading '/' is trimmed, so keys in
                // Files look like "appcast.xml".
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                lock (Requests) Requests.Add(path);
                byte[] body;
                // A path that is not in Files gets a 404 with an empty body.
                context.Response.StatusCode = Files.TryGetValue(path, out body) ? 200 : 404;
                if (body != null)
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }
}
