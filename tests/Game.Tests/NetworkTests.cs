// Tests of the network: NetworkSystem (one TCP link) and NetworkManager (login, game and verify links, forced wait), each peer a TcpListener on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using BELVOLOR;
using Google.Protobuf;
using MMLib;
using MMLib.Network;
using UnityEngine;
using Xunit;
using StringValue = Google.Protobuf.WellKnownTypes.StringValue;

public class NetworkTests : IDisposable
{
    /// <summary>
    /// The settings written by UseSettings give no verify port, so the tests listen on this fixed
    /// port for the manager's verify link.
    /// </summary>
    private const int VerifyPort = 3564;
    /// <summary>
    /// Port 0 lets the OS choose a free loopback port; Port reads it back.
    /// </summary>
    private readonly TcpListener m_Listener = Listen(0);
    private readonly TcpListener m_Listener2 = Listen(0);
    /// <summary>
    /// Peers and links are collected so Dispose can close every one even after a failed assertion.
    /// </summary>
    private readonly List<TcpClient> m_Peers = new List<TcpClient>();
    private readonly List<NetworkSystem> m_Links = new List<NetworkSystem>();
    /// <summary>
    /// Written from receive threads as well as the test thread, so it is touched only under lock in
    /// Add and Events.
    /// </summary>
    private readonly List<string> m_Events = new List<string>();
    private readonly string m_OldDataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
    /// <summary>
    /// Set only by UseSettings; Dispose deletes the folder only when it was created.
    /// </summary>
    private string m_DataPath;

    public NetworkTests()
    {
        Engine.Reset();
        // A capture frame rate of 10 fixes each engine step at 0.1 s of game time, which the
        // timeout and countdown tests count on.
        Time.captureFramerate = 10;
        // Clears the manager singleton and stops pending countdowns so no links or timers carry
        // over from another test.
        SetStatic(typeof(MMSingleton<NetworkManager>), "_instance", null);
        TimeCountDownManager.Instance.Terminate();
    }

    public void Dispose()
    {
        // Links are closed before their peers and listeners so their receive threads end before
        // the sockets under them go away.
        NetworkManager.Instance.Close();
        m_Links.ForEach(l => l.Close());
        m_Peers.ForEach(p => p.Close());
        m_Listener.Stop();
        m_Listener2.Stop();
        Time.captureFramerate = 0;
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_OldDataPath);
        ResetSettingsCache();
        if (m_DataPath != null)
        {
            Directory.Delete(m_DataPath, true);
        }
    }

    // ---- NetworkSystem ----

    [Fact]
    public void Connect_ThenUpdate_RaisesOnConnected()
    {
        NetworkSystem link = NewLink(Port(m_Listener));
        // Even after time for the TCP connect to finish, no event appears until Update is called.
        Thread.Sleep(100);
        Assert.Empty(Events());
        WaitFor(() => Events().Contains("connected"), link.Update);
        Accept(m_Listener);
        Assert.Equal(new[] { "connected" }, Events());
    }

    [Fact]
    public void SendMsg_WritesLengthIdAndBody_LittleEndian()
    {
        NetworkSystem link = Connected(out TcpClient peer);
        StringValue msg = new StringValue { Value = "hello" };
        link.SendMsg(1201, msg);
        byte[] body = msg.ToByteArray();
        // The first four bytes hold 4 plus the body length. The id 1201 is 0x04B1 and goes out
        // little-endian as B1 04 00 00, followed by the body.
        byte[] expected = new byte[] { (byte)(4 + body.Length), 0, 0, 0, 0xB1, 0x04, 0, 0 }.Concat(body).ToArray();
        Assert.Equal(expected, ReadExactly(peer, expected.Length));
        Thread.Sleep(100);
        // The short pause shows no further bytes follow the one frame.
        Assert.Equal(0, peer.Available);
    }

    [Fact]
    public void Frames_SplitOrMerged_ComeOutOnceInOrder_OnTheFollowingUpdate()
    {
        NetworkSystem link = Connected(out TcpClient peer);
        // The frames are 10, 9, 8 and 11 bytes long, 38 in all. The cuts at 3, 17 and 22 fall
        // inside a length field, inside the second frame and inside the third, so each frame is
        // rebuilt across writes.
        byte[] all = Frame(1, 10, 11).Concat(Frame(2, 20)).Concat(Frame(3)).Concat(Frame(4, 40, 41, 42)).ToArray();
        foreach (int[] part in new[] { new[] { 0, 3 }, new[] { 3, 17 }, new[] { 17, 22 }, new[] { 22, all.Length } })
        {
            peer.GetStream().Write(all, part[0], part[1] - part[0]);
            Thread.Sleep(80);
        }
        // With no pump, the four frames sit in the receive queue, and no message event is raised
        // until Update runs.
        WaitFor(() => ((System.Collections.ICollection)Field(link, "_receiveDataQueue")).Count == 4, null);
        Assert.Equal(new[] { "connected" }, Events());
        link.Update();
        Assert.Equal(new[] { "connected", "msg 1 0A-0B", "msg 2 14", "msg 3 ", "msg 4 28-29-2A" }, Events());
        // A second Update raises nothing, so each frame is delivered once.
        link.Update();
        Assert.Equal(5, Events().Length);
    }

    [Fact]
    public void FrameLength_BelowFourOrBeyondBuffer_Disconnects()
    {
        // A length of 3 is too short to hold the 4-byte message id, and the other value goes past
        // what the link will buffer. Each case gets its own link and peer.
        foreach (int length in new[] { 3, 2 * 1024 * 1024 - 3 })
        {
            m_Events.Clear();
            NetworkSystem link = Connected(out TcpClient peer);
            peer.GetStream().Write(BitConverter.GetBytes(length), 0, 4);
            peer.GetStream().Write(BitConverter.GetBytes(5), 0, 4);
            // No Update is pumped, so the disconnect is raised from the receive thread itself.
            WaitFor(() => Events().Length == 2, null);
            Assert.StartsWith("disconnected -1 read error :System.IO.InvalidDataException", Events()[1]);
            // A Read returning 0 shows the link has closed its end of the socket.
            Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
        }
    }

    [Fact]
    public void RefusedConnect_RaisesOnDisconnected()
    {
        // Starting and then stopping a listener yields a port that nothing is listening on.
        TcpListener closed = Listen(0);
        int port = Port(closed);
        closed.Stop();
        NetworkSystem link = NewLink(port);
        WaitFor(() => Events().Length > 0, link.Update);
        Assert.Equal(new[] { "disconnected -1 client disconnect unexpectedly" }, Events());
    }

    [Fact]
    public void Connect_NotCompletedInFiveSecondsOfGameTime_TimesOut()
    {
        NetworkSystem link = NewLink(Port(m_Listener));
        // After 49 steps of 0.1 s the game clock is still under 5 s. Two more steps pass it, and
        // the next Update reports the timeout.
        Engine.Step(49);
        Assert.True(Time.time < 5f);
        Engine.Step(2);
        link.Update();
        Assert.Equal(new[] { "disconnected -1 connection time out" }, Events());
        // The timeout is reported only once.
        link.Update();
        Assert.Single(Events());
    }

    [Fact]
    public void PeerClose_RaisesOnDisconnected()
    {
        NetworkSystem link = Connected(out TcpClient peer);
        peer.Close();
        // The peer's close is seen on the receive thread without an Update.
        WaitFor(() => Events().Length == 2, null);
        Assert.StartsWith("disconnected -1 read error :System.IO.IOException: connection closed by peer", Events()[1]);
        link.Update();
        Assert.Equal(2, Events().Length);
    }

    [Fact]
    public void Close_DropsQueuedFrames_AndEndsReceiveThread()
    {
        NetworkSystem link = Connected(out TcpClient peer);
        // The two frames are 9 bytes each.
        peer.GetStream().Write(Frame(1, 1).Concat(Frame(2, 2)).ToArray(), 0, 18);
        WaitFor(() => ((System.Collections.ICollection)Field(link, "_receiveDataQueue")).Count == 2, null);
        Thread receiver = (Thread)Field(link, "_receiveThread");
        link.Close();
        // Close ends the receive thread within two seconds and closes the socket.
        Assert.True(receiver.Join(2000));
        Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
        link.Connect();
        // After reconnecting, Update raises only connected events, so the two queued frames were
        // dropped by Close.
        WaitFor(() => Events().Count(e => e == "connected") == 2, link.Update);
        Accept(m_Listener);
        link.Update();
        Assert.Equal(new[] { "connected", "connected" }, Events());
    }

    // ---- NetworkManager ----

    [Fact]
    public void Manager_ConnectsLoginGameAndVerifyServers_AndForwardsTheirEvents()
    {
        UseSettings(Port(m_Listener));
        TcpListener verify = Listen(VerifyPort);
        try
        {
            NetworkManager nm = NetworkManager.Instance;
            Record(nm);
            nm.ConnectToLoginServer();
            nm.ConnectToGameServer("127.0.0.1", Port(m_Listener2));
            nm.ConnectToVerifyServer();
            Action pump = nm.Update;
            // Each of the three links raises its connected event.
            WaitFor(() => Events().Length == 3, pump);
            TcpClient ls = Accept(m_Listener), gs = Accept(m_Listener2), vs = Accept(verify);
            nm.SendMsgToLS(11, new StringValue { Value = "ls" });
            nm.SendMsg(22, new StringValue { Value = "gs" }, NetworkManager.GameMsgWaitType.NO_WAITING);
            nm.SendMsgToVS(33, new StringValue { Value = "vs" });
            // Each server echoes the body under id + 100000, so 11 comes back as 100011.
            Echo(ls);
            Echo(gs);
            Echo(vs);
            WaitFor(() => Events().Length == 6, pump);
            ls.Close();
            gs.Close();
            vs.Close();
            // Disconnect events reach the callbacks without pumping Update.
            WaitFor(() => Events().Length == 9, null);
            // Sorted because the three links run on their own threads and their events interleave
            // in no fixed order.
            Assert.Equal(new[] { "GS 100022 gs", "GS connected", "GS disconnected -1", "LS 100011 ls", "LS connected", "LS disconnected -1", "VS 100033 vs", "VS connected", "VS disconnected -1" }, Events().OrderBy(e => e, StringComparer.Ordinal));

            nm.ConnectToVerifyServer();
            WaitFor(() => Events().Length == 10, pump);
            vs = Accept(verify);
            nm.Close();
            // Close clears the verify link and closes its socket.
            Assert.Null(nm.VerifyServerNetwork);
            Assert.Equal(0, vs.GetStream().Read(new byte[1], 0, 1));
        }
        finally
        {
            verify.Stop();
        }
    }

    [Fact]
    public void Manager_SendsWithoutLink_AreDropped()
    {
        NetworkManager nm = NetworkManager.Instance;
        Record(nm);
        nm.SendMsg(1, new StringValue());
        nm.SendMsgToLS(1, new StringValue(), NetworkManager.GameMsgWaitType.FORCE_WAITING);
        nm.SendMsgToVS(1, new StringValue());
        Assert.Empty(Events());
        // Even FORCE_WAITING starts no countdown when there is no link.
        Assert.Empty(TimeCountDownManager.Instance._pool);
    }

    [Fact]
    public void Manager_ForcedWait_WithoutReply_CountsDownOneSecond()
    {
        NetworkManager nm = ConnectedManager(out TcpClient ls, out TcpClient gs);
        // The default wait type raises the forced-send event.
        nm.SendMsg(1201, new StringValue { Value = "w" });
        Assert.Equal(new[] { "force send" }, Events());
        int frames = 0;
        while (!Events().Contains("wait ran out") && frames < 30)
        {
            Engine.Step();
            TimeCountDownManager.Instance.OnUpdate();
            frames++;
        }
        // At 0.1 s per step, the one-second wait runs out after 10 or 11 steps.
        Assert.InRange(frames, 10, 11);
    }

    [Fact]
    public void Manager_ForcedWait_ReplyFromGameOrLoginServer_RaisesOnce_AndStopsCountdown()
    {
        NetworkManager nm = ConnectedManager(out TcpClient ls, out TcpClient gs);
        nm.SendMsg(1201, new StringValue { Value = "g" });
        Echo(gs);
        // A second, empty reply under the same id follows the echo.
        gs.GetStream().Write(Frame(101201), 0, 8);
        WaitFor(() => Events().Count(e => e.StartsWith("GS 101201")) == 2, nm.Update);
        for (int i = 0; i < 20; i++)
        {
            Engine.Step();
            TimeCountDownManager.Instance.OnUpdate();
        }
        // The reply-arrived event is raised once, before the message is forwarded. Twenty steps (2
        // s) pass without the wait running out, so the countdown stopped.
        Assert.Equal(new[] { "force send", "reply arrived", "GS 101201 g", "GS 101201 " }, Events());
        nm.SendMsgToLS(1300, new StringValue { Value = "l" }, NetworkManager.GameMsgWaitType.FORCE_WAITING);
        Echo(ls);
        WaitFor(() => Events().Length == 7, nm.Update);
        // A login-server reply also ends a forced wait.
        Assert.Equal(new[] { "force send", "reply arrived", "LS 101300 l" }, Events().Skip(4));
    }

    [Fact]
    public void Manager_CloseLSNetwork_ThenClose_CloseTheLinks()
    {
        NetworkManager nm = ConnectedManager(out TcpClient ls, out TcpClient gs);
        // Only the login link is closed; the game link stays until Close.
        nm.CloseLSNetwork();
        Assert.Null(nm.LoginServerNetwork);
        Assert.Equal(0, ls.GetStream().Read(new byte[1], 0, 1));
        Assert.NotNull(nm.GameLogicNetwork);
        nm.Close();
        Assert.Null(nm.GameLogicNetwork);
        Assert.Equal(0, gs.GetStream().Read(new byte[1], 0, 1));
    }

    // ---- helpers ----

    private NetworkManager ConnectedManager(out TcpClient ls, out TcpClient gs)
    {
        UseSettings(Port(m_Listener));
        NetworkManager nm = NetworkManager.Instance;
        Record(nm);
        nm.ConnectToLoginServer();
        nm.ConnectToGameServer("127.0.0.1", Port(m_Listener2));
        WaitFor(() => Events().Length == 2, nm.Update);
        ls = Accept(m_Listener);
        gs = Accept(m_Listener2);
        // Clears the connect events so tests see only what follows.
        m_Events.Clear();
        return nm;
    }

    private void Record(NetworkManager nm)
    {
        nm.OnLSConnected = () => Add("LS connected");
        nm.OnGSConnected = () => Add("GS connected");
        nm.OnVSConnected = () => Add("VS connected");
        nm.OnLSDisConnected = e => Add("LS disconnected " + e.ErrorId);
        nm.OnGSDisConnected = e => Add("GS disconnected " + e.ErrorId);
        nm.OnVSDisConnected = e => Add("VS disconnected " + e.ErrorId);
        // Message bodies are parsed as StringValue, so every peer here must send bodies in that
        // form.
        nm.OnLSMessageReceived = (id, data) => Add("LS " + id + " " + StringValue.Parser.ParseFrom(data).Value);
        nm.OnGSMessageReceived = (id, data) => Add("GS " + id + " " + StringValue.Parser.ParseFrom(data).Value);
        nm.OnVSMessageReceived = (id, data) => Add("VS " + id + " " + StringValue.Parser.ParseFrom(data).Value);
        nm.OnForceMsgSend = () => Add("force send");
        nm.OnWaitingForceMsg = () => Add("wait ran out");
        nm.OnWaitingMsgReceived = () => Add("reply arrived");
    }

    private NetworkSystem NewLink(int port)
    {
        NetworkSystem link = new NetworkSystem();
        m_Links.Add(link);
        link.OnConnected += (s, e) => Add("connected");
        link.OnDisconnected += (s, e) => Add("disconnected " + e.ErrorId + " " + e.ErrorInfo);
        link.OnMessage += (id, data) => Add("msg " + id + " " + BitConverter.ToString(data));
        // Init sets the endpoint before Connect starts the attempt.
        link.Init("127.0.0.1", port);
        link.Connect();
        return link;
    }

    private NetworkSystem Connected(out TcpClient peer)
    {
        NetworkSystem link = NewLink(Port(m_Listener));
        WaitFor(() => Events().Contains("connected"), link.Update);
        peer = Accept(m_Listener);
        return link;
    }

    private void UseSettings(int loginPort)
    {
        m_DataPath = Path.Combine(Path.GetTempPath(), "NetworkTests" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(m_DataPath, "StreamingAssets", "Contents"));
        File.WriteAllText(Path.Combine(m_DataPath, "StreamingAssets", "Contents", "GameSettings.txt"),
            "{\"URL_LoginServer\":\"127.0.0.1\",\"URL_LoginServer_Port\":" + loginPort + ",\"URL_VerifyServer\":\"127.0.0.1\"}");
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_DataPath);
        // Clears the cached settings after the data path changes so the next read picks up the new
        // file.
        ResetSettingsCache();
    }

    private static void ResetSettingsCache()
    {
        SetStatic(typeof(GameSettings), "ms_Instance", null);
        SetStatic(typeof(ResourceManager), "ms_AppContentWWWPath", null);
    }

    private static object Field(NetworkSystem link, string name)
    {
        return typeof(NetworkSystem).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);
    }

    private static void SetStatic(System.Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    private void Add(string e)
    {
        lock (m_Events)
        {
            m_Events.Add(e);
        }
    }

    private string[] Events()
    {
        lock (m_Events)
        {
            return m_Events.ToArray();
        }
    }

    private static void WaitFor(Func<bool> done, Action pump)
    {
        // The five-second limit is wall-clock time, separate from game time.
        DateTime deadline = DateTime.UtcNow.AddSeconds(5);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out waiting");
            // Passing no pump is how tests show that an event arrives from a network thread alone.
            pump?.Invoke();
            Thread.Sleep(5);
        }
    }

    private static TcpListener Listen(int port)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        return listener;
    }

    private static int Port(TcpListener listener)
    {
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private TcpClient Accept(TcpListener listener)
    {
        WaitFor(listener.Pending, null);
        TcpClient peer = listener.AcceptTcpClient();
        // A five-second read timeout makes a read that gets no data fail instead of hanging the
        // test.
        peer.ReceiveTimeout = 5000;
        m_Peers.Add(peer);
        return peer;
    }

    private static byte[] Frame(int msgId, params byte[] body)
    {
        // BitConverter uses host byte order, which gives the little-endian wire format on
        // little-endian machines.
        return BitConverter.GetBytes(4 + body.Length).Concat(BitConverter.GetBytes(msgId)).Concat(body).ToArray();
    }

    private static byte[] ReadExactly(TcpClient peer, int count)
    {
        byte[] data = new byte[count];
        for (int read = 0; read < count; )
        {
            // Read may return fewer bytes than asked for, so the loop continues until count bytes
            // arrive. A return of 0 means the peer closed.
            int n = peer.GetStream().Read(data, read, count - read);
            Assert.True(n > 0, "peer closed");
            read += n;
        }
        return data;
    }

    private static void Echo(TcpClient peer)
    {
        byte[] head = ReadExactly(peer, 8);
        // The length field counts the 4-byte id, so the body is the length minus 4.
        byte[] body = ReadExactly(peer, BitConverter.ToInt32(head, 0) - 4);
        byte[] reply = Frame(BitConverter.ToInt32(head, 4) + 100000, body);
        peer.GetStream().Write(reply, 0, reply.Length);
    }
}
