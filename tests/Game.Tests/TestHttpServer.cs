// Test helper: a static file server on 127.0.0.1 (free port) over HttpListener; honours "Range: bytes=n-" with 206,
// can answer 500 to the first K requests of a path, cut a path's next body short, or refuse every connection (nothing listens on its port).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed class TestHttpServer : IDisposable
{
    /// <summary>
    /// Created for every instance; in refuse mode it is never started, so Dispose only closes it.
    /// </summary>
    readonly HttpListener m_Listener = new HttpListener();
    readonly string m_Root;
    /// <summary>
    /// Keyed by the unescaped request path, e.g. "/a/b.json"; the value is how many 500 answers
    /// remain.
    /// </summary>
    readonly ConcurrentDictionary<string, int> m_FailFirst = new ConcurrentDictionary<string, int>();
    /// <summary>
    /// The serving thread removes an entry when it uses it, so only the next file answer for that
    /// path is cut.
    /// </summary>
    readonly ConcurrentDictionary<string, int> m_Cut = new ConcurrentDictionary<string, int>();
    /// <summary>
    /// Counted before any other decision, so 500, 404 and cut answers all count.
    /// </summary>
    public readonly ConcurrentDictionary<string, int> Requests = new ConcurrentDictionary<string, int>();
    public readonly string Url;

    public TestHttpServer(string root, bool refuse = false)
    {
        m_Root = root;
        // Binding port 0 lets the OS choose a free port; it is read and released so the
        // HttpListener, or nobody in refuse mode, can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        if (!refuse)
        {
            m_Listener.Prefixes.Add(Url + "/");
            m_Listener.Start();
            // A background thread that ends when GetContext throws after Dispose stops the
            // listener.
            new Thread(Serve) { IsBackground = true }.Start();
        }
    }

    // "/a/b.json" answers 500 to its next k requests.
    public void FailFirst(string path, int k) { m_FailFirst[path] = k; }

    // "/a/b.zip" sends only n body bytes of its next answer, then drops the connection.
    public void Cut(string path, int n) { m_Cut[path] = n; }

    public int Count(string path) { int n; return Requests.TryGetValue(path, out n) ? n : 0; }

    void Serve()
    {
        while (m_Listener.IsListening)
        {
            HttpListenerContext c;
            try { c = m_Listener.GetContext(); } catch (Exception) { return; }
            string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath);
            Requests.AddOrUpdate(path, 1, (p, n) => n + 1);
            // The leading slash is trimmed because Path.Combine would otherwise treat the path as
            // rooted and drop m_Root.
            string file = Path.Combine(m_Root, path.TrimStart('/'));
            int fails;
            // Checked before the file lookup, so a path with no file still answers 500 while its
            // count lasts.
            if (m_FailFirst.TryGetValue(path, out fails) && fails > 0)
            {
                m_FailFirst[path] = fails - 1;
                c.Response.StatusCode = 500;
            }
            else if (!File.Exists(file))
            {
                c.Response.StatusCode = 404;
            }
            else
            {
                byte[] data = File.ReadAllBytes(file);
                string range = c.Request.Headers["Range"];
                // "bytes=100-" on a 1000-byte file gives from = 100, Content-Range "bytes
                // 100-999/1000" and a 900-byte length.
                int from = range != null && range.StartsWith("bytes=") ? int.Parse(range.Substring(6).TrimEnd('-')) : 0;
                if (range != null)
                {
                    c.Response.StatusCode = 206;
                    c.Response.AddHeader("Content-Range", "bytes " + from + "-" + (data.Length - 1) + "/" + data.Length);
                }
                // Announced even when cutting, so the client gets fewer bytes than declared before
                // the connection drops.
                c.Response.ContentLength64 = data.Length - from;
                int cut;
                bool cutting = m_Cut.TryRemove(path, out cut);
                try { c.Response.OutputStream.Write(data, from, cutting ? cut : data.Length - from); } catch (Exception) { }
                if (cutting)
                {
                    // Abort resets the connection instead of ending the response; continue skips
                    // the Close below.
                    c.Response.Abort();
                    continue;
                }
            }
            try { c.Response.Close(); } catch (Exception) { }
        }
    }

    public void Dispose()
    {
        if (m_Listener.IsListening)
        {
            m_Listener.Stop();
        }
        m_Listener.Close();
    }
}
