// Stand-in for the BestHTTP plug-in: real HTTP through HttpWebRequest on a background thread; progress and callbacks are handed out on the main thread by HTTPUpdateDelegator.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public byte[] Data { get; internal set; }
        public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
        public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
        public Dictionary<string, List<string>> Headers { get; private set; }
        public bool IsStreamingFinished { get; internal set; }
        internal List<byte[]> m_Fragments;

        internal HTTPResponse()
        {
            Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }

        public bool HasHeader(string name) { return Headers.ContainsKey(name); }

        public string GetFirstHeaderValue(string name)
        {
            List<string> v;
            return Headers.TryGetValue(name, out v) && v.Count > 0 ? v[0] : null;
        }

        // The fragments received since the previous callback (null when the response is not streamed).
        public List<byte[]> GetStreamedFragments() { return m_Fragments; }
    }

    public class HTTPRequest
    {
        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public OnDownloadProgressDelegate OnProgress { get; set; }
        public TimeSpan Timeout { get; set; }
        public TimeSpan ConnectTimeout { get; set; }
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; }
        /// <summary>
        /// DisableCache is never read in this stub, which keeps no cache; in the plug-in it makes
        /// the request skip its HTTP cache.
        /// </summary>
        public bool DisableCache { get; set; }
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }
        public HTTPResponse Response { get; private set; }
        public long Downloaded { get; private set; }
        public long DownloadLength { get; private set; }

        readonly Dictionary<string, List<string>> m_Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        readonly List<byte[]> m_Pending = new List<byte[]>();
        HttpWebRequest m_Web;
        bool m_Done;
        HTTPRequestStates m_EndState;
        bool m_ProgressChanged;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback = null)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            Timeout = TimeSpan.FromSeconds(60);
            ConnectTimeout = TimeSpan.FromSeconds(20);
            StreamFragmentSize = 4096;
        }

        public void AddHeader(string name, string value)
        {
            if (!m_Headers.ContainsKey(name))
            {
                m_Headers[name] = new List<string>();
            }
            m_Headers[name].Add(value);
        }

        public void SetHeader(string name, string value) { m_Headers[name] = new List<string> { value }; }

        public bool HasHeader(string name) { return m_Headers.ContainsKey(name); }

        public string GetFirstHeaderValue(string name)
        {
            List<string> v;
            return m_Headers.TryGetValue(name, out v) && v.Count > 0 ? v[0] : null;
        }

        public void SetRangeHeader(int firstBytePos) { SetHeader("Range", "bytes=" + firstBytePos + "-"); }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            HTTPUpdateDelegator.CheckInstance().m_Requests.Add(this);
            // Each Send starts its own thread with no queue or per-server limit. The plug-in
            // instead routes requests through its HTTPManager, which caps connections per server
            // and queues the rest.
            new Thread(Run) { IsBackground = true }.Start();
            return this;
        }

        public void Abort()
        {
            lock (this)
            {
                if (State >= HTTPRequestStates.Finished)
                {
                    return;
                }
                State = HTTPRequestStates.Aborted;
            }
            if (m_Web != null)
            {
                m_Web.Abort();
            }
        }

        void Run()
        {
            var clock = Stopwatch.StartNew();
            try
            {
                var web = (HttpWebRequest)WebRequest.Create(Uri);
                web.Method = MethodType.ToString().ToUpperInvariant();
                web.Proxy = null;
                web.Timeout = (int)ConnectTimeout.TotalMilliseconds;
                web.ReadWriteTimeout = (int)Timeout.TotalMilliseconds;
                foreach (var h in m_Headers)
                {
                    foreach (string v in h.Value)
                    {
                        if (h.Key.Equals("Range", StringComparison.OrdinalIgnoreCase))
                        {
                            web.AddRange(long.Parse(v.Substring(6).TrimEnd('-')));
                        }
                        else
                        {
                            web.Headers.Add(h.Key, v);
                        }
                    }
                }
                lock (this)
                {
                    if (State == HTTPRequestStates.Aborted)
                    {
                        return;
                    }
                    State = HTTPRequestStates.Processing;
                    m_Web = web;
                }
                HttpWebResponse res;
                try
                {
                    res = (HttpWebResponse)web.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    res = (HttpWebResponse)e.Response;
                }
                using (res)
                {
                    var response = new HTTPResponse { StatusCode = (int)res.StatusCode, Message = res.StatusDescription };
                    foreach (string key in res.Headers.AllKeys)
                    {
                        response.Headers[key] = new List<string>(res.Headers.GetValues(key));
                    }
                    bool streaming = UseStreaming && response.IsSuccess;
                    lock (this)
                    {
                        DownloadLength = Math.Max(0, res.ContentLength);
                        Response = response;
                    }
                    var body = new MemoryStream();
                    var buffer = new byte[streaming ? StreamFragmentSize : 8192];
                    int filled = 0;
                    Stream s = res.GetResponseStream();
                    int n;
                    while ((n = s.Read(buffer, filled, buffer.Length - filled)) > 0)
                    {
                        if (clock.Elapsed > Timeout)
                        {
                            throw new WebException("timed out", WebExceptionStatus.Timeout);
                        }
                        lock (this)
                        {
                            if (State == HTTPRequestStates.Aborted)
                            {
                                return;
                            }
                            Downloaded += n;
                            m_ProgressChanged = true;
                            filled += n;
                            if (!streaming)
                            {
                                body.Write(buffer, 0, n);
                                filled = 0;
                            }
                            else if (filled == buffer.Length)
                            {
                                m_Pending.Add(buffer);
                                buffer = new byte[StreamFragmentSize];
                                filled = 0;
                            }
                        }
                    }
                    lock (this)
                    {
                        if (streaming && filled > 0)
                        {
                            var last = new byte[filled];
                            Array.Copy(buffer, last, filled);
                            m_Pending.Add(last);
                        }
                        if (!streaming)
                        {
                            response.Data = body.ToArray();
                        }
                        Finish(HTTPRequestStates.Finished, null);
                    }
                }
            }
            catch (Exception e)
            {
                bool timeout = e is WebException && ((WebException)e).Status == WebExceptionStatus.Timeout;
                lock (this)
                {
                    Finish(!timeout ? HTTPRequestStates.Error : Downloaded > 0 || clock.Elapsed > ConnectTimeout ? HTTPRequestStates.TimedOut : HTTPRequestStates.ConnectionTimedOut, e);
                }
            }
        }

        void Finish(HTTPRequestStates state, Exception e)
        {
            if (State != HTTPRequestStates.Aborted)
            {
                m_EndState = state;
                Exception = e;
                m_Done = true;
            }
        }

        // Main thread: hands out progress, streamed fragments and the end; true once the request is over.
        // The end state is taken only here, so an Abort before the end is handed out still takes.
        internal bool Deliver()
        {
            bool progress, done;
            List<byte[]> fragments;
            lock (this)
            {
                if (State == HTTPRequestStates.Aborted)
                {
                    // An aborted request is dropped here without calling its callback, whereas the
                    // plug-in still calls the callback with State set to Aborted and no response.
                    return true;
                }
                progress = m_ProgressChanged;
                m_ProgressChanged = false;
                done = m_Done;
                if (done)
                {
                    State = m_EndState;
                }
                fragments = new List<byte[]>(m_Pending);
                m_Pending.Clear();
            }
            if (progress && OnProgress != null)
            {
                OnProgress(this, Downloaded, DownloadLength);
            }
            bool streamed = UseStreaming && Response != null && Response.IsSuccess && (!done || State == HTTPRequestStates.Finished);
            if (streamed && (fragments.Count > 0 || done))
            {
                Response.m_Fragments = fragments;
                Response.IsStreamingFinished = done;
                if (Callback != null && State != HTTPRequestStates.Aborted)
                {
                    Callback(this, Response);
                }
            }
            else if (done && Callback != null)
            {
                Callback(this, State == HTTPRequestStates.Finished ? Response : null);
            }
            return done;
        }
    }

    // Made on its own GameObject at the first Send; its Update hands every running request's events to the main thread.
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        static HTTPUpdateDelegator s_Instance;
        internal readonly List<HTTPRequest> m_Requests = new List<HTTPRequest>();

        public static HTTPUpdateDelegator Instance { get { return s_Instance; } }

        /// <summary>
        /// Here this is true whenever the delegator object exists. In the plug-in it tells whether
        /// the optional update thread is running.
        /// </summary>
        public static bool IsThreadRunning { get { return s_Instance != null; } }

        public static HTTPUpdateDelegator CheckInstance()
        {
            if (s_Instance == null)
            {
                var go = new GameObject("HTTP Update Delegator");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<HTTPUpdateDelegator>();
            }
            return s_Instance;
        }

        void Update()
        {
            foreach (HTTPRequest r in m_Requests.ToArray())
            {
                if (r.Deliver())
                {
                    m_Requests.Remove(r);
                }
            }
        }
    }
}
