/*
 * TCP client that sends and receives framed protobuf messages. Init stores the address and Connect
 * begins an asynchronous connect. Update, called repeatedly, then watches for a timeout or
 * completion, and once connected dispatches the queued messages. After a connection is made, a
 * background thread reads socket data into one buffer, splits it into frames and enqueues them
 * under a lock on the queue. Update then raises OnMessage for each queued message on the calling
 * thread. Every failure path goes through InvokeDisconnected, which closes the socket and thread
 * before raising OnDisconnected.
 */
using Google.Protobuf;
using System;
using System.IO;
using System.Net.Sockets;

namespace MMLib.Network
{
    public class NetworkSystem
    {
        /// <summary>
        /// Seconds, added to UnityEngine.Time.time to form the connect deadline.
        /// </summary>
        private float _connectionTimeOut = 5.0f;
        private bool _isInit;
        private MemoryStream _sendStream = new MemoryStream();
        private TcpClient _tcpClient;
        /// <summary>
        /// Holds the client while BeginConnect is pending. It is moved to _tcpClient once the
        /// attempt resolves by success, failure or timeout, and Connect refuses to run while either
        /// field is set.
        /// </summary>
        private TcpClient _tcpConnectingClient;
        /// <summary>
        /// Milliseconds, applied as the socket send timeout after connecting.
        /// </summary>
        private int _sendTimeOut = 2000;

        private IAsyncResult _connectResult;
        private string _ipAddress;
        private int _port;
        private float _connectionOverTime;
        /// <summary>
        /// Two-megabyte receive buffer; _recvPos counts the unparsed bytes at its start.
        /// </summary>
        private byte[] _recvBuffer = new byte[2 * 1024 * 1024];
        private int _recvPos = 0;
        private int _receiveTimeOut = 2000;
        private System.Threading.Thread _receiveThread;
        private MemoryStream _receiveStream = new MemoryStream();

        /// <summary>
        /// Shared by the receive thread, which enqueues, and Update, which dequeues; both lock on
        /// the queue itself.
        /// </summary>
        private System.Collections.Generic.Queue<MessageData> _receiveDataQueue = new System.Collections.Generic.Queue<MessageData>();

        public NetworkSystem() { }

        /// <summary>
        /// The finalizer releases the streams, socket and receive thread if the object is collected
        /// while still connected.
        /// </summary>
        ~NetworkSystem()
        {
            if (_sendStream != null)
            {
                _sendStream.Close();
            }
            if (_receiveStream != null)
            {
                _receiveStream.Close();
            }
            if (_tcpClient != null)
            {
                _tcpClient.Client.Shutdown(SocketShutdown.Both);
                _tcpClient.GetStream().Close();
                _tcpClient.Close();
                _tcpClient = null;
            }

            if (_receiveThread != null)
            {
                _receiveThread.Abort();
                _receiveThread = null;
            }
        }

        #region 事件处理 使用C#event关键字

        /// <summary>
        /// 连接上
        /// </summary>
        public event ConnectedEventHandler OnConnected;

        /// <summary>
        /// 断开
        /// </summary>
        public event DisconnectedEventHandler OnDisconnected;

        /// <summary>
        /// 收到消息
        /// </summary>
        public event NetMsgHandler OnMessage;

        #endregion 事件处理 使用C#event关键字

        #region public函数

        /// <summary>
        /// Only stores the address; Update does nothing until this has run.
        /// </summary>
        public void Init(string ipAddress, int port)
        {
            _ipAddress = ipAddress;
            _port = port;
            _isInit = true;
        }

        /// <summary>
        /// 连接
        /// </summary>
        public void Connect()
        {
            if (_tcpClient != null || _tcpConnectingClient != null)
            {
                MMLogger.LogDefault("already connected or connecting");
                return;
            }
            try
            {
                //-----------开始连接----------------
                _tcpConnectingClient = new TcpClient();
                _connectResult = _tcpConnectingClient.BeginConnect(_ipAddress, _port, null, null);
                // Example: a Connect at Time.time 3.0 gets a deadline of 8.0.
                _connectionOverTime = UnityEngine.Time.time + _connectionTimeOut;
            }
            catch (Exception e)
            {
                // The failed client is moved into _tcpClient so that Close, reached through
                // InvokeDisconnected, can dispose it.
                _tcpClient = _tcpConnectingClient;
                _tcpConnectingClient = null;
                _connectResult = null;
                InvokeDisconnected(_tcpClient, new DisconnectEventArgs(e.ToString(), -1));
            }
        }

        /// <summary>
        /// Reads UnityEngine.Time.time, so it has to be called from Unity's main thread, typically
        /// once per frame.
        /// </summary>
        public void Update()
        {
            if (!_isInit)
            {
                return;
            }

            if (_tcpClient != null)
            {
                // Connected reflects the socket's state as of its last operation, so a dropped
                // link is noticed only after an I/O call.
                if (!_tcpClient.Connected)
                {
                    InvokeDisconnected(_tcpClient, new DisconnectEventArgs("client disconnect unexpectedly", 100));
                    return;
                }

                DealWithMsg();
            }
            else if (_tcpConnectingClient != null)
            {
                // The deadline is checked before completion, so a connect that finishes after it
                // is still treated as timed out.
                if (UnityEngine.Time.time > _connectionOverTime)
                {
                    _tcpClient = _tcpConnectingClient;
                    _tcpConnectingClient = null;
                    _connectResult = null;
                    InvokeDisconnected(_tcpClient, new DisconnectEventArgs("connection time out", -1));
                    return;
                }

                if (_connectResult.IsCompleted)
                {
                    _tcpClient = _tcpConnectingClient;
                    _tcpConnectingClient = null;
                    _connectResult = null;
                    if (_tcpClient.Connected)
                    {
                        try
                        {
                            // NoDelay turns off Nagle batching, so small messages are sent at
                            // once.
                            _tcpClient.NoDelay = true;
                            _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, _sendTimeOut);

                            _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, _receiveTimeOut);

                            _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

                            // The receive thread is started inside InvokeConnected before
                            // OnConnected is raised.
                            InvokeConnected(_tcpClient, null);
                        }
                        catch (Exception e)
                        {
                            InvokeDisconnected(_tcpClient, new DisconnectEventArgs(e.ToString(), -1));
                            return;
                        }
                    }
                    else
                    {
                        // The attempt completed without a connection, so the connect failed.
                        InvokeDisconnected(_tcpClient, new DisconnectEventArgs("client disconnect unexpectedly", -1));
                    }
                }
            }
            else
            {
                //-----------未启动连接-----------
            }
        }

        /// <summary>
        /// Does nothing when not connected. The write is synchronous, and any exception from it
        /// reaches the caller.
        /// </summary>
        public void SendMsg(int msgId, IMessage protoData)
        {
            if (_tcpClient != null)
            {
                // The reused stream is emptied so that bytes from the previous message are not
                // sent again.
                _sendStream.SetLength(0);
                _sendStream.Position = 0;

                byte[] body;
                body = GetSendMessage(msgId, protoData, _sendStream);
                _tcpClient.GetStream().Write(body, 0, body.Length);
            }
        }
        #endregion

        #region 处理网络消息

        private void InvokeConnected(object sender, System.EventArgs e)
        {
            _receiveThread = new System.Threading.Thread(BeginReceiveMsg);
            _receiveThread.Start();
            if (OnConnected != null)
                OnConnected(sender, e);
        }

        private void InvokeDisconnected(object sender, DisconnectEventArgs e)
        {
            // Close runs first, so handlers of OnDisconnected already see no client. ErrorInfo is
            // logged only when it is non-empty.
            Close();
            if (e.ErrorInfo != string.Empty)
            {
                MMLogger.LogError(e.ErrorInfo);
            }
            if (OnDisconnected != null)
                OnDisconnected(sender, e);
        }

        public void Close()
        {
            if (_tcpClient == null)
            {
                return;
            }

            if (_receiveThread != null)
            {
                _receiveThread.Abort();
                // Join waits for the thread to end before the buffer state is reset, so it cannot
                // write into the buffer afterwards.
                _receiveThread.Join();
                _receiveThread = null;
            }

            // Parse progress and undelivered messages are discarded along with the link.
            _recvPos = 0;
            _receiveDataQueue.Clear();

            try
            {
                // Shutdown can throw on an already broken socket; the exception is logged and the
                // client is still closed below.
                _tcpClient.Client.Shutdown(SocketShutdown.Both);
                _tcpClient.GetStream().Close();
            }
            catch (Exception e)
            {
                MMLogger.Log(e.ToString());
            }
            _tcpClient.Close();
            _tcpClient = null;
        }

        /// <summary>
        /// Loop of the receive thread, which polls about every 30 ms. Poll with SelectRead also
        /// reports true when the peer has closed, and the resulting zero-byte Read becomes the
        /// IOException below.
        /// </summary>
        private void BeginReceiveMsg()
        {
            while (true)
            {
                if (!_tcpClient.Connected)
                    break;
                try
                {
                    // 接收网络数据
                    NetworkStream stream = _tcpClient.GetStream();
                    if (stream.CanRead && (stream.DataAvailable || _tcpClient.Client.Poll(0, SelectMode.SelectRead)))
                    {
                        // Reads only into the free tail of the buffer, after the bytes still
                        // waiting to be parsed.
                        int sizeRead = stream.Read(_recvBuffer, _recvPos, _recvBuffer.Length - _recvPos);
                        if (sizeRead > 0)
                        {
                            _recvPos += sizeRead;
                            // Frames are parsed on this thread, right after each read.
                            OnDataReceived();
                        }
                        else
                            throw new IOException("connection closed by peer");
                    }
                }
                catch (Exception e)
                {
                    // Close aborts this thread and then clears the link itself. The abort can
                    // arrive wrapped in the IOException of a read.
                    if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
                    {
                        break;
                    }
                    // This path raises OnDisconnected on the receive thread, not the main thread.
                    // Cleared first so that Close does not abort this very thread.
                    _receiveThread = null;
                    InvokeDisconnected(_tcpClient, new DisconnectEventArgs("read error :" + e.ToString(), -1));
                    break;
                }
                System.Threading.Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Example: 20 bytes buffered, where the first length field is 10. That frame takes 14
        /// bytes: 4 for the length, 4 for the id and 6 for the body. It is enqueued with read set
        /// to 14. The 6 bytes left are fewer than 8, so the loop stops, those bytes move to the
        /// start and _recvPos becomes 6.
        /// </summary>
        private void OnDataReceived()
        {
            // 当接收到新的数据，按包解析，超过一个包长度，开始遍历处理
            int read = 0;
            while (_recvPos - read >= 8)
            {
                // The length counts the id and the body, but not the length field itself; both
                // ints are read in the machine's byte order through BitConverter.
                int msgLen = BitConverter.ToInt32(_recvBuffer, read);
                int msgId = BitConverter.ToInt32(_recvBuffer, read + 4);
                // The length must at least cover the id and must fit in the buffer. Otherwise the
                // InvalidDataException reaches BeginReceiveMsg's catch, which disconnects.
                if (msgLen < 4 || msgLen > _recvBuffer.Length - 4)
                {
                    MMLogger.LogError("can't parse messagetype = " + msgId + "len = " + msgLen);

                    throw new InvalidDataException("invalid message length : " + msgLen);
                }
                // The frame is still incomplete, so its bytes stay in the buffer until more data
                // arrives.
                if (msgLen + 4 > _recvPos - read)//如果接受到的消息长度小于总消息长度则结束循环
                {
                    break;
                }

                _receiveStream.SetLength(0);
                _receiveStream.Position = 0;
                // Body only: msgLen - 4 bytes starting after the 8 header bytes.
                _receiveStream.Write(_recvBuffer, read + 8, msgLen - 4);
                _receiveStream.Position = 0;

                // 记录环形缓冲区的读进度
                read += msgLen + 4;
                lock (_receiveDataQueue)
                {
                    // ToArray makes a new array, so reusing _receiveStream for the next frame does
                    // not alter queued messages.
                    _receiveDataQueue.Enqueue(new MessageData() { MsgId = msgId, MsgData = _receiveStream.ToArray() });
                }
            }

            if (read > 0)
            {
                _recvPos -= read;
                if (_recvPos < 0)
                {
                    MMLogger.LogError("recvpos invalid : < 0");
                }
                if (_recvPos > 0)	// 移动后面的数据
                {
                    // Moves the leftover partial frame to the start of the buffer, where the next
                    // Read appends to it.
                    Buffer.BlockCopy(_recvBuffer, read, _recvBuffer, 0, _recvPos);
                }
            }
        }


        private void DealWithMsg()
        {
            // Handlers run while the lock is held, so the receive thread waits to enqueue until
            // every handler has returned.
            lock (_receiveDataQueue)
            {
                while (_receiveDataQueue.Count > 0)
                {
                    var msg = _receiveDataQueue.Dequeue();
                    if (OnMessage != null)
                        OnMessage(msg.MsgId, msg.MsgData);
                }
            }
        }

        /// <summary>
        /// The protobuf body is prefixed with the id by ByteBuffer. BinaryWriter then writes the
        /// byte count of that block as a little-endian int, followed by the block, and the method
        /// returns a copy of the stream's contents.
        /// </summary>
        private byte[] GetSendMessage(int msgId, IMessage protoData, MemoryStream ms)
        {
            byte[] data = protoData.ToByteArray();
            ByteBuffer buff = new ByteBuffer();
            buff.WriteInt(msgId);
            buff.WriteBytes(data);
            byte[] dataByte = buff.ToBytes();
            //默认大小端处理
            BinaryWriter writer = new BinaryWriter(ms);
            // 写入消息体长度
            int len = dataByte.Length;
            writer.Write(len);
            // 写入消息体内容
            writer.Write(dataByte);
            writer.Flush();
            return ms.ToArray();
        }
        #endregion
    }
}
