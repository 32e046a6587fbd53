// Stand-in for the game's login, game and verify servers: listens on 127.0.0.1 at each port given and answers every frame [L][msgId][body] with [L][msgId + 100000][body].
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(arg));
                listener.Start();
                Console.WriteLine("GameServer listening on 127.0.0.1:" + arg);
                new Thread(() => AcceptLoop(listener)).Start();
            }
        }

        private static void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, listener.LocalEndpoint.ToString())) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, string local)
        {
            string peer = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine(local + " connected " + peer);
            try
            {
                NetworkStream stream = client.GetStream();
                BinaryReader reader = new BinaryReader(stream);
                BinaryWriter writer = new BinaryWriter(stream);
                while (true)
                {
                    int len = reader.ReadInt32();
                    int msgId = reader.ReadInt32();
                    byte[] body = reader.ReadBytes(len - 4);
                    writer.Write(len);
                    writer.Write(msgId + 100000);
                    writer.Write(body);
                    writer.Flush();
                    Console.WriteLine(local + " from " + peer + ": msgId " + msgId + ", body " + BitConverter.ToString(body) + "; answered " + (msgId + 100000));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(local + " closed " + peer + " (" + e.GetType().Name + ")");
            }
            client.Close();
        }
    }
}
